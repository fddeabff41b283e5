/*
 * Kinds of message box the dialogs helper is asked to show.
 */
namespace UapkiClient.ViewModels;

public enum MessaboxType
{
    Info,
    Notification,
    Warning,
    Error,
    Question,
}

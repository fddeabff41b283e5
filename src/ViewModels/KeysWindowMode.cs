/*
 * Tells the keys window whether it is only browsing or must return a chosen key.
 */
namespace UapkiClient.ViewModels.Actions;

public enum KeysWindowMode
{
    View,
    Select,
}

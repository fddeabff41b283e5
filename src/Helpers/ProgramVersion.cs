/*
 * Gives the running assembly's version as major.minor.build, or empty.
 */
using System.Reflection;

namespace UapkiClient.Helpers;

internal static class ProgramVersion
{
    internal static string Version => Assembly.GetExecutingAssembly().GetName().Version?.ToString(3) ?? "";
}

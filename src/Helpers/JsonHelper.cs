/*
 * Declares the types the System.Text.Json source generator serializes, with indented output and
 * case-insensitive property names, and keeps the generated default context as one shared instance.
 */
using System.Text.Json.Serialization;
using UapkiClient.ViewModels;
using UapkiNet;

namespace UapkiClient.Helpers;

[JsonSourceGenerationOptions(WriteIndented = true, PropertyNameCaseInsensitive = true)]
[JsonSerializable(typeof(AppConfig))]
[JsonSerializable(typeof(UserConfig))]
[JsonSerializable(typeof(Uapki.Config))]
[JsonSerializable(typeof(SaveCsrViewModel.SaveCsrState))]
[JsonSerializable(typeof(UpdateInfo))]
internal partial class JsonContext : JsonSerializerContext;

internal static class JsonHelper
{
    internal static readonly JsonContext jsonCtx = JsonContext.Default;
}

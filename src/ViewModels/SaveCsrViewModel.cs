/*
 * Lets the user save the sign CSR, and the KEP CSR when there is one, from a key-generation result
 * into a chosen folder, either as separate files or as one csrs.zip. The constructor restores the
 * last used folder from a JSON state file. Saving opens the folder picker first when no existing
 * folder is selected. OnSaveButtonClick then calls either SaveAsZip or SaveFiles; both show errors
 * in a message box and return false, which keeps the window open. On success the folder is written
 * back to the state file and the window closes.
 */
using Avalonia.Controls;
using Avalonia.Platform.Storage;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Runtime.InteropServices;
using System.Text.Json;
using System.Threading.Tasks;
using UapkiClient.Helpers;

namespace UapkiClient.ViewModels;

/// <summary>
/// Saves generated CSR(s) to a user-selected directory as separate files or as a ZIP archive.
/// </summary>
public class SaveCsrViewModel : BaseViewModel
{
    internal sealed class SaveCsrState
    {
        /// <summary>
        /// The desktop default applies only when a state object is built without a Directory value;
        /// the constructor still checks that the folder exists before using it.
        /// </summary>
        public string Directory { get; set; } = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
    }

    /// <summary>
    /// Recomputed on each access from the user config directory, so loading and saving use the same
    /// file.
    /// </summary>
    private static string StatePath => Path.Combine(SystemHelper.UserConfigDirectory, "savecsr-path.json");

    #region Fields

    private readonly KeyGenResult _generatedKeys;
    private bool _saveAsArchive;

    /// <summary>
    /// Set to true only when an existing folder is restored or the picker returns a local path;
    /// OnSaveButtonClick also checks that the folder still exists.
    /// </summary>
    private bool _directorySelected;
    private string _directoryCsr = string.Empty;
    private string _signFileName = "sign.p10";
    private string _kepFileName = "kep.p10";

    #endregion

    #region Constructor

    /// <summary>
    /// Initializes a new instance of the <see cref="SaveCsrViewModel"/> class.
    /// </summary>
    public SaveCsrViewModel(KeyGenResult generatedKeys)
    {
        _generatedKeys = generatedKeys;
        SaveCsrState? state = LoadState();
        // A restored folder that no longer exists is ignored, so DirectoryCSR stays empty and
        // saving will open the picker.
        if (!string.IsNullOrWhiteSpace(state?.Directory) && Directory.Exists(state.Directory))
        {
            DirectoryCSR = state.Directory;
            _directorySelected = true;
        }
    }

    #endregion

    #region Properties

    /// <summary>
    /// Shortens the id to its first 8 characters; for example, a 40-character id gives its first 8,
    /// and a 5-character id is returned whole.
    /// </summary>
    internal string SignKeyId => _generatedKeys.signKeyId.Length < 8
        ? _generatedKeys.signKeyId
        : _generatedKeys.signKeyId[..8];

    internal string KepKeyId => _generatedKeys.kepKeyId.Length < 8
        ? _generatedKeys.kepKeyId
        : _generatedKeys.kepKeyId[..8];

    /// <summary>
    /// The KEP CSR is saved only when generation asked for a KEP key and an id was produced.
    /// </summary>
    internal bool HasKepKey => _generatedKeys.genKepKey && _generatedKeys.kepKeyId.Length > 0;

    internal string DirectoryCSR
    {
        get => _directoryCsr;
        set
        {
            // SetProperty returns true only when the value actually changed, so
            // DirectoryIsSelected is raised only then.
            if (SetProperty(ref _directoryCsr, value))
            {
                OnPropertyChanged("DirectoryIsSelected");
            }
        }
    }

    internal string SignFileName
    {
        get => _signFileName;
        set => SetProperty(ref _signFileName, value);
    }

    internal string KepFileName
    {
        get => _kepFileName;
        set => SetProperty(ref _kepFileName, value);
    }

    /// <summary>
    /// When <c>true</c>, the CSR files are packed and saved as a single .zip.
    /// </summary>
    internal bool SaveAsArchive
    {
        get => _saveAsArchive;
        set => SetProperty(ref _saveAsArchive, value);
    }

    #endregion

    #region Methods

    internal void OnCancelButtonClick(Window window) => window.Close();

    internal async Task OnSelectDirectoryButtonClick(Window window)
    {
        IReadOnlyList<IStorageFolder> folders = await window.StorageProvider.OpenFolderPickerAsync(new FolderPickerOpenOptions
        {
            Title = Resources.SaveCsr_DlgTitle,
            AllowMultiple = false
        });
        if (folders is { Count: > 0 })
        {
            // TryGetLocalPath returns null for folders without a file-system path; in that case
            // the current selection is left unchanged.
            var localPath = folders[0].TryGetLocalPath();
            if (!string.IsNullOrWhiteSpace(localPath))
            {
                // Adds a platform separator, e.g. "/home/u/csr" becomes "/home/u/csr/".
                DirectoryCSR = AppendSeparator(localPath);
                _directorySelected = true;
            }
        }
    }

    internal async Task OnSaveButtonClick(Window window)
    {
        // The flag is reset first so that a cancelled picker leaves it false and the method
        // returns without saving.
        if (!_directorySelected || !Directory.Exists(_directoryCsr))
        {
            _directorySelected = false;
            await OnSelectDirectoryButtonClick(window);
            if (!_directorySelected)
            {
                return;
            }
        }
        try
        {
            if (_saveAsArchive)
            {
                if (!await SaveAsZip(window))
                {
                    return;
                }
            }
            else
            {
                if (!await SaveFiles(window))
                {
                    return;
                }
            }
            // SaveAsZip and WriteCsr show their own errors; a failed write returns above and
            // leaves the window open.
            SaveState(new SaveCsrState { Directory = _directoryCsr });
            window.Close();
        }
        catch (Exception e)
        {
            await Dialogs.ShowWindowMessageBox(window, Resources.Msg_Error, e.Message, MessaboxType.Error);
        }
    }

    /// <summary>
    /// Writes every generated CSR into a single .zip in <see cref="DirectoryCSR"/>.
    /// Entry names follow <see cref="SignFileName"/> and <see cref="KepFileName"/>.
    /// </summary>
    private async Task<bool> SaveAsZip(Window window)
    {
        // The archive name is fixed. An existing csrs.zip is deleted because opening in Create
        // mode needs a new file.
        string archivePath = Path.Combine(_directoryCsr, "csrs.zip");
        try
        {
            if (File.Exists(archivePath))
            {
                File.Delete(archivePath);
            }
            using ZipArchive archive = ZipFile.Open(archivePath, ZipArchiveMode.Create);
            if (_generatedKeys.signKeyCsr is not null)
            {
                // Each entry stream is disposed at the end of its block, before the next entry is
                // created, because an archive in Create mode allows only one open entry.
                ZipArchiveEntry entry = archive.CreateEntry(SanitizeFileName(_signFileName));
                using Stream stream = entry.Open();
                await stream.WriteAsync(_generatedKeys.signKeyCsr);
            }
            if (_generatedKeys.kepKeyCsr is not null && HasKepKey)
            {
                ZipArchiveEntry entry = archive.CreateEntry(SanitizeFileName(_kepFileName));
                using Stream stream = entry.Open();
                await stream.WriteAsync(_generatedKeys.kepKeyCsr);
            }
        }
        catch (Exception e)
        {
            await Dialogs.ShowWindowMessageBox(window, Resources.Msg_Error, e.Message, MessaboxType.Error);
            // Returning false keeps the window open and skips saving the folder state.
            return false;
        }
        return true;
    }

    private async Task<bool> SaveFiles(Window window)
    {
        // Starts as true, so a result with no CSRs counts as success. Using &= still attempts the
        // KEP write after a sign failure and keeps any failure in the result.
        bool written = true;
        if (_generatedKeys.signKeyCsr is not null)
        {
            written = await WriteCsr(
                window,
                _generatedKeys.signKeyCsr,
                Path.Combine(_directoryCsr, SanitizeFileName(_signFileName)));
        }
        if (_generatedKeys.kepKeyCsr is not null && HasKepKey)
        {
            written &= await WriteCsr(
                window,
                _generatedKeys.kepKeyCsr,
                Path.Combine(_directoryCsr, SanitizeFileName(_kepFileName)));
        }
        return written;
    }

    private static async Task<bool> WriteCsr(Window window, byte[] data, string fullPath)
    {
        try
        {
            // Overwrites any existing file with the same name.
            await File.WriteAllBytesAsync(fullPath, data);
        }
        catch (Exception e)
        {
            await Dialogs.ShowWindowMessageBox(window, Resources.Msg_Error, e.Message, MessaboxType.Error);
            return false;
        }
        return true;
    }

    /// <summary>
    /// Removes path separators and invalid characters from a user-provided file name.
    /// </summary>
    private static string SanitizeFileName(string name)
    {
        var fileName = name;
        // Replaces each invalid character with '_'; for example, "a/b.p10" becomes "a_b.p10".
        foreach (char c in Path.GetInvalidFileNameChars())
        {
            fileName = fileName.Replace(c, '_');
        }
        return fileName;
    }

    /// <summary>
    /// Uses a backslash on Windows and a forward slash on other platforms.
    /// </summary>
    private static string AppendSeparator(string path) =>
        RuntimeInformation.IsOSPlatform(OSPlatform.Windows) ? $"{path}\\" : $"{path}/";

    private static SaveCsrState? LoadState()
    {
        try
        {
            if (File.Exists(StatePath))
            {
                string json = File.ReadAllText(StatePath);
                // Deserializes through the generated JSON context. Read or parse errors fall
                // through to null, the same result as a missing file.
                return JsonSerializer.Deserialize(json, JsonHelper.jsonCtx.SaveCsrState);
            }
        }
        catch { }
        return null;
    }

    private static void SaveState(SaveCsrState state)
    {
        try
        {
            // Creates the config directory if it is missing. Any failure here is ignored, so a
            // successful save still closes the window.
            Directory.CreateDirectory(SystemHelper.UserConfigDirectory);
            string json = JsonSerializer.Serialize(state, JsonHelper.jsonCtx.SaveCsrState);
            File.WriteAllText(StatePath, json);
        }
        catch { }
    }

    #endregion
}

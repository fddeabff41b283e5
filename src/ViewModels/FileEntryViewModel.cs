/*
 * Wraps a FileInfo for one row of the file list, exposing its name, size, directory and full path,
 * plus a Status string that starts empty and raises change notifications when set.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using System.IO;

namespace UapkiClient.ViewModels
{
    public class FileEntryViewModel : ObservableObject
    {
        private string _status;

        public FileEntryViewModel(FileInfo fileInfo)
        {
            FileInfo = fileInfo;
            _status = "";
        }

        public FileInfo FileInfo { get; }

        public string Name => FileInfo.Name;

        public long Length => FileInfo.Length;

        public string DirectoryName => FileInfo.DirectoryName!;

        public string FullName => FileInfo.FullName;

        public string Status {
            get => _status;
            set => SetProperty(ref _status, value);
        }
    }
}

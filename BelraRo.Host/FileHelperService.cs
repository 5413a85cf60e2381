// Stands in for the Android head's file helper: the external storage is a folder in the app data folder.
using System.IO;
using BelraRo.Interfaces;
using Xamarin.Essentials;

namespace BelraRo.Host
{
    public class FileHelperService : IFileHelperService
    {
        public MemoryStream GetFileStream(string filename) => new MemoryStream(File.ReadAllBytes(Path.Combine(GetExternalStorage(), filename)));

        public string GetExternalStorage() => Directory.CreateDirectory(Path.Combine(FileSystem.AppDataDirectory, "external")).FullName;
    }
}

/*
 * Declares file helpers for images. They convert between files, byte arrays, streams and base64
 * strings, save an image with an optional string callback, and move images or signatures into a
 * temp directory. Path, name and extension lookups are also provided.
 */
using System;
using System.IO;

namespace BelraRo.Core.Interfaces.Helpers
{
    public interface IImageContainer
    {
        string ImageToBase64(string path);
        byte[] ImageToByteArray(string path);
        string Base64ToString(byte[] byteArray);
        void DeleteFile(string path);

        void SaveImage(string filename, byte[] imageBinary, Action<string> callback = null);

        string MoveImageToTempDirectory(string sourceFilePath, bool onUpgrade = false);

        string MoveSignatureToTempDirectory(string sourceFilePath);

        string GetFileName(string filePath);

        string GetFileExtension(string filePath);

        byte[] StreamToByteArray(Stream inputStream);

        string GetImagePath(string imageName);

        void WriteContent(string content);
    }
}

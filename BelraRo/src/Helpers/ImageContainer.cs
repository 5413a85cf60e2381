/*
 * Moves, saves and reads image files, working mostly in a "temp" folder under Documents that can
 * be cleaned up later. The move methods pick a source path, place the file in Documents/temp under
 * either its own name or a freshly built one, and return the new path. SaveImage writes raw bytes
 * into the same folder, and GetImagePath searches Documents first and then temp. File names and
 * extensions are cut from paths at the last "/", and the read methods turn a path into bytes or
 * Base64 text.
 */
using System;
using System.IO;
using System.Linq;
using BelraRo.Core;
using BelraRo.Core.Interfaces.Helpers;
using Xamarin.Forms;
using Xamarin.Essentials;

namespace BelraRo.Helpers
{
    public class ImageContainer : IImageContainer
    {
        public ImageContainer()
        {
        }

        /// <summary>
        /// Copies from the stream's current position to its end in 16 KB chunks: a 40 KB stream
        /// takes reads of 16, 16 and 8 KB, and then a read of 0 ends the loop. The input stream is
        /// left open for the caller to dispose.
        /// </summary>
        byte[] IImageContainer.StreamToByteArray(Stream inputStream)
        {
            byte[] buffer = new byte[16 * 1024];
            using (MemoryStream ms = new MemoryStream())
            {
                int read;
                while ((read = inputStream.Read(buffer, 0, buffer.Length)) > 0)
                {
                    ms.Write(buffer, 0, read);
                }
                return ms.ToArray();
            }
        }

        #region "Platform specific-image treatment"

        /// <summary>
        /// Renames the file to IMG_&lt;Unix milliseconds&gt;.&lt;extension&gt;, so epoch 1234 and
        /// "/x/pic.png" give "IMG_1234.png". The original name is kept on iOS when no same-named
        /// file exists in Documents/.config/Saved Images, and on other platforms when onUpgrade is
        /// true. On iOS, a match in Saved Images replaces sourceFilePath, so that copy is the one
        /// moved.
        /// </summary>
        public string MoveImageToTempDirectory(string sourceFilePath, bool onUpgrade = false)
        {
            string outputFilePath = string.Empty;

            // write the image to disk
            try
            {
                long epoch = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
                string fileExtension = GetFileExtension(sourceFilePath);
                string fileName = GetFileName(sourceFilePath);

                DebugLog.WriteLine("File Name => " + fileName);

                if (DeviceInfo.Platform == DevicePlatform.iOS)
                {
                    var imageSaveFolder = Path.Combine(Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments), ".config", "Saved Images"), fileName);
                    if (File.Exists(imageSaveFolder))
                    {
                        sourceFilePath = imageSaveFolder;
                        fileName = string.Format("IMG_{0}.{1}", Math.Abs(epoch), fileExtension);
                    }
                }
                else if (!onUpgrade)
                {
                    fileName = string.Format("IMG_{0}.{1}", Math.Abs(epoch), fileExtension);
                    DebugLog.WriteLine("File Name Android => " + fileName);
                }

                // write to a temp directory, which can be cleaned up
                var docsPath2 = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments), "temp");
                if (!Directory.Exists(docsPath2))
                    Directory.CreateDirectory(docsPath2);

                outputFilePath = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments), "temp", fileName);

                // File.Move throws if the source is missing or the destination already exists, and
                // either case sends control to the copy-and-delete fallback below.
                File.Move(sourceFilePath, outputFilePath);

                return outputFilePath;
            }
            catch (Exception ex)
            {
                DebugLog.WriteLine("Unable to move file, trying to copy. " + ex.Message);
                // Copies the file and then deletes the source; File.Copy without overwrite also
                // throws if the destination exists. Every branch returns the computed path, so
                // callers must check that the file is actually there.
                try
                {
                    File.Copy(sourceFilePath, outputFilePath);
                    File.Delete(sourceFilePath);
                    return outputFilePath;
                }
                catch (Exception ex2)
                {
                    DebugLog.WriteLine("Unable to copy/delete file, will be left around :( " + ex.Message);
                }
            }
            return outputFilePath;
        }

        /// <summary>
        /// Keeps the source file name, and prefers a same-named file in the Xamarin.Essentials
        /// AppDataDirectory over sourceFilePath. There is no fallback, so a failing File.Move
        /// throws to the caller.
        /// </summary>
        public string MoveSignatureToTempDirectory(string sourceFilePath)
        {
            string fileName = GetFileName(sourceFilePath);

            if (File.Exists(Xamarin.Essentials.FileSystem.AppDataDirectory + "/" + fileName))
                sourceFilePath = Xamarin.Essentials.FileSystem.AppDataDirectory + "/" + fileName;

            var outputFile = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments), "temp");
            if (!Directory.Exists(outputFile))
                Directory.CreateDirectory(outputFile);
            var outputFileName = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments), "temp", fileName);
            File.Move(sourceFilePath, outputFileName);

            return outputFileName;
        }

        /// <summary>
        /// Deletes the file only if it exists; a missing path is logged and ignored.
        /// </summary>
        public void DeleteFile(string path)
        {
            DebugLog.WriteLine("File path: " + path);
            if (File.Exists(path))
            {
                DebugLog.WriteLine("File Deleted...");
                File.Delete(path);
            }
        }

        /// <summary>
        /// Returns the text after the last "/": in "/a/b/photo.jpg" the last slash is at index 4,
        /// giving Substring(5, 9) = "photo.jpg". A path with no "/", even a bare "photo.jpg", gives
        /// an empty string.
        /// </summary>
        public string GetFileName(string filePath)
        {
            string fileName = "";
            int position = filePath.LastIndexOf("/");
            if (position != -1)
            {
                fileName = filePath.Substring(position + 1, filePath.Length - position - 1);
            }

            DebugLog.WriteLine("File name : " + fileName);
            return fileName;
        }

        /// <summary>
        /// Splits the path the same way as GetFileName, then takes the text after the last ".", so
        /// "/a/photo.tar.gz" gives "gz". A path with no slash or no dot gives an empty extension.
        /// </summary>
        public string GetFileExtension(string filePath)
        {
            string fileName = "";
            string fileExtension = "";

            int position = filePath.LastIndexOf("/");
            if (position != -1)
            {
                fileName = filePath.Substring(position + 1, filePath.Length - position - 1);
            }

            DebugLog.WriteLine("File name : " + fileName);

            int filePosition = fileName.LastIndexOf(".");
            if (filePosition != -1)
            {
                fileExtension = fileName.Substring(filePosition + 1, fileName.Length - filePosition - 1);
            }

            return fileExtension;
        }

        /// <summary>
        /// Writes to Documents/temp/filename and replaces any existing file there. Once the write
        /// is done, the full path goes to the callback synchronously; a null callback is skipped.
        /// </summary>
        public void SaveImage(string filename, byte[] imageBinary, Action<string> callback = null)
        {
            var docsPath2 = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments), "temp");

            if (!Directory.Exists(docsPath2))
                Directory.CreateDirectory(docsPath2);

            var documents = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments), "temp", filename);

            File.WriteAllBytes(documents, imageBinary);

            if (callback != null)
            {
                callback.Invoke(documents);
            }
        }
        #endregion


        /// <summary>
        /// Returns null for a null or empty path and for an empty file, and FileMode.Open throws if
        /// the file is missing. The whole file is read into memory first.
        /// </summary>
        public byte[] ImageToByteArray(string path)
        {
            DebugLog.WriteLine("Image Path |=> " + path);
            if (string.IsNullOrEmpty(path))
            {
                DebugLog.WriteLine("---------------------------------------");
                DebugLog.WriteLine("Not able to find the actual image path");
                DebugLog.WriteLine("---------------------------------------");
                return null;
            }
            var image = new Image { Source = path };

            if (image != null)
            {
                using (Stream stream = new FileStream(path, FileMode.Open))
                {

                    var base64String = string.Empty;

                    MemoryStream ms = new MemoryStream();
                    stream.CopyTo(ms);
                    var imageByte = ms.ToArray();

                    if (imageByte.Any())
                    {
                        return imageByte;
                    }
                    else
                    {
                        return null;
                    }
                }
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Reads the file the same way as ImageToByteArray but returns the bytes through
        /// Convert.ToBase64String. It returns an empty string where that method returns null.
        /// </summary>
        public string ImageToBase64(string path)
        {
            DebugLog.WriteLine("Image Path |=> " + path);
            if (string.IsNullOrEmpty(path))
            {
                DebugLog.WriteLine("---------------------------------------");
                DebugLog.WriteLine("Not able to find the actual image path");
                DebugLog.WriteLine("---------------------------------------");
                return string.Empty;
            }
            Image image = new Image { Source = path };

            if (image != null)
            {
                using (Stream stream = new FileStream(path, FileMode.Open))
                {

                    var base64String = string.Empty;

                    MemoryStream ms = new MemoryStream();
                    stream.CopyTo(ms);
                    var imageByte = ms.ToArray();

                    if (imageByte.Any())
                    {
                        return System.Convert.ToBase64String(imageByte);
                    }
                    else
                    {
                        return base64String;
                    }
                }
            }
            else
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Decodes the bytes as UTF-8 text; no Base64 decoding happens here.
        /// </summary>
        public string Base64ToString(byte[] byteArray)
        {
            return System.Text.Encoding.UTF8.GetString(byteArray);
        }

        /// <summary>
        /// Checks Documents directly and then Documents/temp. The temp path is returned even when
        /// no file exists there, so the result does not prove the file exists.
        /// </summary>
        public string GetImagePath(string imageName)
        {
            var imagePath = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments), imageName);

            if (File.Exists(imagePath))
            {
                DebugLog.WriteLine("ImagePath => " + imagePath);
                return imagePath;
            }
            else
            {
                imagePath = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments), "temp", imageName);
            }

            if (File.Exists(imagePath))
            {
                DebugLog.WriteLine("Temp directory ImagePath => " + imagePath);
            }
            return imagePath;

        }
        //This method is create to log the Request message.
        public void WriteContent(string content)
        {
            // Overwrites Documents/Request.txt on each call, so only the latest content is kept;
            // any exception is logged and swallowed.
            try
            {
                var imagePath = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments), "Request.txt");
                DebugLog.WriteLine("File Path => " + imagePath);
                File.WriteAllText(imagePath, content);
            }
            catch (Exception ex)
            {
                DebugLog.WriteLine(ex.Message);
            }
        }


    }
}

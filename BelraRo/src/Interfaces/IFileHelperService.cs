/*
 * Yields a MemoryStream for a file name and a string for external storage.
 */
using System.IO;

namespace BelraRo.Interfaces
{
	public interface IFileHelperService
	{
        public MemoryStream GetFileStream(string filename);
        public string GetExternalStorage();
	}
}

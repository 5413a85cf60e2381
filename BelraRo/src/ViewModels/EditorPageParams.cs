/*
 * Carries a file name, an image stream or file path, and an edit flag into the editor's Init.
 */
using Newtonsoft.Json;
using System.IO;

namespace BelraRo.ViewModels
{
    public class EditorPageParams
    {
        public string FileName { get; set; }
        public string FilePath { get; set; }
        public Stream MediaFile { get; set; }
        public bool BeginEdit { get; set; }
    }
}

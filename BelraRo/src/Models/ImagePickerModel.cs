/*
 * Holds an identifier and a file path for one picked image.
 */
namespace BelraRo.Models
{
    public class ImagePickerModel
    {
        public int Id { get; set; }
        public string path { get; set; }
    }
}

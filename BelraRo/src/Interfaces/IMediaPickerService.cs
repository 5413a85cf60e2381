/*
 * TakePicture asynchronously yields a Plugin.Media MediaFile.
 */
using System.Threading.Tasks;
using Plugin.Media.Abstractions;

namespace BelraRo.Interfaces
{
    public interface IMediaPickerService
    {
        Task<MediaFile> TakePicture();
    }
}

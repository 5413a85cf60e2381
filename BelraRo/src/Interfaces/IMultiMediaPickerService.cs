/*
 * OpenGallery returns a plain Task, so it hands back no picked media directly.
 */
using System.Threading.Tasks;

namespace BelraRo.Interfaces
{
    public interface IMultiMediaPickerService
    {
        Task OpenGallery();
    }
}

/*
 * Declares saving and deleting form answer images, setting the new flag by answer id, and clearing
 * either all images or only new ones.
 */
using BelraRo.Core.Models;
using System.Threading.Tasks;

namespace BelraRo.Core.Interfaces.Services
{
    public interface IFormAnswerImageService
    {
        Task Save(FormAnswerImage formAnswerImage);

        Task Delete(FormAnswerImage formAnswerImage);

        Task SetIsNew(string answerId, bool isNew);

        Task ClearAllData();

        Task ClearAllNewImages();
    }
}

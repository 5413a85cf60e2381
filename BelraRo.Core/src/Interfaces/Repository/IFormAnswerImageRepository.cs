/*
 * IBaseRepository for FormAnswerImage, declaring no members of its own.
 */
using BelraRo.Core.Models;

namespace BelraRo.Core.Interfaces.Repository
{
    public interface IFormAnswerImageRepository : IBaseRepository<FormAnswerImage>
    {
    }
}

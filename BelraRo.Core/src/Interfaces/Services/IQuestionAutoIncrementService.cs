/*
 * Declares asynchronous retrieval of the next sequence string for a question and form token, plus
 * sync by row version.
 */
using System.Threading.Tasks;
using BelraRo.Core.Models;

namespace BelraRo.Core.Interfaces.Services
{
    public interface IQuestionAutoIncrementService
    {
        Task<string> GetNextSequence(int originalQuestionId, string formToken);

        Task SyncAutoIncrementData(long rowVersion = 0);
    }
}

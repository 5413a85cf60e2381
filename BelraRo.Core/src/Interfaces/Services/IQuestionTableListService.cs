/*
 * Declares asynchronous lookup of a QuestionTableList by question id and sync of those records by
 * row version.
 */
using BelraRo.Core.Models;
using System.Threading.Tasks;

namespace BelraRo.Core.Interfaces.Services
{
    public interface IQuestionTableListService
    {
        Task<QuestionTableList> SelectByQuestionId(int questionId);

        Task SyncQuestionTableListByRowVersion(long rowVersion = 0);
    }
}

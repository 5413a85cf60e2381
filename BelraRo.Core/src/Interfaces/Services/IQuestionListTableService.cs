/*
 * Declares a single asynchronous sync of question list tables by row version.
 */
using System.Threading.Tasks;

namespace BelraRo.Core.Interfaces.Services
{
    public interface IQuestionListTableService
    {
        Task SyncQuestionListTableByRowVersions(long rowVersion = 0);
    }
}

/*
 * Declares remote question table list reads, pairing a byte-array lowest row version with a fetch
 * that takes a long row version.
 */
using BelraRo.Core.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace BelraRo.Core.Interfaces.Api
{
    public interface IQuestionTableListApi
    {
        Task<byte[]> GetLowestRowVersion();
        Task<IList<QuestionTableList>> GetAllQuestionTableListEntries(long rowVersion = 0);
    }
}

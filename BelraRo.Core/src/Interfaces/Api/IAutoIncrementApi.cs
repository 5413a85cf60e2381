/*
 * Declares the remote calls for question auto-increment data: a lowest row version as bytes, rows
 * from a row version, and a next sequence string.
 */
using BelraRo.Core.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace BelraRo.Core.Interfaces.Api
{
    public interface IAutoIncrementApi
    {
        Task<byte[]> GetLowestRowVersion();

        Task<ICollection<QuestionAutoIncrement>> GetAutoIncrementsData(long rowVersion = 0);

        Task<string> GetNextSequence(int originalQuestionId, string code, string UserName, string formToken);
    }
}

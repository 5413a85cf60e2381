/*
 * Declares remote reads of form answer types: a lowest row version as bytes and types from a long
 * row version.
 */
using BelraRo.Core.Models;
using System.Threading.Tasks;

namespace BelraRo.Core.Interfaces.Api
{
    public interface IFormAnswerTypeApi
    {
        Task<byte[]> GetLowestRowVersion();
        Task<System.Collections.Generic.List<FormAnswerType>> GetFormAnswerTypes(long rowVersion = 0);
    }
}

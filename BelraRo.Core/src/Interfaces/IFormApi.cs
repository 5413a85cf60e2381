/*
 * Declares remote reads of active forms from a row version, plus the lowest row version as bytes.
 */
using BelraRo.Core.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace BelraRo.Core.Interfaces
{
    public interface IFormApi
    {
        Task<byte[]> GetLowestRowVersion();

        Task<ICollection<Form>> GetAllActiveForms(long rowVersion = 0);
    }
}

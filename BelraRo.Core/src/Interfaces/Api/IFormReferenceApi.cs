/*
 * Declares one remote call that returns form references for a query string supplied by the caller.
 */
using BelraRo.Core.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace BelraRo.Core.Interfaces.Api
{
    public interface IFormReferenceApi
    {
        Task<ICollection<FormReference>> GetFormReferences(string query);
    }

}

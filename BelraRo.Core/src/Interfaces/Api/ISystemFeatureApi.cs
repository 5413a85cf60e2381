/*
 * Declares one remote call that fetches system features, with no row version filter.
 */
using BelraRo.Core.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace BelraRo.Core.Interfaces.Api
{
    public interface ISystemFeatureApi
    {
        Task<IEnumerable<SystemFeature>> GetSystemFeatures();
    }
}

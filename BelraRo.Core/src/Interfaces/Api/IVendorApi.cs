/*
 * Declares remote vendor reads: the lowest row version as bytes and vendors from a row version.
 */
using BelraRo.Core.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace BelraRo.Core.Interfaces.Api
{
    public interface IVendorApi
    {
        Task<byte[]> GetLowestRowVersion();
        Task <IList<Vendor>> GetAllVendors(long rowVersion = 0);
    }

}

/*
 * Declares inventory mobile calls. They read table data by name from a row version, and push
 * headers, images and header details, each returning a string list. Completion calls then mark a
 * header's push as done.
 */
using BelraRo.Core.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace BelraRo.Core.Interfaces
{
    public interface IInvMobileApi
    {
        Task<byte[]> GetLowestRowVersion(string tableName);
        Task<string> GetInvMobileTableDataAsync(string tableName, long rowVersion = 0);
        Task<List<string>> InsertOrUpdateHeaderDataAsync(InvMobile_Header header, string mobileDeviceId, string userId);
        Task<List<string>> InsertOrUpdateImageDataAsync(InvMobile_Images image);
        Task<List<string>> InsertOrUpdateHeaderDetailsDataAsync(List<InvMobile_HeaderDetails> headerDetails, string mobileDeviceId, string userId);
        /// <summary>
        /// Both completion calls take the same header, device and user ids and return only a bool.
        /// </summary>
        Task<bool> ProcessPushHeaderCompleteAsync(string headerId, string deviceId, string userId);
        Task<bool> ProcessPushHeaderDetailsCompleteAsync(string headerId, string deviceId, string userId);
    }
}

/*
 * Declares asynchronous insert-or-update of an InvMobile header, one image and a list of header
 * details, each returning a list of strings, plus a push-complete step for a header id that
 * reports its outcome as a bool.
 */
using BelraRo.Core.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace BelraRo.Core.Interfaces.Services
{
    public interface IInvMobileService
    {
        Task<List<string>> InvMobileHeaderInsertOrUpdate(InvMobile_Header header, string mobileDeviceId, string userId);

        Task<List<string>> InvMobileImagesInsertOrUpdate(InvMobile_Images image);

        Task<List<string>> InvMobileHeaderDetailsInsertOrUpdate(List<InvMobile_HeaderDetails> headerDetails, string mobileDeviceId, string userId);

        Task<bool> ProcessPushHeaderCompleteAsync(string headerId, string deviceId, string userId);
    }
}

/*
 * Sends inventory header, header-detail and image records to the server through IInvMobileApi, and
 * signals when a header push is complete; nothing is stored locally. Each method returns the API
 * result when there is one, and otherwise null or false. Exceptions raised by the API calls are
 * logged instead of thrown, so callers cannot tell a failed call from an empty answer. The device
 * id and user id are passed to the API unchanged.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using BelraRo.Core.Enums;
using BelraRo.Core.Helpers;
using BelraRo.Core.Interfaces;
using BelraRo.Core.Interfaces.Repository;
using BelraRo.Core.Interfaces.Services;
using BelraRo.Core.Models;
using BelraRo.Interfaces;

namespace BelraRo.Core.Services
{
    public class InvMobileService : IInvMobileService
    {
        private readonly IInsightsService insightsService;
        private readonly IInvMobileApi invMobileApi;

        public InvMobileService(IInvMobileApi invMobileApi,
                                IInsightsService insightsService)
        {
            this.invMobileApi = invMobileApi;
            this.insightsService = insightsService;
        }

        /// <summary>
        /// Returns the server's list of strings as it is, or null when the API returns null or
        /// throws.
        /// </summary>
        public async Task<List<string>> InvMobileHeaderInsertOrUpdate(InvMobile_Header header, string mobileDeviceId, string userId)
        {
            // Writes an empty line to the debug log to separate this call's output; this line sits
            // outside the try block.
            DebugLog.WriteLine("");
            try
            {
                var result = await invMobileApi.InsertOrUpdateHeaderDataAsync(header, mobileDeviceId, userId);

                if (result != null)
                {
                    DebugLog.WriteLine("InvMobileHeader Data inserted!!!");
                    return result;
                }
            }
            catch (Exception ex)
            {
                DebugLog.WriteLine(ex.Message);
            }
            return null;
        }

        /// <summary>
        /// Unlike the header calls, this one carries no device id or user id.
        /// </summary>
        public async Task<List<string>> InvMobileImagesInsertOrUpdate(InvMobile_Images image)
        {
            DebugLog.WriteLine("");
            try
            {
                var result = await invMobileApi.InsertOrUpdateImageDataAsync(image);

                if (result != null)
                {
                    DebugLog.WriteLine("InvMobileImages Data inserted!!!");
                    return result;
                }
            }
            catch (Exception ex)
            {
                DebugLog.WriteLine(ex.Message);
            }
            return null;
        }

        /// <summary>
        /// The whole list goes in one API call, and its result, or null, is returned the same way
        /// as for a single header.
        /// </summary>
        public async Task<List<string>> InvMobileHeaderDetailsInsertOrUpdate(List<InvMobile_HeaderDetails> headerDetails, string mobileDeviceId, string userId)
        {
            DebugLog.WriteLine("");

            try
            {
                var result = await invMobileApi.InsertOrUpdateHeaderDetailsDataAsync(headerDetails, mobileDeviceId, userId);

                if (result != null)
                {
                    DebugLog.WriteLine("InvMobileHeaderDetails Data inserted!!!");
                    DebugLog.WriteLine("");

                    return result;
                }

            }
            catch (Exception ex)
            {
                DebugLog.WriteLine(ex.Message);
            }
            return null;
        }

        /// <summary>
        /// Only a true result is passed back; false covers both a false reply and an exception.
        /// </summary>
        public async Task<bool> ProcessPushHeaderCompleteAsync(string headerId, string deviceId, string userId)
        {
            try
            {
                DebugLog.WriteLine("");

                var result = await invMobileApi.ProcessPushHeaderCompleteAsync(headerId, deviceId, userId);
                if (result)
                {
                    DebugLog.WriteLine("Data Pushed!!!");
                    return result;
                }
            }
            catch (Exception ex)
            {
                DebugLog.WriteLine(ex.Message);
            }
            return false;
        }

    }
}

/*
 * Wraps the server's inventory-mobile endpoints. Each method builds a URL with URLHelper, sends it
 * through the injected IBaseApi and reads the response body as a string, which most methods then
 * parse as JSON with Newtonsoft. No method checks the HTTP status, so whatever body comes back is
 * parsed. Every method catches any exception, writes its message to DebugLog and returns a
 * fallback: null for data and lists, false for the boolean calls. Callers therefore see failures
 * only as those values, and the class keeps no state beyond the shared IBaseApi.
 */
using BelraRo.Core.Helpers;
using BelraRo.Core.Interfaces;
using BelraRo.Core.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace BelraRo.Core.Services
{
    public class InvMobileApi : IInvMobileApi
    {
        /// <summary>
        /// Shared transport for every call; it is set once in the constructor and never replaced.
        /// </summary>
        private readonly IBaseApi _baseApi;

        public InvMobileApi(IBaseApi baseApi)
        {
            _baseApi = baseApi;
        }

        /// <summary>
        /// Returns the server's lowest row version for a table as raw bytes. Json.NET reads a JSON
        /// string into byte[] by base64-decoding it, so the body must be a quoted base64 string or
        /// null. InvMobileCustomUomService turns these bytes into a number with BitConverter.
        /// </summary>
        public async Task<byte[]> GetLowestRowVersion(string tableName)
        {
            try
            {
                var url = URLHelper.GetInvMobileLowestVersionUrl(tableName);
                var response = await _baseApi.GetRequestAsync(url);
                var result = JsonConvert.DeserializeObject<byte[]>(await response.Content.ReadAsStringAsync());
                return result;
            }
            catch (Exception ex)
            {
                DebugLog.WriteLine(ex.Message);
            }
            // Reached only after an exception; this null looks the same to the caller as a server
            // reply of JSON null.
            return null;
        }

        /// <summary>
        /// Returns the raw JSON body unparsed, so each table's sync service can deserialize it into
        /// its own model type. A rowVersion of 0 is what a caller passes when it holds no version.
        /// </summary>
        public async Task<String> GetInvMobileTableDataAsync(String tableName, Int64 rowVersion = 0)
        {
            try
            {
                DebugLog.WriteLine("Table name | " + tableName);
                var url = URLHelper.GetInvMobileDataUrl(tableName, rowVersion);
                var response = await _baseApi.GetRequestAsync(url);
                var result = await response.Content.ReadAsStringAsync();               
                return result;
            }
            catch (Exception ex)
            {
                DebugLog.WriteLine(ex.Message);
            }
            return null;
        }

        /// <summary>
        /// Posts one header as JSON and returns the list of strings the server sends back. The
        /// device and user ids go into the URL, not into the body.
        /// </summary>
        public async Task<List<string>> InsertOrUpdateHeaderDataAsync(InvMobile_Header header, string mobileDeviceId, string userId)
        {
            try
            {
                string headerSerializeObject = JsonConvert.SerializeObject(header);
                DebugLog.WriteLine("API - InvMobileHeader/InsertOrUpdate");
                DebugLog.WriteLine("Header ID | " + header.InvMobileHeaderId);
                DebugLog.WriteLine("Device ID | " + mobileDeviceId);
                DebugLog.WriteLine("User ID | " + userId);
                DebugLog.WriteLine("Payload | " + headerSerializeObject);

                var url = URLHelper.GetInvMobileHeaderInsertOrUpdateUrl(mobileDeviceId, userId);
                // Two awaits are needed: the first completes the POST and the second reads the
                // body. A body of JSON null yields a null list, just like the failure path.
                var result = JsonConvert.DeserializeObject<List<string>>(await (await _baseApi.PostRequestAsync(url, headerSerializeObject)).Content.ReadAsStringAsync());

                DebugLog.WriteLine("Result | " + JsonConvert.SerializeObject(result));

                return result;
            }
            catch (Exception ex)
            {
                DebugLog.WriteLine(ex.Message);
            }
            return null;
        }

        /// <summary>
        /// Same shape as the header call, but the URL carries no device or user id, so the image's
        /// ids travel only inside the serialized payload.
        /// </summary>
        public async Task<List<string>> InsertOrUpdateImageDataAsync(InvMobile_Images image)
        {
            try
            {
                string imageSerializeObject = JsonConvert.SerializeObject(image);
                DebugLog.WriteLine("API - InvMobileImages/Insert");
                DebugLog.WriteLine("Image ID | " + image.InvMobileImagesId);
                DebugLog.WriteLine("Header ID | " + image.InvMobileHeaderId);
                DebugLog.WriteLine("Payload | " + imageSerializeObject);

                var url = URLHelper.GetInvMobileHeaderImageInsertOrUpdateUrl();
                var result = JsonConvert.DeserializeObject<List<string>>(await (await _baseApi.PostRequestAsync(url, imageSerializeObject)).Content.ReadAsStringAsync());

                DebugLog.WriteLine("Result | " + JsonConvert.SerializeObject(result));

                return result;
            }
            catch (Exception ex)
            {
                DebugLog.WriteLine(ex.Message);
            }
            return null;
        }

        /// <summary>
        /// Sends all detail rows in one POST as a JSON array, so an empty list still makes a
        /// request with the body [].
        /// </summary>
        public async Task<List<string>> InsertOrUpdateHeaderDetailsDataAsync(List<InvMobile_HeaderDetails> headerDetails, string mobileDeviceId, string userId)
        {
            try
            {
                string headerDetailSerializeObject = JsonConvert.SerializeObject(headerDetails);
                DebugLog.WriteLine("API - InvMobileHeaderDetails/InsertOrUpdate");

                DebugLog.WriteLine("Device ID | " + mobileDeviceId);
                DebugLog.WriteLine("User ID | " + userId);
                DebugLog.WriteLine("Payload | " + headerDetailSerializeObject);

                var url = URLHelper.GetInvMobileHeaderDetailsInsertOrUpdateUrl(mobileDeviceId, userId);
                var result = JsonConvert.DeserializeObject<List<string>>(await (await _baseApi.PostRequestAsync(url, headerDetailSerializeObject)).Content.ReadAsStringAsync());

                DebugLog.WriteLine("Result | " + JsonConvert.SerializeObject(result));

                return result;
            }
            catch (Exception ex)
            {
                DebugLog.WriteLine(ex.Message);
            }
            return null;
        }

        /// <summary>
        /// Marks a header's push as finished by sending a PUT with an empty body and parsing the
        /// reply as a JSON boolean. The endpoint name, the ids and the result are all logged.
        /// </summary>
        public async Task<bool> ProcessPushHeaderCompleteAsync(string headerId, string deviceId, string userId)
        {
            try
            {
                DebugLog.WriteLine("API - InvMobileHeader/ProcessPushComplete");
                DebugLog.WriteLine("Header ID | " + headerId);
                DebugLog.WriteLine("Device ID | " + deviceId);
                DebugLog.WriteLine("User ID | " + userId);

                var url = URLHelper.GetInvMobileHeaderProcessPushCompleteUrl(headerId, deviceId, userId);
                var result = JsonConvert.DeserializeObject<bool>(await (await _baseApi.PutRequestAsync(url, string.Empty)).Content.ReadAsStringAsync());

                DebugLog.WriteLine("Result | " + JsonConvert.SerializeObject(result));

                return result;
            }
            catch (Exception ex)
            {
                DebugLog.WriteLine(ex.Message);
            }
            return false;
        }

        /// <summary>
        /// Counterpart for header details. Unlike the header call, it sends a POST rather than a
        /// PUT and logs neither the endpoint name nor the result.
        /// </summary>
        public async Task<bool> ProcessPushHeaderDetailsCompleteAsync(string headerId, string deviceId, string userId)
        {
            try
            {
                DebugLog.WriteLine("Header ID | " + headerId);
                DebugLog.WriteLine("Device ID | " + deviceId);
                DebugLog.WriteLine("User ID | " + userId);

                var url = URLHelper.GetInvMobileHeaderDetailsProcessPushCompleteUrl(headerId, deviceId, userId);
                var result = JsonConvert.DeserializeObject<bool>(await (await _baseApi.PostRequestAsync(url, string.Empty)).Content.ReadAsStringAsync());

                return result;
            }
            catch (Exception ex)
            {
                DebugLog.WriteLine(ex.Message);
            }
            // False covers both a server reply of false and any exception, so callers can't tell
            // them apart.
            return false;
        }

    }
}

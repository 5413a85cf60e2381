/*
 * Client record with name, URL and version fields, keyed in SQLite by an auto-incremented Id.
 */
using System;
using BelraRo.Core.Interfaces;
using Newtonsoft.Json;
using SQLite;

namespace BelraRo.Core.Models
{
    public class Client : BaseType, IIdentifiable
    {
        [PrimaryKey] [AutoIncrement] public int Id { get; set; }

        public bool IsActive { get; set; }
        public string Name { get; set; }
        public string Url { get; set; }
        public int AppVersion { get; set; }
        public double MobileAppVersion { get; set; }
        public string MinimumMobileVersion { get; set; }
        public DateTime? AppExpiryDate { get; set; }

        /// <summary>
        /// Left out of JSON only; lacking [Ignore], SQLite still stores it, as it does
        /// SuccessConnect below.
        /// </summary>
        [JsonIgnore]
        public string ErrorMessage { get; set; }

        [JsonIgnore]
        public bool SuccessConnect { get; set; }
    }
}

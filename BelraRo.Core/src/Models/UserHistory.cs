using System;
using Newtonsoft.Json;

namespace BelraRo.Core.Models
{
    /// <summary>
    /// User History holds the client code, authentication information and client url
    /// for quick and easy auto-login to the application.
    /// </summary>
    public class UserHistory
    {
        public string ClientName { get; set; }
        public string ClientUrl { get; set; }
        public string ClientDBName { get; set; }
        public int AppVersion { get; set; }
        public string AuthData { get; set; }
        public string AccessCode { get; set; }

        /// <summary>
        /// Not serialized, so the preference JSON holds only AuthData.
        /// </summary>
        [JsonIgnore]
        public string AuthData_Username 
        {
            get 
            {
                // "user1:pw" gives "user1". Without a colon, the whole string is returned.
                var split = AuthData.Split(':');
                return split[0];
            }
        }
    }
}

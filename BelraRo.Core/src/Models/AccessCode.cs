/*
 * Access code record tied to a client by ClientId, carrying the related Client that ClientName
 * reads.
 */
using BelraRo.Core.Interfaces;
using Newtonsoft.Json;
using SQLite;

namespace BelraRo.Core.Models
{
    public class AccessCode : BaseType, IIdentifiable
    {
        public int Id { get; set; }
        public bool IsActive { get; set; }
        public string Code { get; set; }
        public int ClientId { get; set; }

        public virtual Client Client { get; set; }

        /// <summary>
        /// Gives an empty string instead of null when Client is not set.
        /// </summary>
        public string ClientName => Client != null ? Client.Name : string.Empty;
    }
}

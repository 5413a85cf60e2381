/*
 * A route group whose SQLite auto-increment key is GroupId, while Id is the identifier read from
 * JSON. IsActive maps from the lower-case key isActive and stays null when that key is absent.
 */
using BelraRo.Core.Interfaces;
using Newtonsoft.Json;
using SQLite;

namespace BelraRo.Core.Models
{
    public class RouteGroup : IIdentifiable
    {
        [PrimaryKey, AutoIncrement]
        public int GroupId { get; set; }

        [JsonProperty("Id")]
        public int Id { get; set; }
        public string Name { get; set; }
        public int CompanyId { get; set; }
        public int? FormsId { get; set; }

        [JsonProperty("isActive")]
        public bool? IsActive { get; set; }

        [JsonProperty("RwVersion")]
        public byte[] RwVersion { get; set; }
    }
}

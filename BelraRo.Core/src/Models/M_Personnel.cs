/*
 * A personnel record stored in SQLite and filled from JSON. Its upper-case, underscore-separated
 * keys map onto these properties through JsonProperty.
 */
using BelraRo.Core.Interfaces;
using Newtonsoft.Json;
using SQLite;
using System;

namespace BelraRo.Core.Models
{
    public class M_Personnel : BaseType, IIdentifiable
    {
        /// <summary>
        /// A local auto-increment key with no JsonProperty, separate from Personnel_Key and
        /// Personnel_Id.
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }

        [JsonProperty("PERSONNEL_KEY")]
        public Guid Personnel_Key { get; set; }

        [JsonProperty("PERSONNEL_ID")]
        public string Personnel_Id { get; set; }

        [JsonProperty("FIRST_NAME")]
        public string First_Name { get; set; }

        [JsonProperty("MIDDLE_NAME")]
        public string Middle_Name { get; set; }

        [JsonProperty("LAST_NAME")]
        public string Last_Name { get; set; }

        [JsonProperty("PERSONNEL_STATUS_IND")]
        public string Personnel_Status_Ind { get; set; }

        [JsonProperty("EMAIL")]
        public string Email { get; set; }

        [JsonProperty("NAME")]
        public string Name { get; set; }

        /// <summary>
        /// This is nullable, so an absent or null hire date stays null.
        /// </summary>
        [JsonProperty("DATE_OF_HIRE")]
        public DateTime? Date_Of_Hire { get; set; }

        [JsonProperty("UNION_ID")]
        public string Union_Id { get; set; }

        [JsonProperty("UNION_LOCAL")]
        public string Union_Local { get; set; }

        [JsonProperty("UNION_CLASS")]
        public string Union_Class { get; set; }

        [JsonProperty("CERTIFIED_CLASS")]
        public string Certified_Class { get; set; }

        [JsonProperty("DEFAULT_JOB")]
        public string Default_Job { get; set; }

        [JsonProperty("UNION_IND")]
        public string Union_Ind { get; set; }

        /// <summary>
        /// This has no attribute, so Newtonsoft matches it by property name, and the bytes arrive
        /// base64-decoded.
        /// </summary>
        public byte[] RwVersion { get; set; }
    }
}

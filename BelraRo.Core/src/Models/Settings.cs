using BelraRo.Core.Interfaces;
using SQLite;

namespace BelraRo.Core.Models
{
    /// <summary>
    /// Settings holds on to a set of key value pair in the Settings object;
    /// This is to avoid doing something with Preferences.Set; which takes away configurability 
    /// when it is required for mobile to operate in different ways.
    /// </summary>
    public class Settings : IIdentifiable
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        /// <summary>
        /// Key and Value are free text. Value has to be parsed by whoever reads it.
        /// </summary>
        public string Key { get; set; }
        public string Value { get; set; }
    }
}

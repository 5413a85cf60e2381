/*
 * A named feature flag for each company, with a route string and an enabled flag stored as
 * columns.
 */
using BelraRo.Core.Interfaces;
using SQLite;

namespace BelraRo.Core.Models
{
    public class SystemFeature : BaseType, IIdentifiable
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }

        public string Name { get; set; }
        public bool IsEnabled { get; set; }
        public string Route { get; set; }
        public int CompanyId { get; set; }
        
    }
}

/*
 * Pairs a grid MappingName with a ColumnName, both plain strings.
 */
namespace BelraRo.Core.Models
{
    public class DataGridColumnName
    {
        public DataGridColumnName()
        {
        }

        public string MappingName { get; set; }

        public string ColumnName { get; set; }
    }
}

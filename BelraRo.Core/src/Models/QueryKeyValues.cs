/*
 * Plain data holder of three strings: ReplacementString, Position and Value.
 */
namespace BelraRo.Core.Models
{
    public class QueryKeyValues
    {
        public string ReplacementString { get; set; }
        public string Position { get; set; }
        public string Value { get; set; }
    }
}

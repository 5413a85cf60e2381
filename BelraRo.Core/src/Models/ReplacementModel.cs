/*
 * Carries three strings describing a character replacement; it has no logic of its own.
 */
namespace BelraRo.Core.Models
{
    public class ReplacementModel
    {
        public string ReplacmentString { get; set; }
        public string CharecterInString { get; set; }
        public string CharecterToChange { get; set; }
    }
}

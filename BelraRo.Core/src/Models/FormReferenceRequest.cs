/*
 * Holds one query string in a property named in lower case.
 */
namespace BelraRo.Core.Models
{
    public class FormReferenceRequest
    {
        public string query { get; set; }
    }
}

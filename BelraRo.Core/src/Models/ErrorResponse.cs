/*
 * Carries a single error Message string and nothing else.
 */
namespace BelraRo.Core.Models
{
    public class ErrorResponse
    {
        public string Message { get; set; }
    }
}

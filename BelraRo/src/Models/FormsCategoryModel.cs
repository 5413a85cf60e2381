/*
 * Pairs a category name with its completed value, kept as text.
 */
namespace BelraRo.Models
{
    public class FormsCategoryModel
    {
        public string Category { get; set; }
        public string Completed { get; set; }
    }
}

/*
 * Holds the display text of one sort option for a job list.
 */
namespace BelraRo.Models
{
    public class JobSortOptionsModel
    {
        public string SortOption { get; set; }
    }
}

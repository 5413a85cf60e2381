/*
 * Holds the title, number and count of one job, all as text.
 */
namespace BelraRo.Models
{
    public class JobsModel
    {
        public string Title { get; set; }
        public string Number { get; set; }
        public string Count { get; set; }
        /// <summary>
        /// This is the first character of Title as a string. It throws when Title is null or empty.
        /// </summary>
        public string TitleSort
        {
            get
            {
                return Title[0].ToString();
            }
        }
    }
}

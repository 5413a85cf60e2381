/*
 * Holds the title, detail and date text of one form in a list.
 */
namespace BelraRo.Models
{
    public class MyFormsModel
    {
        public string Title { get; set; }
        public string Detail { get; set; }
        public string Date { get; set; }
    }
}

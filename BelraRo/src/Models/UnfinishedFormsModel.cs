/*
 * Holds one unfinished form for display: its title, job title, last-updated text, detail, form
 * type, submission id and form reference, with flags that show or hide the reference and the job.
 */
namespace BelraRo.Models
{
    public class UnfinishedFormsModel
    {
        public string Title { get; set; }
        public string JobTitle { get; set; }
        public string LastUpdated { get; set; }
        public string Detail { get; set; }
        public string FormType { get; set; }
        public string FormReference { get; set; }
        public int FormSubmissionId { get; set; }
        public bool IsFormReferenceVisible { get; set; }
        public bool IsJobVisible { get; set; }
    }
}

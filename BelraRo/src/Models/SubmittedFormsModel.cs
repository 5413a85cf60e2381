/*
 * Holds one submitted form for display: its title, last-updated text, detail, submission id, and a
 * copy command with its label. It also keeps a form reference and a flag that controls whether the
 * reference is shown.
 */
using System.Windows.Input;
using BelraRo.Resources;

namespace BelraRo.Models
{
    public class SubmittedFormsModel
    {
        public string Title { get; set; }
        public string LastUpdated { get; set; }
        public string Detail { get; set; }
        public int FormSubmissionId { get; set; }
        public string CopyText { get; set; }
        public ICommand CopyCommand { get; set; }
        public string FormReference { get; set; }
        public bool IsFormReferenceVisible { get; set; }
    }
}

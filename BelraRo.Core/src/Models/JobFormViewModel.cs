/*
 * Pairs a job form with its form and a last-submitted date held as text.
 */
using BelraRo.Core.Interfaces;
using SQLite;

namespace BelraRo.Core.Models
{
    public class JobFormViewModel : IFormViewModel
    {
        public JobForm JobForm { get; set; }
        public Form Form { get; set; }
        public string LastSubmittedDate { get; set; }
    }
}

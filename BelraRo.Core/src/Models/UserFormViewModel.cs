/*
 * Pairs a user form with its form and a last-submitted date held as text.
 */
using BelraRo.Core.Interfaces;
using SQLite;

namespace BelraRo.Core.Models
{
    public class UserFormViewModel : IFormViewModel
    {
        public UserForm UserForm { get; set; }
        public Form Form { get; set; }
        public string LastSubmittedDate { get; set; }
    }
}

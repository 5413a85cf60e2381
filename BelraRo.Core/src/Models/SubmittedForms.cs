/*
 * Records the last submission date, held as text, for a form and user name, with the form types in
 * one string.
 */
using BelraRo.Core.Interfaces;
using SQLite;

namespace BelraRo.Core.Models
{
    public class SubmittedForms : IIdentifiable
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }

        public string UserName { get; set; }

        public string LastSubmittedDate{ get; set; }

        public int FormId { get; set; }

        public string FormTypes { get; set; }
  
    }
}

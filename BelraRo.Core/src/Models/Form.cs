/*
 * Form record keyed in SQLite by Id, which is not auto-incremented, so the caller supplies it.
 * Description is trimmed whenever it is set, and FormCategories lives only in memory because
 * SQLite ignores it.
 */
using System.Collections.Generic;
using BelraRo.Core.Interfaces;
using SQLite;

namespace BelraRo.Core.Models
{
    public class Form : BaseType, IIdentifiable
    {
        #region --- Private Variables ---
        private string _description;
        #endregion

        #region --- Constructor ---
        public Form()
        {
        }
        #endregion

        [PrimaryKey]
        public int Id { get; set; }
        public string Name { get; set; }
        public string Description
        {
            get => _description;
            // Null stays null through the ?. operator; "  Intro " is stored as "Intro".
            set => _description = value?.Trim();
        }

        public bool IsActive { get; set; }

        public bool ReferenceEnabled { get; set; }
        public bool Routable { get; set; }
        public bool IsRoutable { get; set; }
        public string Token { get; set; }

        public bool HideFormReference { get; set; }

        public bool? AllowDeletion { get; set; }

        public byte[] RwVersion { get; set; }

        /// <summary>
        /// Not stored in the form's table, so it is empty after a load until filled separately.
        /// </summary>
        [Ignore]
        public List<FormCategory> FormCategories { get; set; }

    }
}

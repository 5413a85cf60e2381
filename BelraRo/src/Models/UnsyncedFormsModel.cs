/*
 * Holds one form that is not yet synced: its display text, submission id, reference, and a sync
 * command with its label. IsSyncVisible is derived from that label.
 */
using System;
using System.Windows.Input;
using BelraRo.Resources;

namespace BelraRo.Models
{
    public class UnsyncedFormsModel
    {
        public string Title { get; set; }
        public string LastUpdated { get; set; }
        public string Detail { get; set; }
        public string FormType { get; set; }
        public int FormSubmissionId { get; set; }
        public string SyncText { get; set; }
        public string FormReference { get; set; }
        public bool IsFormReferenceVisible { get; set; }
        public ICommand SyncCommand { get; set; }
        /// <summary>
        /// This is true only when SyncText equals either the Syncing or the Resync resource string.
        /// It throws if SyncText is null.
        /// </summary>
        public bool IsSyncVisible
        {
            get
            {
                return SyncText.Equals(AppResources.Syncing) || SyncText.Equals(AppResources.Resync);
            }
        }
    }
}

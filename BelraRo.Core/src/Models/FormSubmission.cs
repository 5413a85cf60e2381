/*
 * SQLite row for one form submission, with a local auto-increment key kept apart from
 * FormSubmissionId, and its state spread over flags, route fields, dates and the Status name.
 */
using System;
using System.Collections.Generic;
using BelraRo.Core.Interfaces;
using SQLite;

namespace BelraRo.Core.Models
{
    /// <summary>
    /// A filled-in form. EntityType is "UserForm" or "JobForm" and EntityId that entity's server
    /// id; Status holds a FormSubmissionStatus name. FormSubmissionCategories isn't stored.
    /// </summary>
    public class FormSubmission : IPublishable
    {
        /// <summary>
        /// Assigned by SQLite on insert; FormSubmissionId and EntityId are plain columns that the
        /// key does not depend on.
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public int FormSubmissionId { get; set; }
        /// <summary>
        /// Nullable, so a row can be stored with no value in this column.
        /// </summary>
        public int? FormSubmissionPdf_Id { get; set; }
        public string UserId { get; set; }
        public int EntityId { get; set; }
        public string EntityType { get; set; }
        public string Token { get; set; }
        public DateTime DateCreated { get; set; }
        public DateTime LastUpdatedDate { get; set; }
        /// <summary>
        /// Nullable, unlike DateCreated and LastUpdatedDate, so a row can have no submission date.
        /// </summary>
        public DateTime? DateSubmitted { get; set; }
        public bool IsSubmitted { get; set; }
        public bool IsPublished { get; set; }
        public bool IsDeleted { get; set; }
        public bool Routable { get; set; }
        public bool IsRouted { get; set; }
        public string RouteFormToUser { get; set; }
        public string RouteGroupID { get; set; }
        public string UserRouteGroupID { get; set; }
        public string Notes { get; set; }
        public string Status { get; set; }
        public string FormReference { get; set; }

        [Ignore]
        public List<FormSubmissionCategory> FormSubmissionCategories { get; set; }
    }
}

namespace BelraRo.Core.Enum
{
    /// <summary>
    /// Stored in FormSubmission.Status by name (ToString), so names must not change.
    /// </summary>
    public enum FormSubmissionStatus
    {
        Draft,
        Saved,
        SubmissionInProgress,
        Submitted,
        Failed,
        Syncing,
        SyncFailed,
        inprogress,
        completed
    }
}

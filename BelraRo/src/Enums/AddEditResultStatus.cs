/*
 * Saved is zero and Deleted one, while Cancelled is pinned at 99.
 */
namespace BelraRo.Enums
{
	public enum AddEditResultStatus
	{
		Saved,
		Deleted,
		Cancelled = 99
	}
}

/*
 * Two sort choices: by job name (0) or by job id (1).
 */
namespace BelraRo.Core.Enums
{
    public enum SortByOption
    {
        JobName = 0,
        JobId = 1
    }
}

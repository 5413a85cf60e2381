/*
 * Three priority levels, with Normal as zero and the default value.
 */
namespace BelraRo.Enum
{
    public enum Priority
    {
        Normal,
        Critical,
        Urgent
    }
}

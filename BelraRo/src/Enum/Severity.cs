/*
 * Two severity levels; Warning is zero and therefore the default value.
 */
namespace BelraRo.Enum
{
    public enum Severity
    {
        Warning,
        Error
    }
}

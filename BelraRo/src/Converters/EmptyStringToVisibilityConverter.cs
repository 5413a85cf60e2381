namespace BelraRo.Converters
{
    /// <summary>
    /// True when the text is neither null nor empty, as NullToVisibilityConverter decides.
    /// </summary>
    public class EmptyStringToVisibilityConverter : NullToVisibilityConverter
    {
    }
}

/*
 * Holds string constants, each a single character in the Unicode Private Use Area (U+E000 to
 * U+F8FF), to be set as label text. They show as icons only when drawn with a font that has glyphs
 * at those code points. Any other font shows nothing or a placeholder box. Because they are const,
 * their values are copied into calling code at compile time, so changing one means rebuilding
 * every caller.
 */
namespace BelraRo.Helpers
{
    public class FontAwesome
    {
        public const string HomeIcon = "\uF015";
        public const string FormIcon = "\uF15C";
        public const string BriefCase = "\uF0B1";
        public const string Settings = "\uF013";
        public const string filter = "\uF0B0";
        public const string Floppy = "\uF0C7";
        public const string RightMark = "\uF00C";
        public const string Sync = "\uF2F1";
        public const string UnfinishedForm = "\uF1C3";
        public const string Misc = "\uF009";
        public const string PlusCircle = "\uF055";
        public const string ExchangeAlt = "\uF362";
        public const string Book = "\uF02D";
        public const string Card = "\uF09D";
        public const string Money = "\uF0D6";
        public const string Clock = "\uF017";
        public const string Cart = "\uF07A";
        public const string Report = "\uF024";
        public const string Copy = "\uF0C5";
        public const string Route = "\uF56E";
        public const string Cancel = "\uF00D";
        public const string Trash = "\uF2ED";
        public const string Plus = "\uF067";
        public const string CheckCircle = "\uF058";
        public const string Reset = "\uF01E";
        public const string Circle = "\uF111";
        public const string Edit = "\uF044";
        public const string Reject = "\uF410";

        /// <summary>
        /// Every member is const, so callers never need an instance.
        /// </summary>
        public FontAwesome()
        {
        }
    }
}

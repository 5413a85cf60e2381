using System.Text.RegularExpressions;

namespace BelraRo.Core.Extensions
{
    public static class StringExtensions
    {
        /// <summary>
        /// Replaces the keyword in any letter case, e.g. ":jobid:" also matches ":JobId:".
        /// </summary>
        public static string ApplySubstitutionWithKeyword(this string source, string keyword, string value)
        {
            return Regex.Replace(source, Regex.Escape(keyword), _ => value, RegexOptions.IgnoreCase);
        }

        public static string ReplaceKeywordWithoutToLowerOperation(this string source, string keyword, string value)
        {
            return source.Replace(keyword, value);
        }
    }
}

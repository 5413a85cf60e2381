using System;
using System.Text.RegularExpressions;

namespace BelraRo.Core.Helpers
{
    public static class SqliteQueryExtension
    {
        /// <summary>
        /// Moves the first "top n" to a trailing "limit n". "select top 5 a from t" becomes "select
        /// a from t limit 5". In "(select top 3 id from t)" only the text up to the first ")" is
        /// rewritten, giving "(select  id from t limit 3)". An outer "top n" is then moved the same
        /// way.
        /// </summary>
        public static string UpdateQueryWithTopKeywordSupport(this String value)
        {
            string sql = value;
            try
            {
                if (sql.ToLower().Contains("( select top") || sql.ToLower().Contains("(select top"))
                {
                    var top_ = sql.ToLower().IndexOf("select top", Regex.Match(sql, @"\(\s*select top", RegexOptions.IgnoreCase).Index);
                    if (top_ != -1)
                    {
                        var select_ = sql.Substring(top_);
                        var end_ = select_.ToLower().IndexOf(")");
                        var selectTopToTheEnd = sql.Substring(top_, end_);
                        var selectTopToTheEndOld = selectTopToTheEnd;
                        DebugLog.WriteLine(selectTopToTheEnd);

                        var index_ =  sql.ToLower().IndexOf("top", top_, StringComparison.CurrentCulture)+4;
                        var length_ = 0;
                        while (index_ + length_ < sql.Length && char.IsDigit(sql[index_ + length_])) length_++;
                        // When no digits follow "top ", the single character at that spot is used
                        // as the count.
                        var attribute_ = length_ > 0 ? sql.Substring(index_, length_) : sql[index_].ToString();
                        selectTopToTheEnd = Regex.Replace(selectTopToTheEnd, Regex.Escape("top " + attribute_), "", RegexOptions.IgnoreCase);
                        selectTopToTheEnd = selectTopToTheEnd + " limit " + attribute_;
                        DebugLog.WriteLine(selectTopToTheEnd);

                        sql = sql.Replace(selectTopToTheEndOld, selectTopToTheEnd);
                        DebugLog.WriteLine(sql);
                        // An outer top left in the query is moved by the plain rewrite below.
                        if (!Regex.IsMatch(sql, @"\(\s*select top", RegexOptions.IgnoreCase) && Regex.IsMatch(sql, @"\btop\s", RegexOptions.IgnoreCase)) sql = sql.UpdateQueryWithTopKeywordSupport();
                    }
                }
                else
                {
                    var index_ =  sql.ToLower().IndexOf("top", StringComparison.CurrentCulture)+4;
                    var length_ = 0;
                    while (index_ + length_ < sql.Length && char.IsDigit(sql[index_ + length_])) length_++;
                    var attribute_ = length_ > 0 ? sql.Substring(index_, length_) : sql[index_].ToString();
                    sql = sql.Remove(index_ - 4, 4 + attribute_.Length);
                    sql = sql + " limit " + attribute_;
                }
            }
            catch (Exception e)
            {
                // Failures are logged, and sql is returned as far as it was rewritten.
                DebugLog.WriteLine(e.Message);
            }
            return sql;
        }
    }
}

/*
 * Checks that the query extension turns each top keyword into a trailing limit, separately for an
 * outer query and its subquery.
 */
using BelraRo.Core.Helpers;
using Xunit;

namespace BelraRo.Tests
{
    public class SqliteQueryExtensionTests
    {
        [Fact]
        public void UpdateQueryWithTopKeywordSupport_OuterAndSubQueryTopEachBecomeTheirOwnLimit()
        {
            Assert.Equal("select  a from (select  id from t limit 3) x limit 5", "select top 5 a from (select top 3 id from t) x".UpdateQueryWithTopKeywordSupport());
        }
    }
}

/*
 * Checks that AuthHelper.GetAccessCode splits a login field into an access code and
 * "user:password" credentials, and returns null for an empty field.
 */
using BelraRo.Core.Helpers;
using Xunit;

namespace BelraRo.Tests
{
    public class AuthHelperTests
    {
        /// <summary>
        /// A slash, a backslash or an at-sign can separate code and user. With no separator, the
        /// trimmed field is both code and user, so " ACME " gives code ACME and credentials
        /// "ACME:pw".
        /// </summary>
        [Theory]
        [InlineData("ACME/jane", "ACME", "jane:pw")]
        [InlineData("ACME\\jane", "ACME", "jane:pw")]
        [InlineData("jane@ACME", "ACME", "jane:pw")]
        [InlineData(" ACME ", "ACME", "ACME:pw")]
        public void GetAccessCode_SplitsLoginFieldIntoCodeAndCredentials(string login, string code, string authData)
        {
            var auth = AuthHelper.GetAccessCode(login, "pw");

            Assert.Equal(code, auth.AccessCode);
            Assert.Equal(authData, auth.AuthData);
        }

        [Fact]
        public void GetAccessCode_EmptyFieldGivesNothing()
        {
            Assert.Null(AuthHelper.GetAccessCode("", "pw"));
        }
    }
}

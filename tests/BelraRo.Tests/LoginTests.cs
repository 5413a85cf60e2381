/*
 * Covers the login page. A valid login stores the logged-in state and client name and leads to the
 * drawer with its menu. A wrong password, an unknown access code or empty fields each show their
 * alert and keep the login page shown.
 */
using System.Linq;
using System.Threading.Tasks;
using BelraRo.Core.Enums;
using BelraRo.Resources;
using BelraRo.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;

namespace BelraRo.Tests
{
    [Collection("App")]
    public class LoginTests
    {
        readonly AppFixture fixture;

        public LoginTests(AppFixture fixture) => this.fixture = fixture;

        [Fact]
        public async Task Login_WithAccessCodeAndUser_OpensDashboardWithDrawer()
        {
            // Uses the user@code form of the login field.
            await fixture.Login("jane@DEMO", "jane1234");

            Assert.True(Preferences.Get(AppPreferences.IsLoggedIn.ToString(), false));
            Assert.Equal("Demo Company", Preferences.Get(AppPreferences.ClientName.ToString(), ""));
            var drawer = await fixture.OnMain(() =>
            {
                var flyout = (FlyoutPage)fixture.App.MainPage;
                // Opens the drawer, as a user would, before reading its menu.
                flyout.IsPresented = true;
                return (DrawerMenuViewModel)flyout.Flyout.BindingContext;
            });
            // Waits until at least six menu items are loaded.
            await fixture.WaitFor(() => drawer.DrawerMenuList?.Count >= 6);
            var titles = await fixture.OnMain(() => drawer.DrawerMenuList.Select(m => m.Title).ToList());
            // Titles are matched by containment against the upper-cased resource text.
            Assert.Contains(titles, t => t.Contains(AppResources.Home.ToUpper()));
            Assert.Contains(titles, t => t.Contains(AppResources.Settings.ToUpper()));
        }

        [Theory]
        [InlineData("DEMO/jane", "wrong", nameof(AppResources.InvalidCredentials))]
        [InlineData("NOPE/jane", "jane1234", nameof(AppResources.InvalidOrInactiveAccessCode))]
        [InlineData("", "", nameof(AppResources.EnterCredential))]
        public async Task Login_Refused_StaysOnLoginPageWithAlert(string login, string password, string message)
        {
            var viewModel = await fixture.ToLoginPage();
            // Cleared so only alerts from this login attempt count.
            fixture.Dialogs.Clear();

            await fixture.OnMain(() =>
            {
                viewModel.UserName = login;
                viewModel.Password = password;
                viewModel.LoginCommand.Execute(null);
                return true;
            });

            var text = AppResources.ResourceManager.GetString(message);
            await fixture.WaitFor(() => fixture.Dialogs.Any(d => d.Contains(text)));
            // A refused login must leave the login page's view model shown.
            Assert.IsType<LoginViewModel>(fixture.Shown.BindingContext);
        }
    }
}

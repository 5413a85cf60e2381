/*
 * Returns to the login page, then puts a LoadingPage in place and raises the app's start event on
 * the main thread. This checks that start-up for a logged-out user shows a LoginPage bound to a
 * LoginViewModel with a login command.
 */
using System.Threading.Tasks;
using BelraRo.Pages;
using BelraRo.ViewModels;
using Xunit;

namespace BelraRo.Tests
{
    [Collection("App")]
    public class StartTests
    {
        readonly AppFixture fixture;

        public StartTests(AppFixture fixture) => this.fixture = fixture;

        [Fact]
        public async Task Start_NotLoggedIn_ShowsLoginPageWithItsViewModel()
        {
            await fixture.ToLoginPage();
            await fixture.OnMain(() =>
            {
                fixture.App.MainPage = new LoadingPage();
                fixture.App.SendStart();
                return true;
            });

            var viewModel = await fixture.WaitForViewModel<LoginViewModel>();

            Assert.IsType<LoginPage>(fixture.Shown);
            Assert.NotNull(viewModel.LoginCommand);
        }
    }
}

/*
 * Drives the sign-in page end to end through TestApp: each test builds a fresh TestApp, registers
 * a user in its FakeApi, and renders Root without opening the main screen. It then types into the
 * rendered markup and polls with TestApp.Until until the page, the navigation or the recorded host
 * calls reach the expected state. Host behaviour that TestApp's defaults do not cover, such as a
 * forced new password or a reset code, is scripted with Host.On before rendering. Persisted state
 * is carried between two TestApp instances by copying Host.Storage.
 */
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Bunit;
using Newtonsoft.Json.Linq;
using QUALARA.Core.Interfaces;
using QUALARA.Core.Models.DTO;
using QUALARA.Core.ViewModels;
using QUALARA.Desktop.Pages;
using static QUALARA.Tests.Given;

namespace QUALARA.Tests
{
    public class SignInTests
    {
        /// <summary>
        /// Passes main: false so the test starts on the sign-in page; RenderRoot still waits for
        /// the relay socket attempt to be logged before it returns.
        /// </summary>
        private static Task<IRenderedComponent<Root>> Start(TestApp app) => app.RenderRoot(main: false);

        /// <summary>
        /// Walks the two-step form: the email is entered and the first button clicked, and the
        /// password is typed only once the password field has appeared. Enter on that field
        /// submits, so the remember box must be ticked before it. The method returns once
        /// submission is triggered, not once signed in, so callers poll for the outcome.
        /// </summary>
        private static async Task SignIn(IRenderedComponent<Root> root, string email, string password, bool remember = false)
        {
            root.Find(".login input[type=text]").Input(email);
            root.Find("button").Click();
            await TestApp.Until(() => root.FindAll("input[type=password]").Any());
            root.Find("input[type=password]").Input(password);
            if (remember) root.Find(".rememberUser input").Change(true);
            root.Find("input[type=password]").KeyUp("Enter");
        }

        [Fact]
        public async Task TwoStepPasswordSignIn()
        {
            using var app = new TestApp();
            // The password given here is what TestApp's default login answer checks, through
            // FakeApi.Passwords.
            app.Api.SignUp(Ann, "Secret1!", Type(1, "Lockdown"));
            var root = await Start(app);

            // A wrong password makes the default login answer return its ERROR-prefixed message,
            // and the red paragraph must show the text that follows the prefix.
            await SignIn(root, Ann.Email, "wrong");
            await TestApp.Until(() => root.FindAll("p[style='color: red;']").Any());
            Assert.Equal("Incorrect username or password.", root.Find("p[style='color: red;']").TextContent);

            // The password field stays on screen after the failure, so the retry reuses it without
            // going back to the email step.
            root.Find("input[type=password]").Input("Secret1!");
            root.Find("input[type=password]").KeyUp("Enter");
            // The footer note registered by SignUp is "Stay safe", so looking for "STAY SAFE"
            // checks that the footer shows it upper-cased.
            await TestApp.Until(() => root.FindAll(".footer").Any() && root.Find(".footer").TextContent.Contains("STAY SAFE"));
            Assert.Contains("NORTH HIGH", root.Find(".header").TextContent);
        }

        [Fact]
        public async Task RememberedUserSignsInAgainLowerCased()
        {
            using var first = new TestApp();
            first.Api.SignUp(Ann, "Secret1!");
            // The email is typed in mixed case; FakeApi.Passwords ignores case, so the login
            // succeeds and the test can check what casing gets stored.
            await SignIn(await Start(first), "Ann@School.example", "Secret1!", remember: true);
            await TestApp.Until(() => first.Get<INavigationService>().Current == "/Main");

            // A second TestApp acts as a restart: only the host's localStorage is copied over, so
            // any automatic sign-in has to come from what the first run stored.
            using var reloaded = new TestApp();
            reloaded.Api.SignUp(Ann, "Secret1!");
            foreach (var item in first.Host.Storage) reloaded.Host.Storage[item.Key] = item.Value;
            await Start(reloaded);

            await TestApp.Until(() => reloaded.Get<INavigationService>().Current == "/Main");
            Assert.Equal("ann@school.example", reloaded.Host.Storage["RememberedUser"]);
        }

        [Fact]
        public async Task NewPasswordRequiredUpdatesTheUserStatus()
        {
            using var app = new TestApp();
            app.Api.SignUp(Ann, "Temp1!");
            // Overrides the default login answer: instead of a token, the service behind the
            // reference in the third argument is told that a new password is required.
            app.Host.On("login", args => TestApp.Auth(args[2]).SetLoginResult("NEW_PASSWORD_REQUIRED"));
            // In this call the new password comes first and the reference second, which is how the
            // final assertion reads it; the answer is a valid token for Ann.
            app.Host.On("loginWithNewPassword", args => TestApp.Auth(args[1]).SetLoginResult(TestApp.Jwt(Ann.Id)));
            string sent = null;
            // Captures the JSON body of the user update, so the test can check the status field
            // the app sends after the password change.
            app.Api.Routes["PUT user/4/"] = r => { sent = r.Content.ReadAsStringAsync().Result; return Ann; };
            var root = await Start(app);

            await SignIn(root, Ann.Email, "Temp1!");
            await TestApp.Until(() => root.Markup.Contains("Update password"));
            root.Find("input[type=password]").Change("Strong2026!");
            root.FindAll("button").Single(b => b.TextContent == "Update password").Click();

            await TestApp.Until(() => app.Get<INavigationService>().Current == "/Main");
            Assert.Equal(4, JObject.Parse(sent).Value<int>("status"));
            Assert.Equal("Strong2026!", app.Host.CallsTo("loginWithNewPassword").Single()[0]);
        }

        [Fact]
        public async Task ForgottenPasswordIsResetWithTheCode()
        {
            using var app = new TestApp();
            app.Api.SignUp(Ann, "Secret1!");
            // Reset requests always succeed, but the reset answer accepts only 123456 and
            // otherwise returns an ERROR-prefixed message, so the test sees a failure before the
            // success.
            app.Host.On("requestPasswordReset", args => TestApp.Auth(args[1]).SetPasswordResetResult("OK"));
            app.Host.On("resetPassword", args => TestApp.Auth(args[2])
                .SetPasswordResetResult((string)args[1] == "123456" ? "OK" : "ERRORInvalid verification code provided, please try again."));
            var root = await Start(app);
            // Only the email step is completed, because the Forgot password button appears on the
            // password step.
            root.Find(".login input[type=text]").Input(Ann.Email);
            root.Find("button").Click();
            await TestApp.Until(() => root.Markup.Contains("Forgot password?"));

            root.FindAll("button").Single(b => b.TextContent == "Forgot password?").Click();
            await TestApp.Until(() => root.Markup.Contains("Reset code"));
            // The reset code field is the spaceBelow input that has no type attribute, which tells
            // it apart from the password input.
            root.Find("input.spaceBelow:not([type])").Change("000000");
            root.Find("input[type=password]").Change("Strong2026!");
            root.FindAll("button").Single(b => b.TextContent == "Reset password").Click();
            await TestApp.Until(() => root.Markup.Contains("Invalid verification code"));
            root.Find("input.spaceBelow:not([type])").Change("123456");
            root.FindAll("button").Single(b => b.TextContent == "Reset password").Click();

            // A successful reset returns to the login heading rather than signing in.
            await TestApp.Until(() => root.Markup.Contains("<h2>Login</h2>"));
            Assert.Equal(Ann.Email, app.Host.CallsTo("requestPasswordReset").Single()[0]);
        }

        [Fact]
        public void SsoWindowOpensTheProvidersSignInPage()
        {
            using var app = new TestApp();
            // Only builds the URL. The provider name and the percent-encoded redirect URI must
            // appear in the query, and StartsWith leaves everything after response_type=code
            // unchecked.
            var url = app.Get<IAuthenticationService>().GetSsoProviderRedirectUrl("DistrictIdP");

            Assert.StartsWith("https://auth.example/oauth2/authorize?identity_provider=DistrictIdP&redirect_uri=jalrenix%3A%2F%2F&response_type=code", url);
        }

        [Fact]
        public async Task StoredSsoSessionResumesUnlessRefusedAndEndsOffline()
        {
            using var app = new TestApp();
            app.Api.SignUp(Ann, "Secret1!");
            // Putting a valid token and a refresh token in storage before rendering makes the app
            // resume the session without the form.
            app.Host.Storage["SavedToken"] = TestApp.Jwt(Ann.Id);
            app.Host.Storage["SavedRefreshToken"] = "refresh";
            await Start(app);
            await TestApp.Until(() => app.Get<INavigationService>().Current == "/Main");

            // The sign-in service cannot be reached, so the token is not revoked; the session ends all the same.
            await app.Get<IAuthenticationService>().LogoutAsync();
            Assert.Equal("/", app.Get<INavigationService>().Current);
            Assert.Null(app.Get<IAuthenticationService>().CurrentUser);
            Assert.False(app.Host.Storage.ContainsKey("SavedToken"));

            // This app registers no user, so GET user/4/ falls through to FakeApi's 404, and the
            // stored token alone must not keep the session.
            using var refused = new TestApp();
            refused.Host.Storage["SavedToken"] = TestApp.Jwt(Ann.Id);
            await Start(refused);
            // Waits until the user request has been made and the login view model is no longer
            // busy, so the assertion sees the settled navigation.
            await TestApp.Until(() => refused.Api.Requests.Any(r => r.RequestUri.AbsolutePath.EndsWith("/user/4/")) && !refused.Get<LoginViewModel>().IsBusy);
            Assert.Equal("/", refused.Get<INavigationService>().Current);
        }

        [Fact]
        public async Task ExpiredTokenSignsInAgainWithTheKeptPassword()
        {
            // Replacing the signed-in client's token with one that expired ten seconds ago makes
            // the next API call sign in again.
            using var app = await SignedIn();
            var api = app.Get<IApiClient>();
            api.SetToken(TestApp.Jwt(Ann.Id, -10));

            var company = await api.GetCompany(1);

            Assert.False(company.Error);
            // One login beyond the initial sign-in: the client used the password it kept, and the
            // token it got back must now check as valid.
            Assert.Equal(2, app.Host.CallsTo("login").Count());
            Assert.True(api.CheckTokenValidity(app.Get<IAuthenticationService>().Token));
        }

        [Fact]
        public async Task LogoutClearsTheSessionEverywhere()
        {
            using var app = new TestApp();
            app.Api.SignUp(Ann, "Secret1!", Type(1, "Lockdown"));
            var root = await Start(app);
            await SignIn(root, Ann.Email, "Secret1!");
            // The header links appear only once the user is signed in, so waiting for them makes
            // sure Logout can be clicked.
            await TestApp.Until(() => root.FindAll(".header a").Any());

            root.FindAll(".header a").Single(a => a.TextContent == "Logout").Click();

            await TestApp.Until(() => root.FindAll(".login").Any());
            Assert.Null(app.Get<IAuthenticationService>().CurrentUser);
            // Logout must also empty the alert service and make exactly one logout host call.
            Assert.Empty(app.Get<IAlertService>().Alerts);
            Assert.Single(app.Host.CallsTo("logout"));
            Assert.Null(app.Host.CallsTo("updateTrayMenu").Last()[2]);
        }

        [Fact]
        public async Task LogoutDuringSynchronizeStaysSignedOut()
        {
            using var app = await SignedIn();
            var auth = app.Get<IAuthenticationService>();
            // asked signals that the GET user/4/ handler has started, and answer keeps that
            // handler blocked, so logout runs while Synchronize is still waiting for the server.
            var asked = new TaskCompletionSource();
            var answer = new SemaphoreSlim(0);
            app.Api.Routes["GET user/4/"] = _ => { asked.TrySetResult(); answer.Wait(); return Ann; };

            // Task.Run keeps the blocking handler off the test's own flow, so the logout can go
            // ahead.
            var synchronize = Task.Run(auth.Synchronize);
            await asked.Task;
            await auth.LogoutAsync();
            answer.Release();
            await synchronize;

            // The late user response must not sign the user back in once logout has run.
            Assert.Null(auth.CurrentUser);
        }

        [Fact]
        public async Task LegalLinksAndProfileOpenInTheBrowser()
        {
            using var app = new TestApp();
            app.Api.SignUp(Ann, "Secret1!");
            var root = await Start(app);
            // Clicks every link on the sign-in page before signing in; together with the profile
            // click these make the four launchBrowser calls whose order the assertion fixes.
            foreach (var link in root.FindAll(".login a").ToList()) link.Click();
            await SignIn(root, Ann.Email, "Secret1!");
            await TestApp.Until(() => root.FindAll(".userProfile").Any());
            root.Find(".userProfile").Click();

            await TestApp.Until(() => app.Host.CallsTo("launchBrowser").Count() == 4);
            Assert.Equal(new[] { "https://vendor.example/privacy-policy/", "https://vendor.example/terms-of-use/", "https://vendor.example/eula/", "https://manage.example/users/edit?id=4" },
                app.Host.CallsTo("launchBrowser").Select(x => (string)x[0]));
        }
    }
}

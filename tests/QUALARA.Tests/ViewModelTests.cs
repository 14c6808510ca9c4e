/*
 * Tests view models directly, without rendering pages. One test checks the login command's email
 * checks. The other checks how the alert list orders main alerts, filters the rest by query, picks
 * silent types and reorders after the user's settings are synchronized.
 */
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using QUALARA.Core.Interfaces;
using QUALARA.Core.Models.DTO;
using QUALARA.Core.ViewModels;
using static QUALARA.Tests.Given;

namespace QUALARA.Tests
{
    public class ViewModelTests
    {
        [Theory]
        [InlineData("", "Email cannot be empty.")]
        [InlineData("not-an-email", "Email must be valid.")]
        public async Task LoginChecksTheEmail(string email, string message)
        {
            using var app = new TestApp();
            var login = app.Get<LoginViewModel>();
            login.Username = email;

            // With an empty or malformed email, the command must stop at validation and set Error
            // together with the message.
            await login.Login.ExecuteCommand();

            Assert.True(login.Error);
            Assert.Equal(message, login.ErrorMessage);
        }

        [Fact]
        public async Task AlertListOrdersMainAlertsAndFiltersTheOthers()
        {
            var glass = Type(8, "Broken glass");
            glass.ButtonSettings = null;
            using var app = await SignedIn(Type(1, "Lockdown"), Type(2, "Panic"), Type(5, "Water leak"), Type(6, "Power outage", timeout: 5), Type(7, "Gas leak", e911: true), glass);
            var list = app.Get<AlertListViewModel>();
            await TestApp.Until(() => list.AlertsCount == 6);

            Assert.Equal(new[] { "Panic", "Lockdown" }, list.MainAlerts.Select(x => x.Title));
            Assert.Equal(2, list.DefaultAlertType.Id);
            // The query matches titles without regard to case and keeps the types in their
            // registered order.
            list.Query = "LEAK";
            Assert.Equal(new[] { "Water leak", "Gas leak" }, list.OtherAlerts.Select(x => x.Title));

            // Types 6 and 7, built with a timeout and with e911, are expected to be left out of
            // the silent list.
            await list.TryLoadSilentAlertTypes();
            Assert.Equal(new[] { 1, 2, 5, 8 }, list.SilentAlertTypes.Select(x => x.Id));

            // The user's main-alert settings now leave Lockdown out, before the alert list is rebuilt.
            var ann = JsonConvert.DeserializeObject<User>(JsonConvert.SerializeObject(Ann));
            // Only type 2 is now a main-alert setting, and after Synchronize the main alerts must
            // come back as Lockdown then Panic.
            ann.UserMainAlertSettings = new[] { new UserMainAlertSettings { AlertTypeId = 2, Position = 1 } };
            // Replaces the GET user/4/ route, so Synchronize fetches the changed user.
            app.Api.Get("user/4/", ann);
            await app.Get<IAuthenticationService>().Synchronize();
            Assert.Equal(new[] { "Lockdown", "Panic" }, list.MainAlerts.Select(x => x.Title));
        }
    }
}

/*
 * Covers the settings page and the desktop host bridge. Each test signs in or builds a bare
 * TestApp, often renders the root or one component with bUnit, and drives it through clicks, relay
 * messages or host callbacks invoked on the root. It then checks the fake host's recorded calls
 * and storage, the fake API's requests or the markup. The fake host records calls by name with
 * their arguments, so assertions index into those argument arrays.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Bunit;
using QUALARA.Core.Interfaces;
using QUALARA.Core.Models;
using QUALARA.Core.Models.DTO;
using QUALARA.Core.Models.Messages;
using QUALARA.Core.ViewModels;
using QUALARA.Desktop.Services;
using QUALARA.Desktop.Shared;
using static QUALARA.Tests.Given;

namespace QUALARA.Tests
{
    public class SettingsAndHostTests
    {
        [Fact]
        public async Task SoundSettingIsSavedAndHonoured()
        {
            var lockdown = Type(1, "Lockdown");
            using var app = await SignedIn(lockdown);
            var root = await app.RenderRoot(main: false);
            await app.Get<INavigationService>().NavigateTo<SettingsViewModel>();
            root.Render();
            var sounds = 0;
            app.Get<IMessageRelay>().Subscribe<PlayAlertSoundMessage>(_ => sounds++);

            // Unchecking the first settings checkbox turns sound off, so the alert 90 raised by
            // user 9 that follows must play no sound.
            root.Find(".settingsContainer input[type=checkbox]").Change(false);
            app.Api.Get("chat/90", Raised(90, lockdown, 9));
            app.Get<IMessageRelay>().Publish(new AlertRaisedMessage { Payload = new AlertRaisedMessagePayload { AlertId = 90, Displayed = true } });

            await TestApp.Until(() => app.Get<IAlertService>().ActiveAlerts.Any());
            Assert.Equal(0, sounds);
            // Settings are stored per user, under a key ending in the user id.
            Assert.Contains("\"AlertSoundEnabled\":false", app.Host.Storage["UserSettings_" + Ann.Id]);

            // Signed out, the settings are gone: a toggle is not saved and does not throw.
            await app.Get<IAuthenticationService>().LogoutAsync();
            Assert.Null(Record.Exception(() => app.Get<SettingsViewModel>().AlertSoundEnabled = true));
        }

        [Fact]
        public async Task CheckForUpdatesFollowsTheCompanyFlag()
        {
            using var app = new TestApp();
            var updates = app.Get<QUALARA.Desktop.ViewModels.UpdateStatusViewModel>();
            var relay = app.Get<IMessageRelay>();

            // Publishing the flag off and then on must forward updatesTurnOff and then
            // updatesTurnOn to the host. Checking for updates can only execute while the flag is
            // on.
            relay.Publish(new UpdateStatusMessage { IsUpdateOn = false });
            Assert.False(updates.CheckForUpdates.CanExecute(null));
            relay.Publish(new UpdateStatusMessage { IsUpdateOn = true });
            await updates.CheckForUpdates.ExecuteCommand();

            Assert.Equal(new[] { "updatesTurnOff", "updatesTurnOn", "checkForUpdates" }, app.Host.Calls.Select(c => c.Name).Where(n => n.StartsWith("updates") || n == "checkForUpdates"));
        }

        [Fact]
        public async Task ChosenLocationFiltersAlertsAndUpdatesTheTray()
        {
            var gym = Type(5, "Gym injury");
            // The gym type is limited to location 2, while the only tag belongs to location 1, so
            // choosing tag 7 leaves one alert counted.
            gym.LocationsIds = new[] { 2 };
            using var app = new TestApp();
            app.Api.SignUp(Ann, "Secret1!", Type(1, "Lockdown"), gym);
            app.Api.Get("user/locations", new LocationTags { Results = new[] { new QUALARA.Core.Models.DTO.LocationTag { Id = 7, Tag = "Main office", Location = new LocationId { Id = 1, Name = "Main Building" } } } });
            var root = await app.RenderRoot(main: false);
            await LogIn(app, Ann);
            await app.Get<INavigationService>().NavigateTo<SettingsViewModel>();
            root.Render();

            root.FindComponent<LocationTagsView>().Find("select").Change("7");

            await TestApp.Until(() => app.Get<AlertListViewModel>().AlertsCount == 1);
            Assert.Equal(1, app.Get<ISettingsService>().Settings.SelectedLocation);
            // The fourth argument of the last tray update is the tag list, and it starts with a
            // Default entry.
            Assert.Equal(new[] { "Default", "Main office" }, ((IEnumerable<QUALARA.Core.Models.LocationTag>)app.Host.CallsTo("updateTrayMenu").Last()[3]).Select(t => t.Tag));
            await app.Get<INavigationService>().GoBack();
            root.Render();
            Assert.Contains("Main office", root.Find(".locationTag").TextContent);

            // The chosen tag is removed on the server: the choice falls back to Default.
            app.Api.Get("user/locations", new LocationTags { Results = new QUALARA.Core.Models.DTO.LocationTag[0] });
            // A SynchronizeMessage refetches the tags. With tag 7 gone, both the tag id and the
            // selected location fall back to 0.
            app.Get<IMessageRelay>().Publish(new SynchronizeMessage());
            await TestApp.Until(() => app.Get<ISettingsService>().Settings.LocationTagId == 0);
            Assert.Equal(0, app.Get<ISettingsService>().Settings.SelectedLocation);
        }

        [Fact]
        public async Task BluetoothDeviceIsConnectedAndSettingsReachTheHost()
        {
            // No alert types are needed, since only the Bluetooth view and the host take part.
            using var app = await SignedIn();
            var connected = false;
            // Connecting flips the flag that the isDeviceConnected answer reads, so the device
            // reports as connected only after the button is clicked.
            app.Host.On("connectAinaButton", _ => connected = true);
            app.Host.Answers["isDeviceConnected"] = _ => connected;
            app.Host.Answers["getAinaBatteryLevel"] = _ => 87;
            app.Host.Answers["getPlatform"] = _ => "win32";
            // Initialize runs after the host answers are set, so it can query them.
            await ((DesktopConfiguration)app.Get<QUALARA.Core.Services.Configuration>()).Initialize();
            var view = app.Render<BluetoothView>();

            view.Find("select").Change(PressTypeSetting.Triple.ToString());
            view.Find("input[type=checkbox]").Change(true);
            view.FindAll("button").Single(b => b.TextContent == "Connect device").Click();
            await TestApp.Until(() => view.Markup.Contains("Battery level: 87%"));
            // A later battery update must replace the level shown, here going from 87 to 42.
            await view.InvokeAsync(() => view.Instance.VM.UpdateBatteryLevel(42));

            Assert.Contains("Battery level: 42%", view.Markup);
            Assert.Equal("Triple", app.Host.CallsTo("setPressType").Single()[0]);
            // The checkbox set the disconnect-on-lock option, and the Triple press type reached
            // both the host and the saved settings.
            Assert.True(view.Instance.VM.GetDisconnectBluetoothWhenScreenLocked());
            Assert.Equal(PressTypeSetting.Triple, app.Get<ISettingsService>().Settings.PressType);
        }

        [Fact]
        public async Task LogIsShownAndExported()
        {
            using var app = await SignedIn();
            var root = await app.RenderRoot(main: false);
            await app.Get<INavigationService>().NavigateTo<SettingsViewModel>();
            root.Render();

            // The last checkbox on the settings page shows the log panel, and a host log call must
            // then appear in it and be exported.
            root.FindAll(".settingsContainer input[type=checkbox]").Last().Change(true);
            await root.InvokeAsync(() => root.Instance.Log("hello from the host"));
            await TestApp.Until(() => root.Find(".logContent").TextContent.Contains("hello from the host"));
            root.FindAll("button").Single(b => b.TextContent == "Export log").Click();

            var export = app.Host.CallsTo("downloadJson").Single();
            // The export file name carries today's date as day-month-year.
            Assert.Equal($"log-{DateTime.Today:dd-MM-yyyy}.json", export[0]);
            Assert.Contains(((IEnumerable<LogMessage>)export[1]), m => m.Message == "hello from the host");
        }

        [Fact]
        public async Task FooterShowsTheNoteAndAnApiErrorBadge()
        {
            using var app = new TestApp();
            app.Api.SignUp(Ann, "Secret1!");
            // A blank footer note gives the default text. Asking for company 2, which has no
            // route, fails, and the footer markup gains that colour value and later drops it.
            app.Api.Get("company/1", new Company { Id = 1, FooterNote = " " });
            var root = await app.RenderRoot(main: false);
            await LogIn(app, Ann);
            root.Render();

            Assert.Equal("WE CARE ABOUT YOU", root.Find(".footer .message").TextContent);
            await app.Get<IApiClient>().GetCompany(2);
            await TestApp.Until(() => root.Find(".footer").InnerHtml.Contains("#f5222d"));
            await TestApp.Until(() => !root.Find(".footer").InnerHtml.Contains("#f5222d"), 5);
        }

        [Fact]
        public async Task TrayGetsTheMenuAndRaisesAndLocates()
        {
            var water = Type(6, "Water leak");
            // Of the four types signed in, the tray menu is expected to list only Lockdown and
            // Water leak.
            using var app = await SignedIn(Type(2, "Panic", timeout: 10), Type(1, "Lockdown"), water, Type(3, "Medical", e911: true));
            var root = await app.RenderRoot(main: true);
            app.Api.Routes["POST chat/"] = _ => Raised(91, water, Ann.Id);

            // AlertsChangedMessage leads to a tray menu update. The tray raise then posts type 6,
            // and SetLocation(0) resets the chosen tag.
            app.Get<IMessageRelay>().Publish(new AlertsChangedMessage());
            await root.InvokeAsync(() => root.Instance.RaiseAlertFromTray(6));
            await TestApp.Until(() => app.Api.Requests.Any(r => r.Method == HttpMethod.Post));
            await root.InvokeAsync(() => root.Instance.SetLocation(0));

            Assert.Equal(new[] { "Lockdown", "Water leak" }, ((IEnumerable<AlertType>)app.Host.CallsTo("updateTrayMenu").Last()[1]).Select(t => t.Name));
            Assert.Contains("\"alert_type_id\":6", app.Api.Bodies.Last(b => b != null && b.Contains("alert_type_id")));
            Assert.Equal(0, app.Get<ISettingsService>().Settings.LocationTagId);
        }

        [Fact]
        public async Task HardwareButtonsRaiseAskOrLog()
        {
            var lockdown = Type(1, "Lockdown");
            var medical = Type(3, "Medical", e911: true);
            // With AskWithTimeout, pressing button 2 for Medical shows the E911 notice, and the
            // single-POST check below shows nothing was posted for it.
            medical.E911AlertBehavior = E911AlertBehavior.AskWithTimeout;
            // A JSON round trip copies the shared user, so its hardware settings stay local to
            // this test.
            var ann = Newtonsoft.Json.JsonConvert.DeserializeObject<User>(Newtonsoft.Json.JsonConvert.SerializeObject(Ann));
            ann.UserHardwareSettings = new[] { new UserHardwareButtonSettings { ButtonNo = 1, AlertTypeId = 1 }, new UserHardwareButtonSettings { ButtonNo = 2, AlertTypeId = 3 } };
            // Button 1's message is expected to be sent as a chat message on alert 92 after the
            // raise.
            ann.HardwareButton1Message = "Lockdown from my desk button";
            using var app = await SignedInAs(ann, lockdown, medical);
            var root = await app.RenderRoot(main: true);
            app.Api.Routes["POST chat/"] = _ => Raised(92, lockdown, Ann.Id);
            app.Api.Routes["POST chat/92/send_message/"] = _ => new HttpResponseMessage(HttpStatusCode.Created);

            await root.InvokeAsync(() => root.Instance.RaiseAlertFromButton(1));
            await TestApp.Until(() => app.Api.Bodies.Contains("{\"text\":\"Lockdown from my desk button\"}"));
            await root.InvokeAsync(() => root.Instance.RaiseAlertFromButton(2));
            await TestApp.Until(() => root.FindAll(".help").Any());
            Assert.Equal("E911 Notice", root.Find(".help h2").TextContent);

            // With no button mappings, button 2 only logs a failure, so the one POST to chat/ is
            // still button 1's.
            app.Get<IAuthenticationService>().CurrentUser.UserHardwareSettings = new UserHardwareButtonSettings[0];
            await root.InvokeAsync(() => root.Instance.RaiseAlertFromButton(2));
            await TestApp.Until(() => app.Get<DesktopLogger>().Log.Any(m => m.Message == "Alert raising failed"));
            Assert.Single(app.Api.Requests, r => r.Method == HttpMethod.Post && r.RequestUri.AbsolutePath.EndsWith("/chat/"));

            // The alert types cannot be fetched: the failure is logged, not thrown.
            app.Api.Routes["GET user/4/alerts/"] = _ => new HttpResponseMessage(HttpStatusCode.InternalServerError);
            Assert.False(await app.Get<IAlertService>().Button1Pressed());
        }

        [Fact]
        public async Task HostEventsReachTheApp()
        {
            using var app = await SignedIn();
            var root = await app.RenderRoot(main: true);
            bool? network = null;
            app.Get<IMessageRelay>().Subscribe<NetworkChangedMessage>(m => network = m.NetworkAvailable);
            // Unlocked leads to a network check, and the HEAD route lets it report the network as
            // available.
            app.Api.Routes["HEAD "] = _ => new HttpResponseMessage(HttpStatusCode.OK);

            await root.InvokeAsync(() => root.Instance.Unlocked());
            await root.InvokeAsync(() => root.Instance.Log("resumed from sleep"));

            await TestApp.Until(() => network == true);
            Assert.Contains(app.Get<DesktopLogger>().Log, m => m.Message == "resumed from sleep");
            await app.Get<IMapLauncher>().LaunchMap(39.78, -89.65);
            // LaunchMap goes through the host's generic invoke call, with launchMap as its first
            // argument.
            Assert.Equal("launchMap", app.Host.CallsTo("invokeElectronApiMethod").Last()[0]);
        }
    }
}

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
using QUALARA.Desktop.Pages;
using QUALARA.Desktop.Services;
using QUALARA.Desktop.Shared;
using static QUALARA.Tests.Given;

namespace QUALARA.Tests
{
    public class AlertJobsTests
    {
        [Fact]
        public async Task AlertListTabsAndHelpPopups()
        {
            using var app = await SignedIn(Type(1, "Lockdown"), Type(5, "Water leak"));
            var root = await app.RenderRoot(main: true);

            Assert.DoesNotContain("disabled", root.Find(".alertListTabs").ClassName);
            root.FindAll(".alertListTabs div")[1].Click();
            Assert.Contains("WATER LEAK", root.Find(".otherAlertsContainer").TextContent);
            foreach (var (icon, title) in new[] { (0, "Available alerts"), (1, "Outgoing alerts"), (2, "Incoming alerts") })
            {
                root.FindAll(".helpIcon")[icon].Click();
                Assert.Equal(title, root.Find(".help h2").TextContent);
                root.FindAll(".help button").Single(b => b.TextContent == "Close").Click();
            }
        }

        [Fact]
        public async Task UserWithoutAlertsIsToldSo()
        {
            using var app = await SignedIn();
            var root = await app.RenderRoot(main: true);

            Assert.Equal("No alerts available", root.Find(".noAlertsMessage").TextContent);
        }

        [Fact]
        public async Task CountdownThatRunsOutRaisesTheAlert()
        {
            var panic = Type(2, "Panic", timeout: 1);
            using var app = await SignedIn(panic);
            var delay = app.Get<AlertDelayViewModel>();
            app.Api.Routes["POST chat/"] = _ => Raised(60, panic, Ann.Id);

            Assert.True(await app.Get<IAlertService>().RaiseAlert(2));

            Assert.Equal("Panic", delay.Alert.Name);
            await TestApp.Until(() => delay.CanLeave);
            Assert.Single(app.Api.Requests, r => r.Method == HttpMethod.Post);
        }

        [Fact]
        public async Task E911AlertIsRaisedFromTheConfirmation()
        {
            var medical = Type(3, "Medical emergency", e911: true);
            medical.E911AlertBehavior = E911AlertBehavior.AskWithTimeout;
            using var app = await SignedIn(medical);
            app.Api.Routes["POST chat/"] = _ => Raised(61, medical, Ann.Id);
            var root = await app.RenderRoot(main: true);

            root.FindAll(".alertListTabs div")[1].Click();
            root.Find(".alertView").Click();
            Assert.Contains("Alert will be raised automatically in", root.Find(".e911notice").TextContent);
            Assert.DoesNotContain(app.Api.Requests, r => r.Method == HttpMethod.Post);
            root.FindAll(".help button").Single(b => b.TextContent == "Yes, raise alert").Click();

            await TestApp.Until(() => app.Api.Requests.Any(r => r.Method == HttpMethod.Post));
            Assert.Empty(root.FindAll(".help"));
        }

        [Fact]
        public async Task RefusedRaiseShowsTheServersReason()
        {
            using var app = await SignedIn(Type(5, "Gym injury"));
            var delay = app.Get<AlertDelayViewModel>();
            app.Api.Routes["POST chat/"] = _ => new HttpResponseMessage(HttpStatusCode.BadRequest) { Content = new StringContent("{\"detail\":[\"Gym injury can only be raised at: Gym.\"]}") };

            Assert.False(await app.Get<IAlertService>().RaiseAlert(5));

            await TestApp.Until(() => delay.Error);
            Assert.Equal("Gym injury can only be raised at: Gym.", delay.ErrorMessage);
        }

        [Fact]
        public async Task CancellableAlertIsRefusedWhileOffline()
        {
            using var app = await SignedIn(Type(2, "Panic", timeout: 10));
            var root = await app.RenderRoot(main: true);
            app.Api.Offline = r => r.RequestUri.Host == "google.com";

            await app.Get<IRetryQueue>().CheckNetworkState(0, 0);
            root.Render();
            Assert.False(await app.Get<IAlertService>().RaiseAlert(2));

            Assert.Equal("Network unavailable", root.Find(".networkUnavailableMessage").TextContent);
            Assert.Equal(new object[] { "Network unavailable", "Your device is offline. Please check your network connection and try again." }, app.Host.CallsTo("showMessage").Single());
        }

        [Theory]
        [InlineData(true, true, 1, true)]
        [InlineData(true, false, 1, false)]
        [InlineData(false, true, 2, false)]
        [InlineData(false, false, 3, true)]
        [InlineData(false, false, 4, true)]
        public void EndAlertIsOfferedToTheRaiserOrAnAdmin(bool raisedByUser, bool raiserMayEnd, int permissionLevel, bool offered)
        {
            using var app = new TestApp();
            var type = Type(1, "Lockdown");
            type.CanBeLoweredByRaisingUser = raiserMayEnd;
            var item = app.Render<ActiveAlertItem>(p => p
                .Add(x => x.ActiveAlert, new ActiveAlert { Alert = type, RaisedByUser = raisedByUser, RaisingUser = "Bob Stone" })
                .Add(x => x.PermissionLevel, permissionLevel)
                .Add(x => x.OpenChatCommand, app.Get<ActiveAlertsViewModel>().ShowChat)
                .Add(x => x.LowerAlertCommand, app.Get<ActiveAlertsViewModel>().LowerAlert));

            Assert.Equal(offered, item.FindAll("button").Any(b => b.TextContent == "End alert"));
        }

        [Fact]
        public async Task IncomingAlertOpensItsChatAndLeavesWhenLowered()
        {
            var lockdown = Type(1, "Lockdown");
            using var app = await SignedIn(lockdown);
            var root = await app.RenderRoot(main: true);
            var relay = app.Get<IMessageRelay>();
            app.Api.Get("chat/70", Raised(70, lockdown, 9));

            relay.Publish(new AlertRaisedMessage { Type = "raiseAlert", Payload = new AlertRaisedMessagePayload { AlertId = 70, Displayed = true } });

            await TestApp.Until(() => root.FindAll(".chatView").Any() && root.FindAll("audio").Any());
            Assert.Single(app.Host.CallsTo("bringToFront"));
            Assert.Equal("Bob Stone", app.Get<IAlertService>().ActiveAlerts.Single().RaisingUser);

            relay.Publish(new AlertEndedMessage { Type = "lowerAlert", Payload = 70 });

            await TestApp.Until(() => !root.FindAll(".chatView").Any());
            Assert.Empty(app.Get<IAlertService>().ActiveAlerts);
        }

        [Fact]
        public async Task UnreachableSocketWaitsForTheReconnectTimer()
        {
            using var app = new TestApp();
            app.Api.SignUp(Ann, "Secret1!");
            await app.RenderRoot(main: false);

            await LogIn(app, Ann);
            await Task.Delay(1500);

            // One attempt at start and one at sign-in; the next waits for the reconnect timer.
            Assert.Equal(2, app.Get<DesktopLogger>().Log.Count(m => m.Message.StartsWith("Web sockets error")));
        }

        [Fact]
        public async Task SynchronizeNowReloadsTheAlerts()
        {
            var lockdown = Type(1, "Lockdown");
            using var app = await SignedIn(lockdown);
            var settings = app.Get<SettingsViewModel>();
            var before = app.Get<IAlertService>().LastSynchronization;
            app.Api.Get("chat?active=true", new { count = 1, results = new[] { Raised(71, lockdown, 9) } });
            await Task.Delay(20);

            await settings.Synchronize.ExecuteCommand();

            await TestApp.Until(() => app.Get<IAlertService>().ActiveAlerts.Any());
            Assert.True(app.Get<IAlertService>().LastSynchronization > before);
            Assert.NotEqual("Unknown", settings.LastSynchronization);
        }
    }
}

/*
 * Exercises the alert service against the fake API and message relay of a signed-in test app,
 * covering raising with and without a cancellation countdown, the emergency-number handoff, and
 * lowering. Each test registers API routes or relay subscriptions before it calls the service,
 * because the service's requests and published messages are observed only through those hooks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using QUALARA.Core.Interfaces;
using QUALARA.Core.Models.DTO;
using QUALARA.Core.Models.Messages;
using QUALARA.Core.ViewModels;

using static QUALARA.Tests.Given;

namespace QUALARA.Tests
{
    public class AlertServiceTests
    {
        [Fact]
        public async Task RaiseWithoutDelaySendsTheAlertAndOpensItsChat()
        {
            var lockdown = Type(1, "Lockdown");
            using var app = await SignedIn(lockdown);
            var relay = app.Get<IMessageRelay>();
            var chats = new List<int>();
            relay.Subscribe<ShowChatMessage>(m => chats.Add(m.Id));
            // Because the active listing is registered inside the POST handler, alert 50 can only
            // appear once the raise request has actually been made.
            app.Api.Routes["POST chat/"] = _ =>
            {
                app.Api.Get("chat?active=true", new { count = 1, results = new[] { Raised(50, lockdown) } });
                return Raised(50, lockdown);
            };

            Assert.True(await app.Get<IAlertService>().RaiseAlert(1));

            // Finds the body of the first POST and checks that it carries alert type 1 and raising
            // user 4, which is the id of the Given user.
            Assert.Contains("\"alert_type_id\":1,\"raising_user_id\":4", app.Api.Bodies[app.Api.Requests.FindIndex(r => r.Method.Method == "POST")]);
            Assert.Equal(50, app.Get<IAlertService>().ActiveAlerts.Single().Id);
            Assert.Equal(50, chats.Last());
        }

        [Fact]
        public async Task CancelledCountdownRaisesNothing()
        {
            using var app = await SignedIn(Type(1, "Medical", timeout: 10));
            var relay = app.Get<IMessageRelay>();
            var canceled = false;
            relay.Subscribe<AlertCanceledMessage>(_ => canceled = true);
            // Cancelling the token that the delay prompt carries, 100 ms after the prompt is
            // shown, ends the countdown, so the raise returns false and no POST goes out.
            relay.Subscribe<ShowDelayMessage>(m => m.CancellationTokenSource.CancelAfter(100));

            Assert.False(await app.Get<IAlertService>().RaiseAlert(1));

            Assert.True(canceled);
            Assert.DoesNotContain(app.Api.Requests, r => r.Method.Method == "POST");
        }

        [Fact]
        public async Task E911RaiseHandsOnTheEmergencyNumber()
        {
            var fire = Type(3, "Fire", e911: true);
            using var app = await SignedIn(fire);
            string number = null;
            app.Get<IMessageRelay>().Subscribe<Call911PromptMessage>(m => number = m.EmergencyNumber);
            app.Api.Routes["POST chat/"] = _ => Raised(51, fire);

            await app.Get<IAlertService>().RaiseAlert(3);

            Assert.Equal("911", number);
        }

        [Fact]
        public async Task LowerAlertEndsIt()
        {
            var lockdown = Type(1, "Lockdown");
            using var app = await SignedIn(lockdown);
            // Seeds the active listing and synchronizes first, so alert 50 is already in
            // ActiveAlerts before it is lowered.
            app.Api.Get("chat?active=true", new { count = 1, results = new[] { Raised(50, lockdown) } });
            await app.Get<IAlertService>().Synchronize();
            app.Api.Routes["PATCH chat/50/lower_alert/"] = _ => new AlertLoweredResponse { Message = "lowered" };

            await app.Get<IAlertService>().LowerAlert(50);

            Assert.Empty(app.Get<IAlertService>().ActiveAlerts);
        }
    }
}

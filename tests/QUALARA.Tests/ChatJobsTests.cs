/*
 * Drives the rendered desktop chat through bUnit. A helper signs in, seeds one active Fire alert
 * with three messages, renders the root and opens the chat. Each test then clicks, types or
 * uploads, and checks the markup, the bodies recorded by the fake API or the fake host's calls.
 * The shared Fire type gets its two attachments and one custom response in the static constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Bunit;
using Microsoft.AspNetCore.Components.Forms;
using QUALARA.Core.Interfaces;
using QUALARA.Core.Models.DTO;
using QUALARA.Core.Models.Messages;
using QUALARA.Core.ViewModels;
using QUALARA.Desktop.Pages;
using QUALARA.Desktop.Services;
using static QUALARA.Tests.Given;

namespace QUALARA.Tests
{
    public class ChatJobsTests
    {
        private static readonly AlertType Fire = Type(4, "Fire");

        /// <summary>
        /// Runs once per test run. Because Fire is static, whatever is set here is seen by every
        /// test in the class.
        /// </summary>
        static ChatJobsTests()
        {
            Fire.Attachments = new[]
            {
                new AlertAttachment { Id = 1, Description = "Evacuation plan", File = "https://api.example/media/attachments/plan.txt" },
                new AlertAttachment { Id = 2, Description = "Fire safety guide", Url = "https://district.example/fire-safety" }
            };
            Fire.AlertCustomResponses = new[] { new AlertCustomResponse { Id = 1, Label = "AT ASSEMBLY", Text = "I am at the assembly point." } };
        }

        /// <summary>
        /// Builds a message in alert 80. A null user id marks a system-sent message named System,
        /// and any other id gets the other user's name.
        /// </summary>
        private static Message Said(int id, int? userId, string text, int type = 1, string file = null) => new Message
        {
            Id = id, AlertId = 80, UserId = userId, ParticipantFullName = userId == null ? "System" : "Bob Stone", MessageType = type, Text = text, File = file, CreatedAt = DateTime.UtcNow
        };

        /// <summary>Ann, signed in, with Bob's Fire alert open in the chat.</summary>
        private static async Task<(TestApp, IRenderedComponent<Root>)> ChatOpen(double? latitude = null)
        {
            var app = await SignedIn(Fire);
            // The alert is raised by user 9, not the signed-in user, so that user's messages show
            // as incoming. Longitude is set only when a latitude is given, so the map test gets
            // both coordinates.
            var alert = new Alert
            {
                Id = 80, AlertType = Fire, AlertTypeId = 4, RaisingUserId = 9, RaisingUser = new User { Id = 9, FirstName = "Bob", LastName = "Stone" },
                CreatedAt = DateTime.UtcNow, LocationTag = "Main office", Location = new Location { Address = "1 School Road", City = "Springfield" },
                Latitude = latitude, Longitude = latitude == null ? null : -89.65,
                Messages = new List<Message> { Said(1, null, "Fire raised by Bob Stone."), Said(2, null, "<p>Leave by the <a href='https://plan.example'>marked exits</a></p>", 5), Said(3, 9, "Smoke in the east wing") }
            };
            // Registered before synchronizing, so the service finds alert 80 active.
            app.Api.Get("chat?active=true", new { count = 1, results = new[] { alert } });
            // Every send answers 201 with no body, so the tests read what was sent from the
            // recorded requests.
            app.Api.Routes["POST chat/80/send_message/"] = _ => new HttpResponseMessage(System.Net.HttpStatusCode.Created);
            var root = await app.RenderRoot(main: true);
            await app.Get<IAlertService>().Synchronize();
            // Re-renders after synchronizing so the active-alert list shows alert 80 before its
            // Open chat button is looked up.
            root.Render();
            root.FindAll(".activeAlertItem button").Single(b => b.TextContent == "Open chat").Click();
            // Opening the chat is asynchronous, so the helper waits for the chat header to render.
            await TestApp.Until(() => root.FindAll(".chatView .chatViewAlertName").Any());
            return (app, root);
        }

        /// <summary>
        /// Pairs each recorded request with its index so the matching body can be taken from the
        /// parallel Bodies list, keeping only send_message posts in order.
        /// </summary>
        private static List<string> Sent(TestApp app) => app.Api.Requests.Select((r, i) => (r, i))
            .Where(x => x.r.RequestUri.AbsolutePath.EndsWith("/send_message/")).Select(x => app.Api.Bodies[x.i]).ToList();

        [Fact]
        public async Task OpenChatShowsTheAlertAndGoesBack()
        {
            var (app, root) = await ChatOpen();
            using var _ = app;

            Assert.Equal("Fire", root.Find(".chatViewAlertName").TextContent);
            Assert.Contains("Bob Stone", root.Find(".chatViewAlertInfoTable").TextContent);
            Assert.Contains("Main office, 1 School Road, Springfield", root.Find(".chatViewAlertInfoTable").TextContent);
            root.Find(".backButton").Click();
            Assert.NotEmpty(root.FindAll(".alertsView"));
        }

        [Fact]
        public async Task MessagesAreSentWithTheButtonOrEnterAndShownOnce()
        {
            var (app, root) = await ChatOpen();
            using var _ = app;

            root.Find("textarea").Input("Moving to the field");
            root.Find(".chatViewSubmitButton").Click();
            root.Find("textarea").Input("All out");
            // Shift+Enter must not send but a plain Enter must, and the whitespace-only input
            // below must be ignored, so exactly two bodies are expected.
            root.Find("textarea").KeyUp(new Microsoft.AspNetCore.Components.Web.KeyboardEventArgs { Key = "Enter", ShiftKey = true });
            root.Find("textarea").KeyUp("Enter");
            root.Find("textarea").Input("   ");
            root.Find(".chatViewSubmitButton").Click();
            await TestApp.Until(() => Sent(app).Count == 2);
            Assert.Equal(new[] { "{\"text\":\"Moving to the field\"}", "{\"text\":\"All out\"}" }, Sent(app));

            var echo = new ChatMessage { Type = "chatMessage", Payload = new ChatMessagePayload { Id = 4, AlertId = 80, UserId = Ann.Id, Text = "Moving to the field", CreatedAt = DateTime.UtcNow } };
            // The same echo is published twice but must show once. The count leaves out
            // instructions, so it covers only the other user's message and the echoed one.
            app.Get<IMessageRelay>().Publish(echo);
            app.Get<IMessageRelay>().Publish(echo);
            await TestApp.Until(() => root.Find("#chatMessages").TextContent.Contains("Moving to the field"));
            Assert.Equal(2, root.FindAll("#chatMessages .message").Count(m => !m.ClassList.Contains("instruction")));
            Assert.Contains("You", root.FindAll("#chatMessages .message.outgoing").Single().TextContent);
            Assert.Contains("Bob Stone", root.FindAll("#chatMessages .message.incoming").Single().TextContent);
        }

        [Fact]
        public async Task QuickAndCustomResponsesSendTheirTexts()
        {
            var (app, root) = await ChatOpen();
            using var _ = app;

            // The first two quick responses have fixed texts, and the third is the custom response
            // added in the static constructor.
            for (var i = 0; i < 3; i++) root.FindAll(".quickResponse")[i].Click();

            await TestApp.Until(() => Sent(app).Count == 3);
            Assert.Equal(new[] { "I am responding to this alert.", "I cannot respond to this alert.", "I am at the assembly point." },
                Sent(app).Select(b => Newtonsoft.Json.Linq.JObject.Parse(b).Value<string>("text")));
        }

        [Fact]
        public async Task FilesAreUploadedAndShownByKind()
        {
            var (app, root) = await ChatOpen();
            using var _ = app;

            // A 7,000,000-byte upload is refused with a host message and nothing is sent. The
            // small PNG becomes a multipart send with a msg_type field and its file name.
            root.FindComponent<InputFile>().UploadFiles(InputFileContent.CreateFromBinary(new byte[7000000], "huge.mov"));
            Assert.Equal("File too large", app.Host.CallsTo("showMessage").Single()[0]);
            root.FindComponent<InputFile>().UploadFiles(InputFileContent.CreateFromBinary(new byte[] { 1, 2, 3 }, "photo.png"));
            await TestApp.Until(() => Sent(app).Count == 1);
            Assert.Contains("name=msg_type", Sent(app)[0]);
            Assert.Contains("filename=photo.png", Sent(app)[0]);

            // In these three cases, type 3 file messages render by extension: the PNG as an image,
            // the MP3 as audio and the PDF as its file name.
            foreach (var (id, file) in new[] { (5, "https://api.example/media/chat/a/photo.png"), (6, "https://api.example/media/chat/b/voice.mp3"), (7, "https://api.example/media/chat/c/notes.pdf") })
                app.Get<IMessageRelay>().Publish(new ChatMessage { Payload = new ChatMessagePayload { Id = id, AlertId = 80, UserId = 9, Type = 3, File = file } });
            await TestApp.Until(() => root.FindAll(".chatMedia").Count == 3);
            Assert.Equal("https://api.example/media/chat/a/photo.png", root.Find(".chatMedia img").GetAttribute("src"));
            Assert.Single(root.FindAll(".chatMedia audio"));
            Assert.Contains("notes.pdf", root.Find(".chatMedia span").TextContent);
        }

        [Fact]
        public async Task AttachmentsOpenOrDownload()
        {
            var (app, root) = await ChatOpen();
            using var _ = app;

            root.Find(".attachmentsToggle").Click();
            // A file attachment is a plain link, while a URL attachment opens through the host's
            // launchBrowser call. Toggling again hides the list, and the toggle then shows the
            // count.
            Assert.Equal("https://api.example/media/attachments/plan.txt", root.FindAll(".attachmentItem a")[0].GetAttribute("href"));
            root.FindAll(".attachmentItem a")[1].Click();
            Assert.Equal("https://district.example/fire-safety", app.Host.CallsTo("launchBrowser").Single()[0]);
            root.Find(".attachmentsToggle").Click();
            Assert.Empty(root.FindAll(".attachmentItem"));
            Assert.Equal("Show attachments (2)", root.Find(".attachmentsToggle").TextContent);
        }

        [Fact]
        public async Task MapOpensAtTheAlertsCoordinates()
        {
            var (app, root) = await ChatOpen(latitude: 39.78);
            using var _ = app;
            // A comma is this culture's decimal separator; the map URL still takes points.
            System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("de-DE");

            root.FindAll("button").Single(b => b.TextContent == "Open map").Click();

            // Under that culture 39.78 would format as 39,78, so the expected URL checks that both
            // coordinates keep a point.
            Assert.Equal("https://google.com/maps/place/39.78+-89.65", app.Host.CallsTo("launchBrowser").Single()[0]);
        }

        [Fact]
        public async Task SystemMessagesHaveTheirOwnTab()
        {
            var (app, root) = await ChatOpen();
            using var _ = app;

            // Type 5 instructions show under their own header in the default tab. The system
            // message stays hidden until the second header button is clicked.
            Assert.Equal("Instructions", root.Find("#chatMessages .instruction .message-header").TextContent);
            Assert.DoesNotContain("Fire raised by Bob Stone.", root.Find("#chatMessages").TextContent);
            root.FindAll(".headerButtons button")[1].Click();

            Assert.Equal("Fire raised by Bob Stone.", root.Find("#chatMessages .message.system p").TextContent);
        }

        [Fact]
        public async Task EndAlertFromTheChatClosesIt()
        {
            var (app, root) = await ChatOpen();
            using var _ = app;
            // Permission level 3 may end an alert raised by someone else. The view model is
            // re-initialized and re-rendered so that the End alert button appears.
            app.Get<IAuthenticationService>().CurrentUser.PermissionLevel = 3;
            app.Get<ChatViewModel>().Initialize(80);
            root.Render();
            app.Api.Routes["PATCH chat/80/lower_alert/"] = _ => new AlertLoweredResponse();

            root.FindAll(".chatViewAlertInfo button").Single(b => b.TextContent == "End alert").Click();

            // Ending the alert must close the chat view and empty the service's active alerts.
            await TestApp.Until(() => !root.FindAll(".chatView").Any());
            Assert.Empty(app.Get<IAlertService>().ActiveAlerts);
        }
    }
}

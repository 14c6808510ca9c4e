/*
 * Checks rules that need no rendering: email validation, how chat payload fields classify a
 * message, and which permission levels may lower an alert.
 */
using QUALARA.Core.Interfaces;
using QUALARA.Core.Models;
using QUALARA.Core.Models.DTO;
using QUALARA.Core.Models.Messages;
using QUALARA.Core.Utilities;

namespace QUALARA.Tests
{
    public class CoreRulesTests
    {
        /// <summary>
        /// Surrounding spaces are accepted, as the second case shows. A host without a dot, a
        /// doubled @, an inner space, null and blank input are all rejected.
        /// </summary>
        [Theory]
        [InlineData("jane.doe@school.example", true)]
        [InlineData("  first+tag@mail.co.uk ", true)]
        [InlineData(null, false)]
        [InlineData("   ", false)]
        [InlineData("not-an-email", false)]
        [InlineData("jane@localhost", false)]
        [InlineData("jane@@school.example", false)]
        [InlineData("jane doe@school.example", false)]
        public void EmailCheck(string email, bool valid) => Assert.Equal(valid, RegExUtilities.IsValidEmail(email));

        [Fact]
        public void ChatMessagePayloadKinds()
        {
            // A null user id with type 5 is an instruction. User id 0 with type 2 is E911, and
            // with type 1 it is a system notification. A real user's type 5 is neither.
            var instruction = new ChatMessagePayload { UserId = null, Type = 5, Text = "<b>Go</b>" };
            var e911 = new ChatMessagePayload { UserId = 0, Type = 2 };
            var notice = new ChatMessagePayload { UserId = 0, Type = 1 };
            var userType5 = new ChatMessagePayload { UserId = 7, Type = 5 };
            // File checks ignore case and path: B.PNG is an image named by its last segment, and
            // an .ogg path with no host is audio.
            var image = new ChatMessagePayload { UserId = 7, Type = 3, File = "https://files.example/a/B.PNG" };
            var audio = new ChatMessagePayload { UserId = 7, Type = 3, File = "media/voice.ogg" };

            Assert.True(instruction.IsInstruction && !instruction.IsSystemNotification);
            Assert.True(e911.IsE911 && !e911.IsSystemNotification);
            Assert.True(notice.IsSystemNotification);
            Assert.False(userType5.IsInstruction || userType5.SentBySystem);
            Assert.True(image.IsImage && !image.IsText && image.FileName == "B.PNG");
            Assert.True(audio.IsAudio && !audio.IsImage);
        }

        [Fact]
        public void UserCanLowerAlert()
        {
            using var app = new TestApp();
            var alerts = app.Get<IAlertService>();
            ActiveAlert Raised(bool byUser, bool allowed) => new ActiveAlert { RaisedByUser = byUser, Alert = new AlertType { CanBeLoweredByRaisingUser = allowed } };

            // Level 1 may lower only its own alert, and only when the type allows it. Levels 3 and
            // 4 may lower any alert, while levels 2 and 5 may not lower someone else's in these
            // cases.
            Assert.True(alerts.UserCanLowerAlert(Raised(true, true), 1));
            Assert.False(alerts.UserCanLowerAlert(Raised(true, false), 1));
            Assert.False(alerts.UserCanLowerAlert(Raised(false, true), 2));
            Assert.True(alerts.UserCanLowerAlert(Raised(false, false), 3));
            Assert.True(alerts.UserCanLowerAlert(Raised(false, false), 4));
            Assert.False(alerts.UserCanLowerAlert(Raised(false, false), 5));
        }
    }
}

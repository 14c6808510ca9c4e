/*
 * Message carrying a high-alert flag for the alert sound, fixed at construction.
 */
namespace QUALARA.Core.Models.Messages
{
    public class PlayAlertSoundMessage : MessageBase
    {
        public PlayAlertSoundMessage(bool highAlert)
            => HighAlert = highAlert;

        public bool HighAlert { get; }
    }
}

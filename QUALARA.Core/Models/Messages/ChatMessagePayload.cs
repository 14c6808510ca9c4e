/*
 * Chat entry received in a realtime notification, with JSON-bound fields plus derived flags. The
 * flags classify the entry from UserId, Type and File: system entries have no user, Type picks
 * instruction, E911 or plain system notice, and the File suffix marks images and audio.
 */
using System;
using System.Linq;
using Newtonsoft.Json;

namespace QUALARA.Core.Models.Messages
{
    public class ChatMessagePayload
    {
        public int Id { get; set; }

        [JsonProperty("alert_id")]
        public int AlertId { get; set; }

        [JsonProperty("participant_full_name")]
        public string ParticipantFullName { get; set; }

        [JsonProperty("participant_id")]
        public int? ParticipantId { get; set; }

        [JsonProperty("user_id")]
        public int? UserId { get; set; }

        [JsonProperty("created_at")]
        public DateTime CreatedAt { get; set; }

        [JsonProperty("msg_type")]
        public int Type { get; set; }

        [JsonProperty("participant_user_photo_small")]
        public string UserPhoto { get; set; }     

        public string Text { get; set; }

        public string File { get; set; }

        public double? Latitude { get; set; }

        public double? Longitude { get; set; }

        /// <summary>
        /// UserId null or 0 both count as system; UserId 7 does not.
        /// </summary>
        public bool SentBySystem => (UserId == null) || (UserId == 0);

        /// <summary>
        /// Every Type except 3 counts as text, so Type 5 is both text and instruction.
        /// </summary>
        public bool IsText => Type != 3;

        public bool IsFile => File != null;

        public bool IsInstruction => SentBySystem && Type == 5;

        public bool IsE911 => SentBySystem && Type == 2;

        /// <summary>
        /// Example: a system entry with Type 1 is a notification; with Type 2 it is E911 instead.
        /// </summary>
        public bool IsSystemNotification => SentBySystem && !IsE911 && !IsInstruction;

        public bool IsIncoming { get; set; }

        /// <summary>
        /// Takes the segment after the last '/': "media/a/b.jpg" gives "b.jpg"; null File gives
        /// null.
        /// </summary>
        public string FileName => File?.Split('/')?.LastOrDefault();

        /// <summary>
        /// Checks only Latitude, so a payload with Longitude but no Latitude reports no location.
        /// </summary>
        public bool HasLocation => Latitude.HasValue;

        public bool IsImage => IsFile && (
            File.EndsWith(".png", StringComparison.InvariantCultureIgnoreCase) ||
            File.EndsWith(".jpg", StringComparison.InvariantCultureIgnoreCase) ||
            File.EndsWith(".bmp", StringComparison.InvariantCultureIgnoreCase) ||
            File.EndsWith(".jpeg", StringComparison.InvariantCultureIgnoreCase) ||
            File.EndsWith(".gif", StringComparison.InvariantCultureIgnoreCase) ||
            File.EndsWith(".svg", StringComparison.InvariantCultureIgnoreCase) ||
            File.EndsWith(".tiff", StringComparison.InvariantCultureIgnoreCase));

        public bool IsAudio => IsFile && (
            File.EndsWith(".mp3", StringComparison.InvariantCultureIgnoreCase) ||
            File.EndsWith(".wav", StringComparison.InvariantCultureIgnoreCase) ||
            File.EndsWith(".ogg", StringComparison.InvariantCultureIgnoreCase));
    }
}

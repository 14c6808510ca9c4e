/*
 * One message in an alert's thread as read from JSON, with sender name, optional participant and
 * user ids, text, type code, file and sender photo.
 */
using System;
using Newtonsoft.Json;

namespace QUALARA.Core.Models.DTO
{
    public class Message
    {
        [JsonProperty("id")]
        public int Id { get; set; }

        [JsonProperty("created_at")]
        public DateTime CreatedAt { get; set; }

        [JsonProperty("participant_full_name")]
        public string ParticipantFullName { get; set; }

        [JsonProperty("participant_id")]
        public int? ParticipantId { get; set; }

        [JsonProperty("user_id")]
        public int? UserId { get; set; }

        [JsonProperty("text")]
        public string Text { get; set; }

        [JsonProperty("alert_id")]
        public int AlertId { get; set; }

        [JsonProperty("msg_type")]
        public int MessageType { get; set; }

        [JsonProperty("file")]
        public string File { get; set; }

        [JsonProperty("participant_user_photo_small")]
        public string UserPhoto { get; set; }

        /// <summary>
        /// No JsonProperty, so Newtonsoft matches these by property name, "Latitude" and
        /// "Longitude", case-insensitively when reading.
        /// </summary>
        public double? Latitude { get; set; }
        public double? Longitude { get; set; }
    }
}

/*
 * Describes a file or link attached to an alert type, as read from JSON.
 */
using System;
using Newtonsoft.Json;

namespace QUALARA.Core.Models.DTO
{
    public class AlertAttachment
    {
        [JsonProperty("id")]
        public int Id { get; set; }

        [JsonProperty("file")]
        public string File { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }

        [JsonProperty("created_at")]
        public DateTime CreatedAt { get; set; }

        [JsonProperty("url")]
        public string Url { get; set; }

        [JsonProperty("size_bytes")]
        public uint? Size { get; set; }

        /// <summary>
        /// True only when Url has a non-whitespace character; a Url of "   " or null gives false,
        /// whatever File holds.
        /// </summary>
        public bool IsUrl => !string.IsNullOrWhiteSpace(Url);
    }
}

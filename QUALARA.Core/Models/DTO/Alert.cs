/*
 * Data shape of one alert as read from JSON, each property bound to a snake_case key through
 * Newtonsoft attributes. It nests the alert type, raising and lowering users, location and message
 * thread next to their plain ids. Value-type fields whose key is missing stay at defaults such as
 * 0.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace QUALARA.Core.Models.DTO
{
    public class Alert
    {
        [JsonProperty("id")]
        public int Id { get; set; }

        [JsonProperty("created_at")]
        public DateTime CreatedAt { get; set; }

        [JsonProperty("alert_type")]
        public AlertType AlertType { get; set; }

        [JsonProperty("alert_type_id")]
        public int AlertTypeId { get; set; }

        [JsonProperty("raising_user_id")]
        public int RaisingUserId { get; set; }

        [JsonProperty("raising_user")]
        public User RaisingUser { get; set; }
        
        [JsonProperty("lowering_user")]
        public User LoweringUser { get; set; }

        /// <summary>
        /// Nullable, unlike RaisingUserId, so an alert with no lowering user reads as null rather
        /// than 0.
        /// </summary>
        [JsonProperty("lowering_user_id")]
        public int? LoweringUserId { get; set; }

        [JsonProperty("messages")]
        public IEnumerable<Message> Messages { get; set; }

        [JsonProperty("lowered_at")]
        public DateTime? LoweredAt { get; set; }

        [JsonProperty("latitude")]
        public double? Latitude { get; set; }

        [JsonProperty("longitude")]
        public double? Longitude { get; set; }
        
        [JsonProperty("emergency_phone_number")]
        public string EmergencyPhoneNumber { get; set; }

        [JsonProperty("location_tag")]
        public string LocationTag { get; set; }

        [JsonProperty("location")]
        public Location Location { get; set; }
    }
}

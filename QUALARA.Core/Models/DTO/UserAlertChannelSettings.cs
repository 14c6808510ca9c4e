/*
 * Per-user, per-alert-type switches for call, email, SMS and push delivery, with UserId and
 * AlertTypeId tying each row to one user and one alert type.
 */
using Newtonsoft.Json;

namespace QUALARA.Core.Models.DTO
{
    public class UserAlertChannelSettings
    {
        [JsonProperty("id")]
        public int Id { get; set; }

        [JsonProperty("is_call_enabled")]
        public bool IsCallEnabled { get; set; }

        [JsonProperty("is_email_enabled")]
        public bool IsEmailEnabled { get; set; }

        [JsonProperty("is_sms_enabled")]
        public bool IsSmsEnabled { get; set; }

        [JsonProperty("is_push_enabled")]
        public bool IsPushEnabled { get; set; }

        [JsonProperty("alert_type_id")]
        public int AlertTypeId { get; set; }

        [JsonProperty("user_id")]
        public int UserId { get; set; }
    }
}

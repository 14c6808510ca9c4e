/*
 * Maps one user's main alert entry at a given position. AlertTypeId is nullable, so a position may
 * hold no alert type.
 */
using Newtonsoft.Json;

namespace QUALARA.Core.Models.DTO
{
    public class UserMainAlertSettings
    {
        [JsonProperty("id")]
        public int Id { get; set; }
        [JsonProperty("alert_type_id")]
        public int? AlertTypeId { get; set; }
        [JsonProperty("user_id")]
        public int UserId { get; set; }
        [JsonProperty("position")]
        public int Position { get; set; }
    }
}

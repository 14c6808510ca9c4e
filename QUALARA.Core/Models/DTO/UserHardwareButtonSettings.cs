/*
 * Maps a user's assignment of an alert type to a numbered hardware button. AlertTypeId is
 * nullable, so a button can carry no alert type.
 */
using Newtonsoft.Json;

namespace QUALARA.Core.Models.DTO
{
    public class UserHardwareButtonSettings
    {
        [JsonProperty("id")]
        public int Id { get; set; }
        [JsonProperty("button_no")]
        public int ButtonNo { get; set; }
        [JsonProperty("alert_type_id")]
        public int? AlertTypeId { get; set; }
        [JsonProperty("user_id")]
        public int UserId { get; set; }



    }
}

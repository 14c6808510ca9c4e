/*
 * Request body for raising an alert of a given type for a given user, with optional coordinates,
 * location id and location tag.
 */
using Newtonsoft.Json;

namespace QUALARA.Core.Models.DTO
{
    public class RaiseAlertRequest
    {
        [JsonProperty("alert_type_id")]
        public int AlertTypeId { get; set; }
        
        [JsonProperty("raising_user_id")]
        public int RaisingUserId { get; set; }

        /// <summary>
        /// Starts false, so only callers that set it report a mobile raise.
        /// </summary>
        [JsonProperty("is_raised_by_mobile")]
        public bool IsRaisedByMobile { get; set; } = false;

        [JsonProperty("latitude")]
        public double? Latitude { get; set; }

        [JsonProperty("longitude")]
        public double? Longitude { get; set; }

        [JsonProperty("location_id")]
        public int? LocationId { get; set; }

        [JsonProperty("location_tag")]
        public string LocationTag { get; set; }
    }
}

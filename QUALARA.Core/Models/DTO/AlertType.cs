/*
 * Describes an alert type as read from JSON: its sender group, recipient groups, button look,
 * locations, attachments, custom responses and E911 handling. Groups and locations appear both as
 * nested objects or names and as id lists, each bound to its own key, so either form can be
 * present without the other.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace QUALARA.Core.Models.DTO
{
    public class AlertType
    {   
        [JsonProperty("id")]
        public int Id { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        /// <summary>
        /// Nullable, so a missing or null cancellation_timeout stays null instead of 0.
        /// </summary>
        [JsonProperty("cancellation_timeout")]
        public int? CancellationTimeout { get; set; }

        [JsonProperty("sender_group")]
        public Group SenderGroup { get; set; }

        [JsonProperty("recipient_groups")]
        public IEnumerable<Group> RecipientGroups { get; set; }

        [JsonProperty("recipient_groups_ids")]
        public IEnumerable<int> RecipientGroupsIds { get; set; }

        [JsonProperty("sender_group_id")]
        public int SenderGroupId { get; set; }

        [JsonProperty("button_settings")]
        public AlertTypeButtonSettings ButtonSettings { get; set; }

        [JsonProperty("can_be_lowered_by_raising_user")]
        public bool CanBeLoweredByRaisingUser { get; set; }

        [JsonProperty("calls_e911")]
        public bool CallsE911 { get; set; }

        [JsonProperty("locations_names")]
        public IEnumerable<string> LocationsNames { get; set; }

        [JsonProperty("locations_ids")]
        public IEnumerable<int> LocationsIds { get; set; }

        /// <summary>
        /// Bound to the "files" key, not to "attachments".
        /// </summary>
        [JsonProperty("files")]
        public IEnumerable<AlertAttachment> Attachments { get; set; }

        [JsonProperty("e911_behavior")]
        public E911AlertBehavior E911AlertBehavior { get; set; }
        
        [JsonProperty("custom_responses")]
        public IEnumerable<AlertCustomResponse> AlertCustomResponses { get; set; }
    }
}

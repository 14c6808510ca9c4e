/*
 * Company record as read from JSON: contact and address fields, two integer counters, status
 * flags, a footer note, and nested lists of groups, users and admins. Users and Admins are
 * separate lists of the same User type.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace QUALARA.Core.Models.DTO
{
    public class Company
    {
        [JsonProperty("id")]
        public int Id { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("address")]
        public string Address { get; set; }

        [JsonProperty("city")]
        public string City { get; set; }

        [JsonProperty("phone")]
        public string Phone { get; set; }

        [JsonProperty("zip_code")]
        public string ZipCode { get; set; }

        [JsonProperty("state")]
        public string State { get; set; }

        /// <summary>
        /// Tokens and Alerts are plain counts; a missing key leaves them at 0.
        /// </summary>
        [JsonProperty("tokens")]
        public int Tokens { get; set; }

        [JsonProperty("alerts")]
        public int Alerts { get; set; }

        [JsonProperty("is_active")]
        public bool IsActive { get; set; }

        [JsonProperty("is_trial")]
        public bool IsTrial { get; set; }

        [JsonProperty("footer_note")]
        public string FooterNote { get; set; }

        /// <summary>
        /// The property name IsUpdateOn differs from its key is_updates_on.
        /// </summary>
        [JsonProperty("is_updates_on")]
        public bool IsUpdateOn { get; set; }

        [JsonProperty("groups")]
        public IEnumerable<Group> Groups { get; set; }

        [JsonProperty("users")]
        public IEnumerable<User> Users { get; set; }
        
        [JsonProperty("admins")]
        public IEnumerable<User> Admins { get; set; }
    }
}

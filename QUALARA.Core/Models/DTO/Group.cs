/*
 * Group record as read from JSON, with its company id, contact and address fields, and the ids of
 * its member users and admins. Members come only as id lists here, not as nested User objects.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace QUALARA.Core.Models.DTO
{
    public class Group
    {
        [JsonProperty("id")]
        public int Id { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("dept")]
        public string Dept { get; set; }

        [JsonProperty("notes")]
        public string Notes { get; set; }

        [JsonProperty("company_id")]
        public int CompanyId { get; set; }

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
        /// Either list stays null when its key is absent, since neither has an initializer.
        /// </summary>
        [JsonProperty("users_ids")]
        public IEnumerable<int> UsersIds { get; set; }

        [JsonProperty("admins_ids")]
        public IEnumerable<int> AdminsIds { get; set; }
    }
}

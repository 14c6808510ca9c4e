/*
 * User record as read from JSON: identity and contact fields, status and permission level as
 * integers, company ties, group membership both nested and as ids, per-user button and alert
 * settings, two hardware button messages and three photo strings. CompanyId is nullable, so a user
 * without company_id reads as null.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace QUALARA.Core.Models.DTO
{
    public class User
    {
        [JsonProperty("id")]
        public int Id { get; set; }

        [JsonProperty("email")]
        public string Email { get; set; }

        [JsonProperty("first_name")]
        public string FirstName { get; set; }

        [JsonProperty("last_name")]
        public string LastName { get; set; }

        [JsonProperty("status")]
        public int Status { get; set; }

        [JsonProperty("company_id")]
        public int? CompanyId { get; set; }

        [JsonProperty("company_name")]
        public string CompanyName { get; set; }

        /// <summary>
        /// Lists companies by id only; null when the key is absent.
        /// </summary>
        [JsonProperty("administered_companies_ids")]
        public IEnumerable<int> AdministeredCompaniesIds { get; set; }

        [JsonProperty("contact_info")]
        public UserContactInfo ContactInfo { get; set; }

        [JsonProperty("permission_level")]
        public int PermissionLevel { get; set; }

        [JsonProperty("groups")]
        public IEnumerable<Group> Groups { get; set; }

        [JsonProperty("groups_ids")]
        public IEnumerable<int> GroupsIds { get; set; }

        [JsonProperty("user_hardware_settings")]
        public IEnumerable<UserHardwareButtonSettings> UserHardwareSettings { get; set; }

        [JsonProperty("user_main_alert_settings")]
        public IEnumerable<UserMainAlertSettings> UserMainAlertSettings { get; set; }

        /// <summary>
        /// Keys hb1_message and hb2_message map to the two HardwareButton properties.
        /// </summary>
        [JsonProperty("hb1_message")]
        public string HardwareButton1Message { get; set; }

        [JsonProperty("hb2_message")]
        public string HardwareButton2Message { get; set; }

        /// <summary>
        /// Photo, PhotoBig and PhotoSmall are three separate keys, each kept as a plain string.
        /// </summary>
        [JsonProperty("photo")]
        public string Photo { get; set; }

        [JsonProperty("photo_big")]
        public string PhotoBig { get; set; }

        [JsonProperty("photo_small")]
        public string PhotoSmall { get; set; }
    }
}

/*
 * Holds a user's contact details mapped from snake_case JSON fields, and builds a short
 * comma-separated summary from four of them.
 */
using System;
using System.Linq;
using Newtonsoft.Json;

namespace QUALARA.Core.Models.DTO
{
    public class UserContactInfo
    {
        [JsonProperty("address")]
        public string Address { get; set; }
        [JsonProperty("city")]
        public string City { get; set; }
        [JsonProperty("zip_code")]
        public string ZipCode { get; set; }
        [JsonProperty("office_phone")]
        public string OfficePhone { get; set; }
        [JsonProperty("time_zone")]
        public string TimeZone { get; set; }
        [JsonProperty("department")]
        public string Department { get; set; }
        [JsonProperty("cell_phone")]
        public string CellPhone { get; set; }
        [JsonProperty("phone")]
        public string Phone { get; set; }
        [JsonProperty("state")]
        public string State { get; set; }

        public override string ToString()
        {
            // Joins Department, Address, City and State in that order with ", ", skipping any that
            // are null, empty or whitespace. For example, Department "A", Address null, City "B"
            // and State "" give "A, B". If all four are blank, the result is an empty string.
            return string.Join(", ", new[] { Department, Address, City, State }.Where(x => !string.IsNullOrWhiteSpace(x)));
        }
    }
}

/*
 * Holds a postal location as address, city and state text.
 */
using Newtonsoft.Json;

namespace QUALARA.Core.Models.DTO
{
    public class Location
    {
        [JsonProperty("address")]
        public string Address { get; set; }

        [JsonProperty("city")]
        public string City { get; set; }

        [JsonProperty("state")]
        public string State { get; set; }
    }
}

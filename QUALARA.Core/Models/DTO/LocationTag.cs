/*
 * Models location tags: LocationTags wraps the "results" array, and each LocationTag carries its
 * tag text and a nested LocationId with id and name.
 */
using Newtonsoft.Json;

namespace QUALARA.Core.Models.DTO
{
    public class LocationTags
    {
        [JsonProperty("results")]
        public LocationTag[] Results { get; set; }
    }

    public class LocationTag
    {
        [JsonProperty("id")]
        public int Id { get; set; }

        [JsonProperty("tag")]
        public string Tag { get; set; }

        [JsonProperty("location")]
        public LocationId Location { get; set; }
    }

    public class LocationId
    {
        [JsonProperty("id")]
        public int Id { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }
    }
}

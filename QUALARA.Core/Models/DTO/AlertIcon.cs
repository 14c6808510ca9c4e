/*
 * Holds an icon entry with its id, name and icon string.
 */
using Newtonsoft.Json;

namespace QUALARA.Core.Models.DTO
{
    public class AlertIcon
    {
        [JsonProperty("id")]
        public int Id { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("icon")]
        public string Icon { get; set; }
    }
}

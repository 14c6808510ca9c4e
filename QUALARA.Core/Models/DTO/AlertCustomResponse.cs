/*
 * Holds one preset reply for an alert type: id, text and label.
 */
using Newtonsoft.Json;

namespace QUALARA.Core.Models.DTO
{
    public class AlertCustomResponse
    {
        [JsonProperty("id")]
        public int Id { get; set; }

        [JsonProperty("text")]
        public string Text { get; set; }

        [JsonProperty("label_text")]
        public string Label { get; set; }
    }
}

/*
 * Reads the message text returned after an alert is lowered.
 */
using Newtonsoft.Json;

namespace QUALARA.Core.Models.DTO
{
    public class AlertLoweredResponse
    {
        [JsonProperty("message")]
        public string Message { get; set; }
    }
}

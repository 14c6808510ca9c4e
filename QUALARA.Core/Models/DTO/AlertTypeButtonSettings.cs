/*
 * Holds the look of an alert type's button: text, colors and optional icon.
 */
using Newtonsoft.Json;

namespace QUALARA.Core.Models.DTO
{
    public class AlertTypeButtonSettings
    {
        [JsonProperty("id")]
        public int Id { get; set; }

        [JsonProperty("text")]
        public string Text { get; set; }

        [JsonProperty("text_color")]
        public string TextColor { get; set; }

        [JsonProperty("background_color")]
        public string BackgroundColor { get; set; }

        /// <summary>
        /// Read as a string here, whereas Alert and RaiseAlertRequest hold alert_type_id as int.
        /// </summary>
        [JsonProperty("alert_type_id")]
        public string AlertTypeId { get; set; }

        [JsonProperty("icon_id")]
        public int? IconId { get; set; }

        [JsonProperty("icon")]
        public AlertIcon Icon { get; set; }
    }
}

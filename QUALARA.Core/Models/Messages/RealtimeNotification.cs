/*
 * Generic envelope reading a "type" string and a typed "payload" from JSON; subclasses fix the
 * payload type.
 */
using Newtonsoft.Json;

namespace QUALARA.Core.Models.Messages
{
    public abstract class RealtimeNotification<T> : MessageBase
    {
        [JsonProperty("type")]
        public string Type { get; set; }

        [JsonProperty("payload")]
        public T Payload { get; set; }
    }
}

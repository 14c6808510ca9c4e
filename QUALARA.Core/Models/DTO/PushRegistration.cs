/*
 * Body for registering a push token, sent as registration_id plus type.
 */
using System;
using Newtonsoft.Json;

namespace QUALARA.Core.Models.DTO
{
    public class PushRegistration
    {
        [JsonProperty("registration_id")]
        public string Token { get; set; }

        [JsonProperty("type")]
        public string Type { get; set; }
    }
}

/*
 * Maps a paged JSON list reply, by its lower-case field names, onto the total count, the next and
 * previous page values, and the items of this page.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace QUALARA.Core.Models
{
    public class PagedResult<T>
    {
        [JsonProperty("count")]
        public int Count { get; set; }

        [JsonProperty("next")]
        public string Next { get; set; }

        [JsonProperty("previous")]
        public string Previous { get; set; }

        [JsonProperty("results")]
        public IEnumerable<T> Results { get; set; }
    }
}

/*
 * Describes a location tag and its location, with a display name that falls back to the location
 * name.
 */
namespace QUALARA.Core.Models
{
    public class LocationTag
    {
        public int TagId { get; set; }
        public int LocationId { get; set; }
        public string LocationName { get; set; }
        public string Tag { get; set; }

        /// <summary>
        /// A null or empty Tag yields LocationName.
        /// </summary>
        public string TagOrLocationName => string.IsNullOrEmpty(Tag) ? LocationName : Tag;
    }
}

/*
 * Message carrying the selected location id, which may be null.
 */
namespace QUALARA.Core.Models.Messages
{
    public class LocationSelectionChanged : MessageBase
    {
        public int? SelectedLocationId { get; set; }
    }
}

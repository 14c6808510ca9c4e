using System.Collections.Generic;
using System.Threading.Tasks;
using QUALARA.Core.Models;

namespace QUALARA.Core.Interfaces
{
    public interface ILocationProvider
    {
        /// <summary>
        /// Each value is nullable, so any of them may be absent.
        /// </summary>
        Task<(double? latitude, double? longitude, double? accuracy)> GetLocation();
        List<LocationTag> GetLocationTags();
        /// <summary>
        /// The location tag for the current position.
        /// </summary>
        LocationTag GetCurrentLocationTag();
        /// <summary>
        /// True once the location tags have been loaded from the server.
        /// </summary>
        bool HasLocationServices { get; }
    }
}

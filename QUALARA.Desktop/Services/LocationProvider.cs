/*
 * Desktop location provider that passes its dependencies to the base class and reports no
 * position.
 */
using QUALARA.Core.Interfaces;
using QUALARA.Core.Services;
using System.Net.NetworkInformation;
using System.Threading.Tasks;

namespace QUALARA.Desktop.Services
{
    public class LocationProvider : LocationProviderBase
    {
        public LocationProvider(IApiClient apiClient, IMessageRelay messageRelay, ISettingsService settingsService) : base(apiClient, messageRelay, settingsService)
        {
        }

        /// <summary>
        /// All three values are null, returned as an already completed task.
        /// </summary>
        public override Task<(double?, double?, double?)> GetLocation()
            => Task.FromResult<(double?, double?, double?)>((null, null, null));
    }
}

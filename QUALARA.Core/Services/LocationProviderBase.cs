/*
 * Keeps the list of location tags the user can pick from and resolves the tag chosen in the user's
 * settings. The list always starts with a built-in "Default" tag with id 0, so a lookup works
 * before the server has answered. On every LoginMessage and SynchronizeMessage, the tags are
 * reloaded from the API. On success the list is rebuilt in place, HasLocationServices is set and
 * the relay announces the change. Subclasses supply the device position through GetLocation.
 */
using QUALARA.Core.Interfaces;
using QUALARA.Core.Models;
using QUALARA.Core.Models.Messages;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace QUALARA.Core.Services
{
    public abstract class LocationProviderBase : ILocationProvider
    {
        private readonly IApiClient _apiClient;
        private readonly IMessageRelay _messageRelay;
        private readonly List<LocationTag> _locationTags;

        protected readonly ISettingsService _settingsService;

        /// <summary>
        /// Tag id 0 is what a settings value of 0 resolves to.
        /// </summary>
        private readonly LocationTag _defaultLocation = new LocationTag { LocationId = 0, Tag = "Default", TagId = 0 };

        public LocationProviderBase(IApiClient apiClient, IMessageRelay messageRelay, ISettingsService settingsService)
        {
            _apiClient = apiClient;
            _messageRelay = messageRelay;
            _settingsService = settingsService;

            // The same list instance is kept for the object's lifetime and only refilled, so
            // references from GetLocationTags stay current.
            _locationTags = new List<LocationTag> { _defaultLocation };

            _messageRelay.Subscribe<SynchronizeMessage>(async _ => await UpdateLocationTags());
            _messageRelay.Subscribe<LoginMessage>(async _ => await UpdateLocationTags());
        }

        public LocationTag GetCurrentLocationTag()
        {
            var selected = _settingsService.Settings.LocationTagId;
            // Returns null when the stored id matches no tag in the current list.
            return _locationTags.FirstOrDefault(x => x.TagId == selected);
        }

        /// <summary>
        /// Returns the live list, not a copy: later reloads change what callers hold.
        /// </summary>
        public List<LocationTag> GetLocationTags() => _locationTags;

        public bool HasLocationServices { get; private set; }

        /// <summary>
        /// On an API error, the previous list and HasLocationServices are left unchanged.
        /// </summary>
        private async Task UpdateLocationTags()
        {
            var result = await _apiClient.GetLocationTags();
            if (result.Error) return;
            // Set on the first successful reload. No code here resets it.
            HasLocationServices = true;

            // Clearing and re-adding the default keeps it first and prevents duplicates across
            // reloads.
            _locationTags.Clear();
            _locationTags.Add(_defaultLocation);

            _locationTags.AddRange(result.Value.Results.Select(tag => new LocationTag()
            {
                Tag = tag.Tag,
                TagId = tag.Id,
                LocationId = tag.Location.Id,
                LocationName = tag.Location.Name
            }));

            // Published after the list is rebuilt, so handlers read the new tags.
            _messageRelay.Publish(new UpdateTrayMenuMessage());
            _messageRelay.Publish(new LocationTagsChangedMessage());

        }

        public abstract Task<(double?, double?, double?)> GetLocation();
    }
}

/*
 * Holds the location-tag picker and the seven weekday reminder rows. A LocationTagsChangedMessage
 * reloads the tag list from the location provider on the UI thread and reselects the tag whose id
 * matches the saved setting. Choosing a tag writes its id and location id into settings, saves
 * them, and publishes selection and tray-menu messages. Each ReminderSettingViewModel owns one
 * weekday and mirrors its enabled flag and time into the settings' Reminders dictionary and the
 * reminder manager.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using QUALARA.Core.Interfaces;
using QUALARA.Core.Models;
using QUALARA.Core.Models.Messages;
using QUALARA.Core.ViewModels.Base;

namespace QUALARA.Core.ViewModels
{
    public class LocationTagsViewModel : ViewModelBase
    {
        public ObservableCollection<LocationTag> LocationTags { get; } = new ObservableCollection<LocationTag>();
        public ObservableCollection<ReminderSettingViewModel> ReminderSettings { get; } = new ObservableCollection<ReminderSettingViewModel>();

        private readonly ILocationProvider _locationProvider;
        private readonly ISettingsService _settingsService;
        private readonly IMessageRelay _messageRelay;
        private readonly IReminderManager _reminderManager;

        public LocationTagsViewModel(ILocationProvider locationProvider, ISettingsService settingsService, IMessageRelay messageRelay, IReminderManager reminderManager)
        {
            _locationProvider = locationProvider;
            _settingsService = settingsService;
            _messageRelay = messageRelay;
            _reminderManager = reminderManager;

            _messageRelay.Subscribe<LocationTagsChangedMessage>(async _ => await InvokeOnUIThread(() =>
            {
                // Clearing first keeps the list from collecting duplicates when the message
                // arrives more than once.
                LocationTags.Clear();

                foreach (var tag in _locationProvider.GetLocationTags())
                {
                    LocationTags.Add(tag);
                }

                // With no tag matching the saved LocationTagId, for example a removed tag, the
                // selection falls back to the Default tag id 0.
                SelectedTag = LocationTags.FirstOrDefault(x => x.TagId == _settingsService.Settings.LocationTagId);
            }));

            // Enum.GetValues yields the days in enum order, Sunday through Saturday, giving seven
            // rows.
            foreach (DayOfWeek day in Enum.GetValues(typeof(DayOfWeek)))
            {
                ReminderSettings.Add(new ReminderSettingViewModel(_settingsService, _reminderManager, _messageRelay, day));
            }
        }

        private LocationTag _selectedTag;
        public LocationTag SelectedTag
        {
            get { return _selectedTag; }
            // A null value selects the Default tag id 0.
            set
            {
                Set(ref _selectedTag, value);
                // Setting SelectedTagId runs every side effect below even when the id is
                // unchanged, because that setter does not look at Set's result.
                SelectedTagId = value?.TagId ?? 0;
            }
        }

        private int _selectedTagId;
        public int SelectedTagId
        {
            get { return _selectedTagId; }
            set
            {
                Set(ref _selectedTagId, value);
                // The id is stored before SaveSelectedLocationToSettings runs, so its single
                // UpdateSettings call persists both the tag id and the location id.
                _settingsService.Settings.LocationTagId = _selectedTagId;
                SaveSelectedLocationToSettings(_selectedTagId);
                _messageRelay.Publish(new LocationSelectionChanged());
                _messageRelay.Publish(new UpdateTrayMenuMessage());
            }
        }

        private int? SaveSelectedLocationToSettings(int selectedTagId)
        {   
            // The location id is looked up in the currently loaded list; if no loaded tag has this
            // id, SelectedLocation is saved as null.
            var locationId = LocationTags.FirstOrDefault(x => x.TagId == selectedTagId)?.LocationId;
            _settingsService.Settings.SelectedLocation = locationId;
            _settingsService.UpdateSettings();

            return locationId;
        }
    }

    public class ReminderSettingViewModel : ViewModelBase
    {
        private readonly ISettingsService _settingsService;
        private readonly IReminderManager _reminderManager;
        private readonly IMessageRelay _messageRelay;
        private bool _isEnabled;
        private TimeSpan _time;

        public ReminderSettingViewModel(ISettingsService settingsService, IReminderManager reminderManager, IMessageRelay messageRelay, DayOfWeek dayOfWeek)
        {
            _settingsService = settingsService;
            _reminderManager = reminderManager;
            _messageRelay = messageRelay;
            DayOfWeek = dayOfWeek;

            _messageRelay.Subscribe<LoginMessage>(_ =>
            {
                // Reminders is keyed by the day's name, such as "Monday". A day with an entry is
                // treated as enabled with that time, and a missing entry leaves the fields as they
                // were.
                if (_settingsService.Settings.Reminders.TryGetValue(DayOfWeek.ToString(), out var span))
                {
                    _isEnabled = true;
                    _time = span;
                }
            });
        }

        public DayOfWeek DayOfWeek { get; }

        public bool IsEnabled
        {
            get { return _isEnabled;}
            set
            {
                Set(ref _isEnabled, value);
                UpdateSettings();
            }
        } 

        public TimeSpan Time
        {
            get { return _time; }
            set
            {
                Set(ref _time, value);
                UpdateSettings();
            }
        }

        private void UpdateSettings()
        {
            // A disabled day has its scheduled notification removed and its dictionary entry
            // dropped. An enabled day overwrites its entry and schedules a reminder at _time, so
            // changing Time on an enabled day schedules it again.
            if (!_isEnabled)
            {
                _reminderManager.RemoveReminder(_reminderManager.GetNotificationIdFromDayOfWeekOfNotification(DayOfWeek));
                _settingsService.Settings.Reminders.Remove(DayOfWeek.ToString());
            }
            else
            {
                _settingsService.Settings.Reminders[DayOfWeek.ToString()] = _time;
                _reminderManager.ScheduleReminder(DayOfWeek, _time);
            }

            // Settings are saved after every change to either property.
            _settingsService.UpdateSettings();
        }
    }
}

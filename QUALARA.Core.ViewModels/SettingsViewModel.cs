/*
 * Backs the settings page: two alert options stored in the settings service, the last
 * synchronization time, and commands to clear stored credentials, request a sync and go back. The
 * option fields are loaded from Settings at construction if Settings are already present, or after
 * a LoginMessage once Settings appear. Each setter then writes its value back and saves.
 */
using System;
using System.Linq.Expressions;
using QUALARA.Core.Interfaces;
using QUALARA.Core.ViewModels.Base;
using QUALARA.Core.Models.Messages;
using QUALARA.Core.Models;
using System.Threading.Tasks;

namespace QUALARA.Core.ViewModels
{
    public class SettingsViewModel : ViewModelBase
    {
        private readonly ICredentialsManager _credentialsManager;
        private readonly ISettingsService _settingsService;
        private readonly INavigationService _navigationService;
        private readonly IMessageRelay _messageRelay;
        private readonly IAlertService _alertService;

        public SettingsViewModel(ICredentialsManager credentialsManager, INavigationService navigationService, ISettingsService settingsService,
            IMessageRelay messageRelay, IAlertService alertService)
        {
            _credentialsManager = credentialsManager;
            _navigationService = navigationService;
            _settingsService = settingsService;
            _messageRelay = messageRelay;
            _alertService = alertService;

            ClearCredentials = new Command(async () =>
            {
                // Both stores are cleared, removing the remembered login and the stored session
                // tokens.
                await _credentialsManager.ClearRememberedUser();
                await _credentialsManager.ClearAuthTokens();
            });

            GoBack = new Command(() => _navigationService.GoBack());

            Synchronize = new Command(() =>
            {
                // Only publishes the request; a SynchronizeMessage subscriber does the actual
                // work.
                _messageRelay.Publish(new SynchronizeMessage());
                return Task.CompletedTask;
            });

            _messageRelay.Subscribe<LoginMessage>(async _ =>
            {
                // Polls every 500 ms, up to 10 times, for Settings to be loaded. WhenAny also ends
                // the wait after 5000 ms, so if settings take longer to load, the options stay
                // unloaded.
                await Task.WhenAny(Task.Delay(5000), Task.Run(async () =>
                {
                    for (var i = 0; i < 10; i++)
                    {
                        await Task.Delay(500);

                        if (_settingsService.Settings != null)
                            return;
                    }
                }));

                if (_settingsService.Settings != null)
                    await InvokeOnUIThread(() => Initialize());
            });

            _messageRelay.Subscribe<AlertsChangedMessage>(async msg =>
            {
                // Only activations refresh the timestamp; an inactive change leaves the shown text
                // as it is.
                if (msg.Active)
                    await InvokeOnUIThread(() => RaisePropertyChanged(() => LastSynchronization));
            });

            // When Settings are already loaded, the options are filled at once without waiting for
            // a login.
            if (_settingsService.Settings != null)
                Initialize();
        }

        public Command ClearCredentials { get; private set; }
        public Command Synchronize { get; private set; }
        public Command GoBack { get; private set; }
        /// <summary>
        /// Read from the alert service on each access; shows "Unknown" when no sync time is known.
        /// </summary>
        public string LastSynchronization => _alertService.LastSynchronization?.ToString() ?? "Unknown";

        private bool _alertSoundEnabled;
        public bool AlertSoundEnabled
        {
            get { return _alertSoundEnabled; }
            // Either option is saved only while Settings are loaded.
            set
            {
                Set(ref _alertSoundEnabled, value);
                if (_settingsService.Settings == null) return;
                _settingsService.Settings.AlertSoundEnabled = value;
                _settingsService.UpdateSettings();
            }
        }

        private bool _useLocationInAlert;
        public bool UseLocationInAlert
        {
            get { return _useLocationInAlert; }
            set
            {
                Set(ref _useLocationInAlert, value);
                if (_settingsService.Settings == null) return;
                _settingsService.Settings.UseLocationInAlert = value;
                _settingsService.UpdateSettings();
            }
        }

        /// <summary>
        /// Writes the backing fields rather than the properties, so loading does not run the
        /// setters and save the same values back; the two notifications then update the bindings.
        /// </summary>
        private void Initialize()
        {
            _alertSoundEnabled = _settingsService.Settings.AlertSoundEnabled;
            _useLocationInAlert = _settingsService.Settings.UseLocationInAlert;
            RaisePropertyChanged(() => AlertSoundEnabled);
            RaisePropertyChanged(() => UseLocationInAlert);
        }
    }
}

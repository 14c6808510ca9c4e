/*
 * Tracks whether automatic updates are on and mirrors that flag into JavaScript. The flag arrives
 * through two relayed messages: an update-status message that carries it directly, and a
 * synchronize message that reads it from the current user's company via the API. Every change goes
 * through SetUpdateStatusAsync, which notifies bindings on the UI thread, logs, and switches
 * updates on or off in script. The CheckForUpdates command can run only while the flag is true.
 */
using QUALARA.Core.Interfaces;
using QUALARA.Core.Models.Messages;
using QUALARA.Core.ViewModels.Base;
using Microsoft.JSInterop;
using System.Threading.Tasks;

namespace QUALARA.Desktop.ViewModels
{
    public class UpdateStatusViewModel : ViewModelBase
    {
        private readonly IJSRuntime _jsRuntime;
        private readonly IMessageRelay _messageRelay;
        private readonly IAuthenticationService _authenticationService;
        private readonly IApiClient _apiClient;

        public bool IsUpdateOn
        {
            get => _isUpdateOn;
            set
            {
                Set(ref _isUpdateOn, value);
                // The command's can-execute predicate reads IsUpdateOn, so it must be re-evaluated
                // on each set.
                CheckForUpdates.RaiseCanExecuteChanged();
            }
        }

        private bool _isUpdateOn;

        public Command CheckForUpdates { get; private set; }

        public UpdateStatusViewModel(IJSRuntime jsRuntime, IMessageRelay messageRelay, IAuthenticationService authenticationService, IApiClient apiClient)
        {
            _jsRuntime = jsRuntime;
            _messageRelay = messageRelay;
            _authenticationService = authenticationService;
            _apiClient = apiClient;
            _messageRelay.Subscribe<UpdateStatusMessage>(async msg =>
            {
                if (msg != null)
                {
                    // A null IsUpdateOn becomes false, so it turns updates off.
                    var isUpdateOn = msg.IsUpdateOn.GetValueOrDefault();
                    await SetUpdateStatusAsync(isUpdateOn);
                }
            });

            _messageRelay.Subscribe<SynchronizeMessage>(async msg =>
            {
                var currentUser = _authenticationService.CurrentUser;

                if (currentUser != null)
                {
                    var companyId = currentUser.CompanyId;
                    // Any exception here is swallowed, so a failed fetch leaves the status
                    // unchanged.
                    try
                    {
                        // A null CompanyId is sent as 0.
                        var companyResponse = await _apiClient.GetCompany(companyId.GetValueOrDefault());
                        // A missing company value counts as false.
                        await SetUpdateStatusAsync(companyResponse.Value?.IsUpdateOn ?? false);
                    }
                    catch { }
                }
            }
            );

            CheckForUpdates = new Command(CheckForUpdatesAsync, () => IsUpdateOn);
        }

        private async Task SetUpdateStatusAsync(bool isUpdateOn)
        {
            IsUpdateOn = isUpdateOn;
            await InvokeOnUIThread(() => RaisePropertyChanged(() => IsUpdateOn));
            _messageRelay.Publish(LogMessage.Info($"Checking for updates: {IsUpdateOn}"));
            // The flag picks the JavaScript function: true calls updatesTurnOn, false calls
            // updatesTurnOff.
            await _jsRuntime.InvokeVoidAsync(isUpdateOn ? "updatesTurnOn" : "updatesTurnOff");
        }

        private async Task CheckForUpdatesAsync()
        {
            await _jsRuntime.InvokeVoidAsync("checkForUpdates");
        }
    }
}

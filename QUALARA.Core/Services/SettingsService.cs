/*
 * Holds the signed-in user's settings. It loads them from the repository when LoginMessage
 * arrives, sets them to null on LogoutMessage, and writes the current object back in
 * UpdateSettings. Before the first login, Settings is an empty UserSettings.
 */
using QUALARA.Core.Interfaces;
using QUALARA.Core.Models;
using QUALARA.Core.Models.Messages;

namespace QUALARA.Core.Services
{
    public class SettingsService : ISettingsService
    {
        private readonly IRepository repository;
        private readonly IAuthenticationService authenticationService;
        private readonly IMessageRelay messageRelay;

        public UserSettings Settings { get; private set; } = new UserSettings();

        public SettingsService(IRepository repository, IAuthenticationService authenticationService, IMessageRelay messageRelay)
        {
            this.repository = repository;
            this.authenticationService = authenticationService;
            this.messageRelay = messageRelay;

            // This relies on CurrentUser already being set when LoginMessage is published.
            this.messageRelay.Subscribe<LoginMessage>(_ => Settings = this.repository.GetUserSettings(this.authenticationService.CurrentUser.Id));
            this.messageRelay.Subscribe<LogoutMessage>(_ => Settings = null);
        }

        public void UpdateSettings() => repository.UpdateUserSettings(Settings);
    }
}

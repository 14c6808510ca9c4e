/*
 * Exposes the signed-in user for binding and re-announces it whenever the relay reports a login or
 * a user update. It also offers a command that asks the relay to open that user's edit page.
 */
using QUALARA.Core.Models.DTO;
using QUALARA.Core.Models.Messages;
using QUALARA.Core.Interfaces;
using QUALARA.Core.ViewModels.Base;
using System.Threading.Tasks;

namespace QUALARA.Core.ViewModels
{
    public class UserViewModel : ViewModelBase
    {
        private readonly IAuthenticationService authenticationService;
        private readonly IMessageRelay messageRelay;

        public UserViewModel(IAuthenticationService authenticationService, IMessageRelay messageRelay)
        {
            this.authenticationService = authenticationService;
            this.messageRelay = messageRelay;

            this.messageRelay.Subscribe<LoginMessage>(async _ =>
            {
                // User has no backing field, so raising its change makes bindings re-read
                // CurrentUser; it goes through the dispatcher when one is set.
                await InvokeOnUIThread(() => RaisePropertyChanged(() => User));
            });

            this.messageRelay.Subscribe<UserUpdatedMessage>(async _ =>
            {
                await InvokeOnUIThread(() => RaisePropertyChanged(() => User));
            });

            OpenUserProfile = new Command(() =>
            {
                // CurrentUser is read when the command runs, so a signed-in user is needed; an Id
                // of 42 gives "users/edit?id=42".
                this.messageRelay.Publish(new OpenUrlMessage { Url = $"users/edit?id={authenticationService.CurrentUser.Id}" });
                // The work is synchronous, so a completed task satisfies the Func<Task> signature.
                return Task.CompletedTask;
            });
        }

        public User User => authenticationService.CurrentUser;

        public Command OpenUserProfile { get; private set; }
    }
}

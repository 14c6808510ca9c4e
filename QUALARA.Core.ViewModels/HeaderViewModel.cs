/*
 * Exposes the signed-in user's company name and a network flag for the header. The company name is
 * read live from the authentication service on each access, so a LoginMessage only has to raise
 * its change. NetworkChangedMessage values go through the Set-based setter on the UI thread.
 */
using System.Linq.Expressions;
using QUALARA.Core.ViewModels.Base;
using QUALARA.Core.Interfaces;
using QUALARA.Core.Models.Messages;

namespace QUALARA.Core.ViewModels
{
    public class HeaderViewModel : ViewModelBase
    {
        private readonly IAuthenticationService authenticationService;
        private readonly IMessageRelay messageRelay;
        /// <summary>
        /// Starts true, so the header shows the network as available until the first
        /// NetworkChangedMessage arrives.
        /// </summary>
        private bool networkAvailable = true;

        public HeaderViewModel(IAuthenticationService authenticationService, IMessageRelay messageRelay)
        {
            this.authenticationService = authenticationService;
            this.messageRelay = messageRelay;
            this.messageRelay.Subscribe<LoginMessage>(_ =>
                RaisePropertyChanged(() => CompanyName)
            );

            this.messageRelay.Subscribe<NetworkChangedMessage>(async msg => 
                await InvokeOnUIThread(() => NetworkAvailable = msg.NetworkAvailable)
            );
        }

        public string CompanyName 
        { 
            // Null when no user is signed in or the user has no company name.
            get { return authenticationService.CurrentUser?.CompanyName?.ToUpper(); }
        }

        public bool NetworkAvailable
        {
            get { return networkAvailable; }
            set { Set(ref networkAvailable, value); }
        }
    }
}

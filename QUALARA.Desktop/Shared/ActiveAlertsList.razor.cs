/*
 * Opens help popups for the incoming and outgoing sections of the active alerts list. It publishes
 * a ShowPopupMessage on the shared message relay and leaves display to whichever component
 * subscribes.
 */
using QUALARA.Core.Interfaces;
using QUALARA.Core.Models.Messages;
using QUALARA.Core.ViewModels;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;

namespace QUALARA.Desktop.Shared
{
    public partial class ActiveAlertsList : ViewModelComponent<ActiveAlertsViewModel>
    {
        [Inject] private IMessageRelay MessageRelay { get; set; }

        private void GetHelpIncoming()
        {
            // nameof yields the member name as a string, here IncomingAlertsHelp, so renaming the
            // key keeps this in sync at compile time.
            MessageRelay.Publish(new ShowPopupMessage
            {
                Title = "Incoming alerts",
                ContentKey = nameof(ContentKeys.IncomingAlertsHelp)
            });
        }

        private void GetHelpOutgoing()
        {
            MessageRelay.Publish(new ShowPopupMessage
            {
                Title = "Outgoing alerts",
                ContentKey = nameof(ContentKeys.OutgoingAlertsHelp)
            });
        }
    }
}

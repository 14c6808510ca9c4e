/*
 * Keeps the footer text in step with relay messages. A FooterMessage sets an upper-cased text, or
 * a fixed default when its content is null or whitespace, and a LogoutMessage clears it to null.
 */
using System.Linq.Expressions;
using QUALARA.Core.Interfaces;
using QUALARA.Core.ViewModels.Base;
using QUALARA.Core.Models.Messages;

namespace QUALARA.Core.ViewModels
{
    public class FooterViewModel : ViewModelBase
    {
        private readonly IMessageRelay messageRelay;

        public FooterViewModel(IMessageRelay messageRelay)
        {
            this.messageRelay = messageRelay;
            this.messageRelay.Subscribe<FooterMessage>(async m =>
            {
                if (!string.IsNullOrWhiteSpace(m.Content))
                    FooterMessage = m.Content.ToUpper();
                else
                    FooterMessage = "WE CARE ABOUT YOU";

                // FooterMessage is a plain auto-property, so bindings learn of the new text only
                // through this explicit notification, raised on the UI thread.
                await InvokeOnUIThread(() => RaisePropertyChanged(() => FooterMessage));
            });

            this.messageRelay.Subscribe<LogoutMessage>(_ =>
            {
                FooterMessage = null;
                RaisePropertyChanged(() => FooterMessage);
            });
        }

        public string FooterMessage { get; set; }
    }
}

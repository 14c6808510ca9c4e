/*
 * Shows and hides the chat panel in response to relay messages. A ShowDelayMessage sets
 * preventChat, which suppresses ShowChatMessages coming from notifications until an
 * AlertCanceledMessage or a non-notification ShowChatMessage clears it. HideChatMessage and
 * LogoutMessage hide the panel.
 */
using System.Linq.Expressions;
using QUALARA.Core.Interfaces;
using QUALARA.Core.ViewModels.Base;
using QUALARA.Core.Models.Messages;


namespace QUALARA.Core.ViewModels
{
    public class MainViewModel : ViewModelBase
    {
        private readonly IMessageRelay messageRelay;
        
        public MainViewModel(IMessageRelay messageRelay)
        {
            this.messageRelay = messageRelay;

            this.messageRelay.Subscribe<ShowChatMessage>(async msg =>
            {
                // A request that did not come from a notification clears the block first, so it is
                // always shown and also lets later notification requests through again.
                if (!msg.FromNotification) 
                    preventChat = false;
                
                if (preventChat) 
                    return;

                await InvokeOnUIThread(() => ShowChat = true);
            });

            this.messageRelay.Subscribe<AlertCanceledMessage>(_ => preventChat = false);
            this.messageRelay.Subscribe<ShowDelayMessage>(_ => preventChat = true);

            this.messageRelay.Subscribe<HideChatMessage>(async _ =>
            {
                await InvokeOnUIThread(() => ShowChat = false);
            });

            this.messageRelay.Subscribe<LogoutMessage>(async _ =>
            {
                await InvokeOnUIThread(() => ShowChat = false);
            });
        }

        private bool showChat = false;
        private bool preventChat = false;

        public bool ShowChat
        {
            get { return showChat; }
            set { Set(ref showChat, value); }
        }
    }
}

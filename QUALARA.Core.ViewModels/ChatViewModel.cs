/*
 * Backs a chat panel for one active alert. Initialize looks the alert up in the alert service by
 * id, copies its attachments and custom responses, and splits its chat history into user messages
 * and system notifications. Relay subscriptions keep this state current: incoming ChatMessage
 * items for the shown alert are added one at a time on the UI thread, changes to the alert list
 * reload or hide the panel, and HideChatMessage clears the tracked id. Commands pass user actions
 * (text, files, fixed replies, ending the alert, maps, links) on to the API client and other
 * services, and they read Current, so they depend on Initialize having found an alert.
 */
using QUALARA.Core.Interfaces;
using QUALARA.Core.Models;
using System.Collections.ObjectModel;
using System.Linq;
using QUALARA.Core.ViewModels.Base;
using System;
using System.Threading.Tasks;
using QUALARA.Core.Models.Messages;
using QUALARA.Core.Models.DTO;
using System.Threading;

namespace QUALARA.Core.ViewModels
{
    public class ChatViewModel : ViewModelBase
    {
        public ActiveAlert Current { get; set; }

        public ObservableCollection<ChatMessage> ChatMessages { get; set; } = new ObservableCollection<ChatMessage>();
        public ObservableCollection<ChatMessage> SystemNotificationMessages { get; set; } = new ObservableCollection<ChatMessage>();
        public ObservableCollection<AlertAttachment> Attachments { get; } = new ObservableCollection<AlertAttachment>();
        public ObservableCollection<AlertCustomResponse> CustomResponses { get; } = new ObservableCollection<AlertCustomResponse>();

        /// <summary>
        /// A single slot makes OnChatMessage handle messages one after another, so two arrivals at
        /// once are checked for duplicates and added in turn.
        /// </summary>
        private readonly SemaphoreSlim chatSemaphore = new SemaphoreSlim(1, 1);
        private readonly IMessageRelay messageRelay;
        private readonly IAlertService alertService;
        private readonly IApiClient apiClient;
        private readonly IFileDownloader fileDownloader;
        private readonly IFilePicker filePicker;
        private readonly IMapLauncher mapLauncher;
        private readonly IAuthenticationService authenticationService;
        /// <summary>
        /// Holds the id last passed to Initialize even when no alert was found for it; zero means
        /// no chat is tracked, which the HideChatMessage handler restores.
        /// </summary>
        private int currentAlertId;
        private string newMessage;

        public ChatViewModel(
            IMessageRelay messageRelay,
            IAlertService alertService,
            IApiClient apiClient,
            IFileDownloader fileDownloader,
            IFilePicker filePicker,
            IMapLauncher mapLauncher,
            IAuthenticationService authenticationService)
        {
            this.messageRelay = messageRelay;
            this.alertService = alertService;
            this.apiClient = apiClient;
            this.fileDownloader = fileDownloader;
            this.filePicker = filePicker;
            this.mapLauncher = mapLauncher;
            this.authenticationService = authenticationService;

            if (!IsMobile)
            {
                messageRelay.Subscribe<ShowChatMessage>(async (msg) => await InvokeOnUIThread(() => Initialize(msg.Id)));
            }

            messageRelay.Subscribe<ChatMessage>(OnChatMessage);

            messageRelay.Subscribe<AlertEndedMessage>((msg) =>
            {
                // With no alert loaded, Current?.Id is null and never equals the payload, so
                // nothing is hidden.
                if (Current?.Id == msg.Payload)
                    messageRelay.Publish(new HideChatMessage());
            });

            messageRelay.Subscribe<AlertsChangedMessage>(async (msg) =>
            {
                // Runs only when a chat is tracked. If the alert has left ActiveAlerts the panel
                // is hidden, and if the alert found does not equal Current the panel is reloaded
                // from it.
                if (msg.Active && currentAlertId != 0)
                {
                    var current = alertService.ActiveAlerts.FirstOrDefault(x => x.Id == currentAlertId);
                    if (current == null)
                        messageRelay.Publish(new HideChatMessage());
                    else if (current != Current)
                        await InvokeOnUIThread(() => Initialize(current.Id));
                }
            });

            messageRelay.Subscribe<HideChatMessage>((_) => currentAlertId = 0);

            SendMessage = new Command(async () =>
            {
                if (string.IsNullOrWhiteSpace(NewMessage))
                    return;

                // The box is cleared before the await, so the input empties at once and a second
                // press finds blank text and returns.
                string msg = NewMessage;
                NewMessage = null;

                await apiClient.SendChatMessage(Current.Id, msg);
            });

            EndAlert = new Command(async () => await alertService.LowerAlert(Current.Id));

            Respond = new Command(async () => await apiClient.SendChatMessage(Current.Id, "I am responding to this alert."));

            CannotRespond = new Command(async () => await apiClient.SendChatMessage(Current.Id, "I cannot respond to this alert."));

            DownloadFile = new Command<string>(async (file) => await fileDownloader.DownloadFile(file));

            OpenUrl = new Command<AlertAttachment>(att =>
            {
                messageRelay.Publish(new OpenUrlMessage()
                {
                    Url = att.Url,
                    IsWebPanel = false
                });
                return Task.CompletedTask;
            });

            SendFile = new Command(async () =>
            {
                var (stream, filename, large) = await filePicker.PickFile();

                // An oversized pick is refused with a popup, and its stream is disposed here
                // because it is never passed to SendChatFile.
                if (large)
                {
                    messageRelay.Publish(new PopupMessage()
                    {
                        Title = "File too large",
                        Content = "Maximum allowed file size is 6 MB"
                    });
                    stream.Dispose();
                    return;
                }    

                // A null stream means nothing was picked, so nothing is sent.
                if (stream != null)
                    await apiClient.SendChatFile(Current.Id, stream, filename);
            });

            OpenMap = new Command(async () =>
            {
                if (!HasLocation)
                    return;

                // Any error from the map launcher is swallowed, which leaves the panel as it was.
                try
                {
                    await mapLauncher.LaunchMap(Current.Latitude.Value, Current.Longitude.Value);
                }
                catch
                {
                }
            });
        }

        /// <summary>
        /// Falls back to 0 when there is no current user.
        /// </summary>
        public int PermissionLevel => authenticationService.CurrentUser?.PermissionLevel ?? 0;

        public bool CanEnd => alertService.UserCanLowerAlert(Current, PermissionLevel);

        public bool HasAttachments => Attachments.Any();

        /// <summary>
        /// Both coordinates are required, because OpenMap reads .Value on each of them once this
        /// check passes.
        /// </summary>
        public bool HasLocation => Current?.Longitude != null && Current?.Latitude != null;

        public string NewMessage
        {
            get => newMessage;
            set => Set(ref newMessage, value);
        }

        public Command SendMessage { get; }

        public Command EndAlert { get; }

        public Command Respond { get; }

        public Command CannotRespond { get; }

        public Command<AlertAttachment> OpenUrl { get; }

        public Command<string> DownloadFile { get; }

        public Command SendFile { get; }

        public Command OpenMap { get; }

        public void Initialize(int alertId)
        {
            // The id is stored before the lookup, so a later AlertsChangedMessage can load the
            // alert once it shows up in ActiveAlerts, or hide the panel.
            currentAlertId = alertId;
            Current = alertService.ActiveAlerts.FirstOrDefault(x => x.Id == alertId);

            // On a miss, the attachments, responses and messages from the previous alert stay as
            // they were.
            if (Current == null)
                return;

            Attachments.Clear();
            // A null list on the alert is treated as empty.
            foreach (var att in Current.Alert.Attachments ?? Enumerable.Empty<AlertAttachment>())
                Attachments.Add(att);

            CustomResponses.Clear();
            foreach (var response in Current.Alert.AlertCustomResponses ?? Enumerable.Empty<AlertCustomResponse>())
                CustomResponses.Add(response);

            // Notifications are raised only after both collections are refilled. CanEnd depends on
            // both Current and PermissionLevel.
            RaisePropertyChanged(() => Current);
            RaisePropertyChanged(() => HasAttachments);
            RaisePropertyChanged(() => HasLocation);
            RaisePropertyChanged(() => CanEnd);

            messageRelay.Publish(LogMessage.Info("CanEnd flag is set on: " + CanEnd));

            NewMessage = null;

            if (Current == null)
                return;

            // New collection instances replace the old ones, so the property itself has to be
            // announced. For example, a chat of three entries with one system notification gives
            // two here and one below.
            ChatMessages = new ObservableCollection<ChatMessage>(
                   Current.Chat.Where(x => !x.Payload.IsSystemNotification));
            RaisePropertyChanged(() => ChatMessages);

            SystemNotificationMessages = new ObservableCollection<ChatMessage>(
                   Current.Chat.Where(x => x.Payload.IsSystemNotification));
            RaisePropertyChanged(() => SystemNotificationMessages);


            if (!IsMobile)
            {
                // On desktop this publishes a blank ChatMessage after 100 ms, away from the
                // calling thread. It reaches the relay's ChatMessage subscribers the same way a
                // real incoming message does.
                Task.Run(async () =>
                {
                    await Task.Delay(100);
                    messageRelay.Publish(new ChatMessage() { Payload = new ChatMessagePayload() });
                });
            }
        }

        /// <summary>
        /// A custom response is sent as an ordinary chat message on the current alert.
        /// </summary>
        public async Task SendCustomResponse(string text)
        {
            await apiClient.SendChatMessage(Current.Id, text);
        }

        /// <summary>
        /// Duplicates are detected by payload id across both lists. For example, if a message with
        /// id 7 is already in ChatMessages, a repeat with id 7 is dropped even when it is flagged
        /// as a system notification. Both collections are bound to the view, so this runs on the UI
        /// thread.
        /// </summary>
        private void AddMessage(ChatMessage item)
        {
            if (SystemNotificationMessages.Any(x => x.Payload.Id == item.Payload.Id) ||
                ChatMessages.Any(x => x.Payload.Id == item.Payload.Id))
                return;

            if (item.Payload.IsSystemNotification)
                SystemNotificationMessages.Add(item);
            else
                ChatMessages.Add(item);
        }

        /// <summary>
        /// An async void relay handler. Messages for other alerts are ignored, and any exception is
        /// caught and dropped, so none can escape the method.
        /// </summary>
        private async void OnChatMessage(ChatMessage msg)
        {
            try
            {
                if (msg.Payload.AlertId == Current.Id)
                {
                    await chatSemaphore.WaitAsync();
                    try
                    {
                        await InvokeOnUIThread(() =>
                        {
                            AddMessage(msg);

                            // On desktop both collections are announced after every add, not only
                            // the one that changed.
                            if (!IsMobile)
                            {
                                RaisePropertyChanged(() => ChatMessages);
                                RaisePropertyChanged(() => SystemNotificationMessages);
                            }
                        });
                    }
                    finally
                    {
                        // Released once this one is added and announced, or has failed, so the
                        // next message always gets its turn.
                        chatSemaphore.Release();
                    }
                }    
            }
            catch
            {
            }
        }
    }
}

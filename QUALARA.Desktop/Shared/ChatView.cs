/*
 * Shows the alert chosen in VM.Current: a header with the alert's icon, name, raise time, raising
 * user and location, an optional End alert button, an attachment list that can be toggled open,
 * and two tabs that switch between the ChatMessages and NotificationMessages child components.
 * When VM.Current is null only the empty wrapper is rendered. The showChatContainer and
 * showAttachments flags are held by this component alone. Each ChatMessage published on
 * MessageRelay triggers a JS scroll of the "chatMessages" element that ChatMessages renders.
 */
using Microsoft.JSInterop;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using QUALARA.Core.ViewModels;
using QUALARA.Core.Interfaces;
using QUALARA.Core.Models.Messages;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using System.Linq;
using System.IO;

namespace QUALARA.Desktop.Shared
{
    public class ChatView : ViewModelComponent<ChatViewModel> {

        [Inject] private IJSRuntime JSRuntime { get; set; }
        [Inject] private IApiClient ApiClient { get; set; }
        [Inject] private IMessageRelay MessageRelay { get; set; }

        /// <summary>
        /// Invoked by the "Go back to the list" link; the parent decides what hiding means.
        /// </summary>
        [Parameter]
        public EventCallback OnHide { get; set; }

        /// <summary>
        /// The chat tab is selected when the component first appears.
        /// </summary>
        bool showChatContainer = true;
        bool showAttachments = false;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "chatView");
            if (VM.Current != null)
            {
                var current = VM.Current;

                builder.OpenElement(2, "div");
                builder.AddAttribute(3, "class", "chatViewAlertInfo");

                builder.OpenElement(4, "p");
                builder.AddAttribute(5, "class", "backButton heavier");
                builder.AddAttribute(6, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnHide));
                builder.AddContent(7, "<< Go back to the list");
                builder.CloseElement();

                builder.AddMarkupContent(8, " ");
                builder.OpenElement(9, "img");
                builder.AddAttribute(10, "class", "chatViewIcon");
                // The null-conditional chain yields null instead of throwing when the alert has no
                // ButtonSettings or Icon.
                builder.AddAttribute(11, "src", current.Alert.ButtonSettings?.Icon?.Icon);
                builder.CloseElement();

                builder.AddMarkupContent(12, " ");
                builder.OpenElement(13, "span");
                builder.AddAttribute(14, "class", "chatViewAlertName");
                builder.AddContent(15, current.Alert.Name);
                builder.CloseElement();

                // The End alert button is shown only when VM.CanEnd is true. CommandButton runs
                // VM.EndAlert, and its OnButtonClicked also calls the JS hook in
                // OnAlertEndedClicked.
                if (VM.CanEnd)
                {
                    builder.OpenComponent<CommandButton>(16);
                    builder.AddAttribute(17, "Text", "End alert");
                    builder.AddAttribute(18, "Command", VM.EndAlert);
                    builder.AddAttribute(19, "CssClass", "btnOutline");
                    builder.AddAttribute(20, "OnButtonClicked", EventCallback.Factory.Create(this, OnAlertEndedClicked));
                    builder.CloseComponent();
                }

                builder.AddMarkupContent(21, "<div class=\"separator\"></div> ");
                builder.OpenElement(22, "div");
                builder.AddAttribute(23, "class", "chatViewAlertInfoTableWrapper");
                // ShowAttachments scrolls this element by its id once the list is open.
                builder.AddAttribute(24, "id", "chatInfoWrapper");

                builder.OpenElement(25, "div");
                builder.AddAttribute(26, "class", "chatViewAlertInfoTable");
                if (VM.HasLocation)
                {
                    builder.OpenComponent<CommandButton>(27);
                    builder.AddAttribute(28, "Text", "Open map");
                    builder.AddAttribute(29, "Command", VM.OpenMap);
                    builder.AddAttribute(30, "CssClass", "btnOutline openMapButton");
                    builder.CloseComponent();
                }
                builder.AddMarkupContent(31, "<p class=\"heavier\">Alert details:</p> <img src=\"./media/calendar.svg\"> ");
                builder.OpenElement(32, "span");
                builder.AddContent(33, current.RaisedAt.ToLocalTime().ToShortDateString());
                builder.CloseElement();
                builder.AddMarkupContent(34, " <img src=\"./media/clock.svg\"> ");
                builder.OpenElement(35, "span");
                builder.AddContent(36, current.RaisedAt.ToLocalTime().ToShortTimeString());
                builder.CloseElement();
                builder.AddMarkupContent(37, " <img src=\"./media/user.svg\"> ");
                builder.OpenElement(38, "span");
                builder.AddContent(39, current.RaisingUser);
                builder.CloseElement();
                builder.AddMarkupContent(40, " <img src=\"./media/pin.svg\"> ");
                builder.OpenElement(41, "span");
                builder.AddContent(42, current.Location);
                builder.CloseElement();
                builder.CloseElement();

                // The list is rendered only while showAttachments is true. That flag is set by
                // ShowAttachments, which is reached from a toggle that is rendered only when
                // attachments exist.
                if (showAttachments)
                {
                    builder.OpenElement(43, "div");
                    builder.AddAttribute(44, "class", "attachments");
                    builder.AddMarkupContent(45, "<div class=\"attachmentsBorder\"></div> ");
                    builder.OpenElement(46, "div");
                    builder.AddAttribute(47, "class", "attachmentsList");
                    foreach (var att in current.Alert.Attachments)
                    {
                        builder.OpenElement(48, "div");
                        builder.AddAttribute(49, "class", "attachmentItem");
                        builder.AddMarkupContent(50, "<img src=\"./media/download.svg\"> ");
                        builder.OpenElement(51, "span");
                        builder.AddContent(52, att.Description);
                        builder.CloseElement();
                        // URL attachments open through the view model's OpenUrl command with the
                        // attachment itself; any other attachment becomes a plain download link to
                        // att.File.
                        if (att.IsUrl)
                        {
                            builder.OpenElement(53, "a");
                            builder.AddAttribute(54, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => VM.OpenUrl.Execute(att)));
                            builder.AddContent(55, "Open");
                            builder.CloseElement();
                        }
                        else
                        {
                            builder.OpenElement(56, "a");
                            builder.AddAttribute(57, "href", att.File);
                            builder.AddAttribute(58, "download");
                            builder.AddContent(59, "Download");
                            builder.CloseElement();
                        }
                        builder.CloseElement();
                    }
                    builder.CloseElement();
                    builder.CloseElement();
                }
                builder.CloseElement();

                // The toggle is hidden when the alert, its attachment list or any attachment is
                // missing; the chain returns null in that case, and null == true is false.
                if (VM.Current?.Alert?.Attachments?.Any() == true)
                {
                    if (showAttachments)
                    {
                        builder.OpenElement(60, "a");
                        builder.AddAttribute(61, "class", "attachmentsToggle");
                        // Hiding only clears the flag; Blazor re-renders after the event callback
                        // completes.
                        builder.AddAttribute(62, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => showAttachments = false));
                        builder.AddContent(63, "Hide attachments");
                        builder.CloseElement();
                    }
                    else
                    {
                        builder.OpenElement(64, "a");
                        builder.AddAttribute(65, "class", "attachmentsToggle");
                        builder.AddAttribute(66, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ShowAttachments));
                        builder.AddContent(67, "Show attachments (");
                        // Shows the count, for example "Show attachments (3)" for three
                        // attachments.
                        builder.AddContent(68, VM.Current.Alert.Attachments.Count());
                        builder.AddContent(69, ")");
                        builder.CloseElement();
                    }
                }
                builder.CloseElement();

                builder.AddMarkupContent(70, " ");
                builder.OpenElement(71, "div");
                builder.AddAttribute(72, "class", "chatViewHeader");
                builder.OpenElement(73, "div");
                builder.AddAttribute(74, "class", "headerButtons");

                builder.OpenElement(75, "button");
                // The class is built by concatenation, so the result is "btnOutline selected" or
                // "btnOutline " with a trailing space.
                builder.AddAttribute(76, "class", "btnOutline " + (showChatContainer ? "selected" : null));
                builder.AddAttribute(77, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ShowChatMessages));
                builder.AddContent(78, "Alert chat");
                builder.CloseElement();

                builder.AddMarkupContent(79, " ");
                builder.OpenElement(80, "button");
                builder.AddAttribute(81, "class", "btnOutline " + (showChatContainer ? null : "selected"));
                // Switching to system messages only clears the flag; returning to the chat also
                // scrolls, in ShowChatMessages.
                builder.AddAttribute(82, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => showChatContainer = false));
                builder.AddContent(83, "System messages");
                builder.CloseElement();

                builder.CloseElement();
                builder.CloseElement();

                builder.AddMarkupContent(84, " ");
                builder.OpenElement(85, "div");
                builder.AddAttribute(86, "class", "chatViewContent");
                // Only one of the two child components is in the tree at a time. Switching tabs
                // removes one and creates the other again from scratch.
                if (showChatContainer)
                {
                    builder.OpenComponent<ChatMessages>(87);
                    builder.CloseComponent();
                }
                else
                {
                    builder.OpenComponent<NotificationMessages>(88);
                    builder.CloseComponent();
                }
                builder.CloseElement();
            }
            builder.CloseElement();
        }

        protected override void OnInitialized()
        {
            base.OnInitialized();

            // Every ChatMessage published on the relay scrolls the message list to the end,
            // whichever tab is open. Errors from that scroll are swallowed in ScrollToEnd.
            MessageRelay.Subscribe<ChatMessage>(async message =>
            {
                await ScrollToEnd();
            });   
        }

        /// <summary>
        /// StateHasChanged renders the list, and the 50 ms wait gives the DOM time to show it
        /// before chatInfoWrapper is scrolled to the end.
        /// </summary>
        private async Task ShowAttachments()
        {
            showAttachments = true;
            StateHasChanged();
            await Task.Delay(50);
            await JSRuntime.InvokeVoidAsync("scrollToEnd", "chatInfoWrapper");
        }
        /// <summary>
        /// Any exception from the JS call is swallowed, for example when the "chatMessages" element
        /// is not present because the system messages tab is showing.
        /// </summary>
        private async Task ScrollToEnd()
        {
            try
            {
                await JSRuntime.InvokeVoidAsync("scrollToEnd", "chatMessages");
            }
            catch {  }
        }
        /// <summary>
        /// Leaves at once if the chat tab is already showing. Otherwise the awaited delay lets
        /// Blazor re-render with ChatMessages mounted before the scroll, because an async event
        /// handler gets a render at its first await.
        /// </summary>
        private async Task ShowChatMessages()
        {
            if (showChatContainer)
            {
                return;
            }            

            showChatContainer = true;

            await Task.Delay(5);

            await ScrollToEnd();
        }

        /// <summary>
        /// Tells the page through JS that the alert was ended from this view.
        /// </summary>
        private async Task OnAlertEndedClicked()
        {
            await JSRuntime.InvokeVoidAsync("alertEndedFromChatView");
        }
    }
}

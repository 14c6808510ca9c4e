/*
 * Lists the chat view model's system notification messages. Each one shows its text, an optional
 * Open map link, the participant's name and a creation stamp in local time. Every render rebuilds
 * the list from VM.SystemNotificationMessages, and the component keeps no state of its own.
 */
using QUALARA.Core.ViewModels;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;

namespace QUALARA.Desktop.Shared
{
    public class NotificationMessages : ViewModelComponent<ChatViewModel>
    {
        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            __builder.OpenElement(0, "div");
            __builder.AddAttribute(1, "class", "chatViewMessagesWrapper");
            __builder.OpenElement(2, "div");
            __builder.AddAttribute(3, "class", "chatViewMessages");
            __builder.AddAttribute(4, "id", "chatMessages");
            // The sequence numbers inside the loop are the same for every message, as Blazor
            // expects for repeated content from one source position.
            foreach (var m in VM.SystemNotificationMessages)
            {
                __builder.OpenElement(5, "div");
                __builder.AddAttribute(6, "class", "message system");
                __builder.OpenElement(7, "div");
                __builder.AddAttribute(8, "class", "messageContent");
                __builder.OpenElement(9, "p");
                __builder.AddContent(10, m.Payload.Text);
                __builder.CloseElement();
                // The link appears only for messages that carry a latitude, and every link runs
                // the same VM.OpenMap command.
                if (m.Payload.Latitude.HasValue)
                {
                    __builder.OpenElement(11, "a");
                    __builder.AddAttribute(12, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => VM.OpenMap.ExecuteCommand()));
                    __builder.AddContent(13, "Open map");
                    __builder.CloseElement();
                }
                __builder.OpenElement(14, "div");
                __builder.AddAttribute(15, "class", "info");
                __builder.AddMarkupContent(16, "<img src=\"./media/notification.svg\">\r\n                        ");
                __builder.OpenElement(17, "span");
                __builder.AddContent(18, m.Payload.ParticipantFullName);
                __builder.CloseElement();
                __builder.AddMarkupContent(19, "\r\n                        ");
                __builder.OpenElement(20, "span");
                // The date is omitted for messages from today, in local time like the display.
                __builder.AddContent(21, m.Payload.CreatedAt.ToLocalTime().Date == System.DateTime.Today ? null : m.Payload.CreatedAt.ToLocalTime().ToShortDateString());
                __builder.AddMarkupContent(22, "\r\n                            ");
                // The time is always shown. For a message from yesterday at 14:05 the span reads
                // the short date and then 14:05, while one from today shows only 14:05, because
                // null content renders nothing.
                __builder.AddContent(23, m.Payload.CreatedAt.ToLocalTime().ToShortTimeString());
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.CloseElement();
            }
            __builder.CloseElement();
            __builder.CloseElement();
        }
    }
}

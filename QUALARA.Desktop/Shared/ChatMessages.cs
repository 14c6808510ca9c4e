/*
 * Renders the chat for the current alert from the view model: a list of messages, each styled by
 * its kind and showing text, instructions, media or a download link, followed by quick-response
 * buttons, a message box, a send button and a file picker. Everything is rebuilt from
 * VM.ChatMessages and VM.CustomResponses on each render, and clicks and keys are forwarded to the
 * view model's commands. Picked files are checked against a 6 MB limit, uploaded through ApiClient
 * for VM.Current, and any failure is reported as a PopupMessage through MessageRelay. The
 * "chatMessages" id set here is the element the parent view scrolls to the end.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using QUALARA.Core.Interfaces;
using QUALARA.Core.Models;
using QUALARA.Core.Models.Messages;
using QUALARA.Core.ViewModels;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace QUALARA.Desktop.Shared
{
    public class ChatMessages : ViewModelComponent<ChatViewModel>
    {
        [Inject] private IJSRuntime JSRuntime { get; set; }
        [Inject] private IApiClient ApiClient { get; set; }
        [Inject] private IMessageRelay MessageRelay { get; set; }
        InputFile? inputFile;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "chatViewMessagesWrapper");
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "chatViewMessages");
            builder.AddAttribute(4, "id", "chatMessages");
            // Messages are rendered in the order VM.ChatMessages holds them. Each iteration reuses
            // sequence numbers 5 to 46, because Blazor ties sequence numbers to source position
            // and matches the repeated elements by their order.
            foreach (var message in VM.ChatMessages)
            {
                var payload = message.Payload;

                builder.OpenElement(5, "div");
                builder.AddAttribute(6, "class", "message " + GetMessageClass(message));
                // Only non-system messages get a sender photo; system ones get a notification icon
                // in the info line further down.
                if (!payload.SentBySystem)
                {
                    builder.OpenComponent<UserPhoto>(7);
                    builder.AddAttribute(8, "PhotoUrl", payload.UserPhoto);
                    builder.CloseComponent();
                }

                builder.OpenElement(9, "div");
                builder.AddAttribute(10, "class", "messageContent");
                if (payload.IsText)
                {
                    // Instruction text is cast to MarkupString, so it is inserted as raw HTML,
                    // while the other text branches are HTML-encoded by AddContent.
                    if (payload.IsInstruction)
                    {
                        builder.AddMarkupContent(11, "<p class=\"message-header\">Instructions</p> ");
                        builder.OpenElement(12, "div");
                        builder.AddAttribute(13, "id", "dynamicHtmlContent");
                        builder.AddContent(14, (MarkupString)payload.Text);
                        builder.CloseElement();
                    }
                    else if (payload.IsE911)
                    {
                        builder.AddMarkupContent(15, "<p class=\"message-header\">Make 911 Call Manually</p> ");
                        builder.OpenElement(16, "p");
                        builder.AddContent(17, payload.Text);
                        builder.CloseElement();
                    }
                    else
                    {
                        builder.OpenElement(18, "p");
                        builder.AddContent(19, payload.Text);
                        builder.CloseElement();
                    }

                    // The map link appears only on text messages that carry a latitude. Clicking
                    // it runs the view model's OpenMap command.
                    if (payload.Latitude.HasValue)
                    {
                        builder.OpenElement(20, "a");
                        builder.AddAttribute(21, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => VM.OpenMap.ExecuteCommand()));
                        builder.AddContent(22, "Open map");
                        builder.CloseElement();
                    }
                }
                else
                {
                    builder.OpenElement(23, "p");
                    builder.AddAttribute(24, "class", "chatMedia");
                    if (payload.IsImage)
                    {
                        builder.OpenElement(25, "img");
                        builder.AddAttribute(26, "src", payload.File);
                        builder.CloseElement();
                    }
                    else if (payload.IsAudio)
                    {
                        builder.OpenElement(27, "audio");
                        builder.AddAttribute(28, "src", payload.File);
                        builder.AddAttribute(29, "controls");
                        builder.CloseElement();
                    }
                    else
                    {
                        builder.OpenElement(30, "span");
                        builder.AddContent(31, "Media content in this message: ");
                        // Only the last path segment is shown as the name; for example
                        // "files/a/report.pdf" shows "report.pdf". A value without '/' is shown
                        // whole.
                        builder.AddContent(32, payload.File.Split('/').LastOrDefault());
                        builder.CloseElement();
                    }

                    // The Download link sits inside the chatMedia paragraph, which the second
                    // CloseElement below closes.
                    builder.OpenElement(33, "a");
                    builder.AddAttribute(34, "href", payload.File);
                    builder.AddAttribute(35, "download");
                    builder.AddContent(36, "Download");
                    builder.CloseElement();
                    builder.CloseElement();
                }

                builder.OpenElement(37, "div");
                builder.AddAttribute(38, "class", "info");
                if (payload.SentBySystem)
                {
                    builder.AddMarkupContent(39, "<img src=\"./media/notification.svg\">");
                }
                builder.OpenElement(40, "span");
                // Incoming messages show the participant's full name; all others are labelled
                // "You".
                builder.AddContent(41, payload.IsIncoming ? payload.ParticipantFullName : "You");
                builder.CloseElement();
                builder.AddMarkupContent(42, " ");
                builder.OpenElement(43, "span");
                // The date appears only when the message's local date is not today. A message from
                // yesterday shows date and time; one from today shows the time alone.
                builder.AddContent(44, payload.CreatedAt.ToLocalTime().Date != DateTime.Today
                    ? payload.CreatedAt.ToLocalTime().ToShortDateString()
                    : null);
                builder.AddMarkupContent(45, " ");
                builder.AddContent(46, payload.CreatedAt.ToLocalTime().ToShortTimeString());
                builder.CloseElement();
                builder.CloseElement();

                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();

            builder.AddMarkupContent(47, " ");
            builder.OpenElement(48, "div");
            builder.AddAttribute(49, "class", "chatViewControls");

            builder.OpenElement(50, "div");
            builder.AddAttribute(51, "class", "quickResponseContainer");
            builder.OpenElement(52, "div");
            builder.AddAttribute(53, "class", "quickResponses");

            builder.OpenElement(54, "div");
            builder.AddAttribute(55, "class", "quickResponse");
            // The two fixed quick responses run the Respond and CannotRespond commands; the text
            // they send is decided in the view model.
            builder.AddAttribute(56, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => VM.Respond.ExecuteCommand()));
            builder.AddMarkupContent(57, " RESP ");
            builder.AddMarkupContent(58, "<div class=\"tooltip-wrapper\"><div class=\"tooltip\">I'm responding</div></div>");
            builder.CloseElement();

            builder.AddMarkupContent(59, " ");
            builder.OpenElement(60, "div");
            builder.AddAttribute(61, "class", "quickResponse");
            builder.AddAttribute(62, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => VM.CannotRespond.ExecuteCommand()));
            builder.AddMarkupContent(63, " NO RESP ");
            builder.AddMarkupContent(64, "<div class=\"tooltip-wrapper\"><div class=\"tooltip\">I cannot respond</div></div>");
            builder.CloseElement();

            // Adds one button per custom response, after the two fixed ones. Each lambda captures
            // its own iteration variable, so each button sends its own Text. Label is the visible
            // caption and Text is shown as the tooltip.
            foreach (var customResponse in VM.CustomResponses)
            {
                builder.OpenElement(65, "div");
                builder.AddAttribute(66, "class", "quickResponse");
                builder.AddAttribute(67, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => VM.SendCustomResponse(customResponse.Text)));
                builder.AddContent(68, customResponse.Label);
                builder.AddMarkupContent(69, " ");
                builder.OpenElement(70, "div");
                builder.AddAttribute(71, "class", "tooltip-wrapper");
                builder.OpenElement(72, "div");
                builder.AddAttribute(73, "class", "tooltip");
                builder.AddContent(74, customResponse.Text);
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }

            builder.CloseElement();
            builder.CloseElement();

            builder.AddMarkupContent(75, " ");
            builder.OpenElement(76, "div");
            builder.AddAttribute(77, "class", "textAreaContainer");
            builder.OpenElement(78, "textarea");
            builder.AddAttribute(79, "placeholder", "Write a message...");
            // Key-up is watched so that Enter can send the message; see OnKeyUp.
            builder.AddAttribute(80, "onkeyup", EventCallback.Factory.Create<KeyboardEventArgs>(this, OnKeyUp));
            // Together with the oninput binder and SetUpdatesAttributeName, this is a two-way
            // binding. Each input event writes the textarea content into VM.NewMessage, and the
            // value attribute is re-rendered from it, so clearing NewMessage in the view model
            // empties the box.
            builder.AddAttribute(81, "value", BindConverter.FormatValue(VM.NewMessage));
            builder.AddAttribute(82, "oninput", EventCallback.Factory.CreateBinder(this, (string value) => VM.NewMessage = value, VM.NewMessage));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.CloseElement();

            builder.AddMarkupContent(83, " ");
            builder.OpenElement(84, "div");
            builder.AddAttribute(85, "class", "roundButton chatViewSubmitButton");
            builder.AddAttribute(86, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => VM.SendMessage.ExecuteCommand()));
            builder.AddMarkupContent(87, "<img src=\"./media/send.svg\">");
            builder.CloseElement();

            builder.AddMarkupContent(88, " ");
            builder.OpenElement(89, "div");
            builder.AddAttribute(90, "class", "roundButton chatViewAttachButton");
            // The visible button clicks the file input through its DOM id, so this id string and
            // the "uploadFile" id given to InputFile must stay identical.
            builder.AddAttribute(91, "onclick", "document.getElementById('uploadFile').click()");
            builder.AddMarkupContent(92, "<img src=\"./media/attach.svg\"> ");
            builder.OpenComponent<InputFile>(93);
            builder.AddAttribute(94, "OnChange", EventCallback.Factory.Create<InputFileChangeEventArgs>(this, FileSelected));
            builder.AddAttribute(95, "id", "uploadFile");
            // Keeps a reference to the rendered InputFile component in inputFile.
            builder.AddComponentReferenceCapture(96, value => inputFile = (InputFile)value);
            builder.CloseComponent();
            builder.CloseElement();

            builder.CloseElement();
        }

        /// <summary>
        /// The JS function openLinksInExternalBrowser is called once, after the first render, when
        /// the DOM exists.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender)
            {
                await JSRuntime.InvokeVoidAsync("openLinksInExternalBrowser");
            }
        }

        /// <summary>
        /// The checks run in priority order, so a message flagged both E911 and incoming gets
        /// "e911". A message matching none of the flags gets "outgoing".
        /// </summary>
        private string GetMessageClass(ChatMessage message)
        {
            if(message.Payload.IsE911) return "e911";
            if(message.Payload.IsInstruction) return "instruction";
            if(message.Payload.IsSystemNotification) return "system";
            if(message.Payload.IsIncoming) return "incoming";

            return "outgoing";
        }

        /// <summary>
        /// Handles the InputFile change event. Oversized files are rejected before any stream is
        /// opened; otherwise the file is streamed to the API for the current chat.
        /// </summary>
        private async Task FileSelected(InputFileChangeEventArgs args)
        {
            //Validate file size first:
            if (args.File.Size > 6000000) //6 MB
            {
                // A file of 6,000,001 bytes or more is refused here with a popup, and nothing is
                // uploaded.
                MessageRelay.Publish(new PopupMessage
                {
                    Title = "File too large",
                    Content = "Maximum allowed file size is 6 MB"
                });

                return;
            }

            try
            {
                // The read limit matches the size check, so a file that passed the check is not
                // cut off by OpenReadStream. The using declaration disposes the stream when the
                // method ends.
                using var stream = args.File.OpenReadStream(6000000); //6 MB
                // Uploads into the alert held in VM.Current, using the picked file's own name.
                var response = await ApiClient.SendChatFile(VM.Current.Id, stream, args.File.Name);

                // A popup is shown when either flag on the response is true; when both are false
                // nothing is shown here.
                if (response.Error || response.Value)
                {
                    MessageRelay.Publish(new PopupMessage
                    {
                        Title = "File upload failed",
                        Content = "Something went wrong when uploading your file. Certain file extensions are not supported."
                    });
                }
            }
            catch (Exception ex)
            {
                // The exception is written to the console, and the user sees only the generic
                // popup below.
                Console.WriteLine(ex.ToString());
                MessageRelay.Publish(new PopupMessage
                {
                    Title = "File upload failed",
                    Content = "Something went wrong when uploading your file."
                });
            }
        }
        /// <summary>
        /// Plain Enter runs SendMessage. Shift+Enter is ignored here, so the textarea keeps its
        /// usual newline behaviour.
        /// </summary>
        private void OnKeyUp(KeyboardEventArgs e)
        {
            if(e.Key == "Enter" && !e.ShiftKey)
            {
                VM.SendMessage.ExecuteCommand();
            }
        }
    }
}

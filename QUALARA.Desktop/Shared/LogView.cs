/*
 * Shows every entry of the DesktopLogger's Log as a styled line and re-renders whenever a
 * LogMessage is published. The message itself is ignored, and the whole list is read again from
 * the logger.
 */
using QUALARA.Desktop.Services;
using Microsoft.AspNetCore.Components;
using System;
using QUALARA.Core.Interfaces;
using QUALARA.Core.Models.Messages;

namespace QUALARA.Desktop.Shared
{
    public class LogView : ComponentBase, IDisposable
    {
        [Inject]
        private IMessageRelay MessageRelay { get; set; }
        
        [Inject]
        private DesktopLogger Logger { get; set; }

        private IDisposable messageSubscription;

        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            __builder.OpenElement(0, "div");
            __builder.AddAttribute(1, "class", "logContent");
            foreach (var m in Logger.Log)
            {
                __builder.OpenElement(2, "div");
                // The level name in lower case becomes the CSS class, so each level can be styled
                // on its own.
                __builder.AddAttribute(3, "class", m.Level.ToString().ToLower());
                __builder.AddMarkupContent(4, "\r\n            [");
                __builder.AddContent(5, m.Timestamp);
                __builder.AddContent(6, "] [");
                __builder.AddContent(7, m.Level);
                __builder.AddContent(8, "] ");
                __builder.AddContent(9, m.Message);
                // Exception details go into a pre element so their line breaks are kept.
                if (m.ExceptionInfo != null)
                {
                    __builder.OpenElement(10, "pre");
                    __builder.AddContent(11, m.ExceptionInfo);
                    __builder.CloseElement();
                }
                __builder.CloseElement();
            }
            __builder.CloseElement();
        }
        protected override void OnInitialized()
        {
            base.OnInitialized();

            // InvokeAsync moves the re-render onto the component's dispatcher.
            messageSubscription = MessageRelay.Subscribe<LogMessage>(_ => InvokeAsync(StateHasChanged));
        }

        public void Dispose()
        {
            // Ending the subscription stops re-render requests for a component that has left the
            // tree.
            messageSubscription.Dispose();
        }
    }
}

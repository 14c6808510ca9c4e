/*
 * Renders the panel shown while an alert is pending, in one of three states taken from the view
 * model. An error shows its message and an Ok button. A "being raised" state shows a ripple
 * animation and an Ok button. Otherwise it counts down VM.Delay seconds beside a Cancel button.
 * Error is tested before CanLeave, so the error state wins when both are true. The Ok buttons bind
 * VM.Leave and Cancel binds VM.CancelAlert, so the view keeps no state of its own and only
 * reflects and forwards to the view model.
 */
using QUALARA.Core.ViewModels;

namespace QUALARA.Desktop.Shared
{
    public class AlertDelayView : ViewModelComponent<AlertDelayViewModel>
    {
 
        /// <summary>
        /// Sequence numbers are fixed per source position, and the renderer diffs one render
        /// against the next by them. Each branch has its own range (11–18, 19–24, 25–35), so a
        /// change of state replaces that branch's content instead of matching it against another
        /// branch.
        /// </summary>
        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            __builder.OpenElement(0, "div");
            __builder.AddAttribute(1, "class", "chatViewCancelWrapper");
            __builder.OpenElement(2, "div");
            __builder.AddAttribute(3, "class", "chatViewCancel");
            __builder.OpenElement(4, "img");
            __builder.AddAttribute(5, "class", "chatViewIcon");
            // Each step of the chain is null-conditional, so a missing alert, button settings or
            // icon leaves src null rather than failing at that step.
            __builder.AddAttribute(6, "src", VM.Alert?.ButtonSettings?.Icon?.Icon);
            __builder.CloseElement();
            __builder.AddMarkupContent(7, "\r\n        ");
            __builder.OpenElement(8, "span");
            __builder.AddAttribute(9, "class", "chatViewAlertName");
            __builder.AddContent(10, VM.Alert?.Name.ToUpper());
            __builder.CloseElement();
            if (VM.Error)
            {
                __builder.AddMarkupContent(11, "<span class=\"chatViewCancelTimerLabel\">An error has occurred</span>\r\n            ");
                __builder.OpenElement(12, "span");
                __builder.AddContent(13, VM.ErrorMessage);
                __builder.CloseElement();
                __builder.AddMarkupContent(14, "\r\n            ");
                __builder.OpenComponent<CommandButton>(15);
                __builder.AddAttribute(16, "Text", "Ok");
                __builder.AddAttribute(17, "Command", VM.Leave);
                __builder.AddAttribute(18, "CssClass", "btnOutline");
                __builder.CloseComponent();
            }
            else if (VM.CanLeave)
            {
                __builder.AddMarkupContent(19, "<span class=\"chatViewCancelTimerLabel\">Your alert is being raised</span>\r\n            ");
                __builder.AddMarkupContent(20, "<div class=\"lds-ripple\"><div></div><div></div></div>\r\n            ");
                __builder.OpenComponent<CommandButton>(21);
                __builder.AddAttribute(22, "Text", "Ok");
                __builder.AddAttribute(23, "Command", VM.Leave);
                __builder.AddAttribute(24, "CssClass", "btnOutline");
                __builder.CloseComponent();
            }
            else
            {
                __builder.AddMarkupContent(25, "<span class=\"chatViewCancelTimerLabel\">Alert will be raised in</span>\r\n            ");
                __builder.OpenElement(26, "span");
                __builder.AddAttribute(27, "class", "chatViewCancelTimer");
                __builder.AddContent(28, VM.Delay);
                __builder.AddContent(29, " ");
                // A Delay of exactly 1 reads "1 second"; 0, 2 or any other value reads "seconds",
                // e.g. "5 seconds".
                __builder.AddContent(30, VM.Delay != 1 ? "seconds" : "second");
                __builder.CloseElement();
                __builder.AddMarkupContent(31, "\r\n            ");
                __builder.OpenComponent<CommandButton>(32);
                __builder.AddAttribute(33, "Text", "Cancel");
                __builder.AddAttribute(34, "Command", VM.CancelAlert);
                __builder.AddAttribute(35, "CssClass", "btnOutline");
                __builder.CloseComponent();
            }
            // Closes the inner chatViewCancel div and then the outer wrapper, matching the two
            // OpenElement calls at the top.
            __builder.CloseElement();
            __builder.CloseElement();
        }
    }
}

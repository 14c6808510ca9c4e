/*
 * Renders one HTML button bound to a view-model Command. A click awaits the command's
 * ExecuteCommand and then the parent's OnButtonClicked callback, and the button is disabled
 * whenever CanExecute(null) returns false.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using System.Threading.Tasks;
using Command = QUALARA.Core.ViewModels.Base.Command;

namespace QUALARA.Desktop.Shared
{
    public class CommandButton : ComponentBase
    {
        [Parameter]
        public string Text { get; set; }

        [Parameter]
        public Command Command { get; set; }

        [Parameter]
        public string CssClass { get; set; }

        [Parameter]
        public string CssStyle { get; set; }

        [Parameter]
        public EventCallback OnButtonClicked { get; set; }

        private async Task HandleClick()
        {
            // The parent's callback runs only after the command's task completes; if the command
            // throws, the callback is skipped.
            await Command.ExecuteCommand();
            await OnButtonClicked.InvokeAsync();
        }

        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            __builder.OpenElement(0, "button");
            __builder.AddAttribute(1, "class", CssClass);
            __builder.AddAttribute(2, "style", CssStyle);
            __builder.AddAttribute(3, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleClick));
            // Command is read on every render, so it must be set. Because the click callback has
            // this component as its receiver, each click is followed by a re-render that
            // recomputes the disabled state, and Blazor leaves the attribute out when it is false.
            __builder.AddAttribute(4, "disabled", !Command.CanExecute(null));
            __builder.AddContent(5, Text);
            __builder.CloseElement();
        }
    }
}

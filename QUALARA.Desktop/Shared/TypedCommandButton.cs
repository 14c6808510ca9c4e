/*
 * Renders a button bound to a typed Command<T>. A click runs Execute with the Parameter value and
 * then awaits the parent's OnButtonClicked callback.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using System.Threading.Tasks;

namespace QUALARA.Desktop.Shared
{
    public class TypedCommandButton<T> : ComponentBase
    {
        [Parameter]
        public T Parameter { get; set; }

        [Parameter]
        public string Text { get; set; }

        [Parameter]
        public QUALARA.Core.ViewModels.Base.Command<T> Command { get; set; }

        [Parameter]
        public string CssClass { get; set; }

        [Parameter]
        public string CssStyle { get; set; }

        [Parameter]
        public EventCallback OnButtonClicked { get; set; }


        private async Task HandleClick()
        {
            // Execute is called synchronously, so the callback follows as soon as it returns.
            Command.Execute(Parameter);

            await OnButtonClicked.InvokeAsync();
        }

        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            __builder.OpenElement(0, "button");
            __builder.AddAttribute(1, "class", CssClass);
            __builder.AddAttribute(2, "style", CssStyle);
            // With this component as the callback's receiver, each click ends in a re-render that
            // recomputes the disabled attribute.
            __builder.AddAttribute(3, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleClick));
            __builder.AddAttribute(4, "disabled", !Command.CanExecute(null));
            __builder.AddContent(5, Text);
            __builder.CloseElement();
        }
    }
}

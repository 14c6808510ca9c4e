/*
 * Renders the footer with the view model's message and a red exclamation badge. The badge appears
 * when an ApiErrorMessage is published and disappears three seconds after the most recent one.
 */
using QUALARA.Core.Interfaces;
using QUALARA.Core.Models.Messages;
using QUALARA.Core.ViewModels;
using Microsoft.AspNetCore.Components;
using System;
using System.Threading.Tasks;

namespace QUALARA.Desktop.Shared
{
    public class Footer : ViewModelComponent<FooterViewModel>
    {
        [Inject]
        private IMessageRelay MessageRelay { get; set; }
        
        /// <summary>
        /// apiErrors counts the errors received and is never reset. Each handler compares its own
        /// number with it to tell whether a newer error has arrived.
        /// </summary>
        private bool apiError = false;
        private int apiErrors;

        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            __builder.OpenElement(0, "div");
            __builder.AddAttribute(1, "class", "footer");
            __builder.AddMarkupContent(2, "<div></div>\r\n    ");
            __builder.OpenElement(3, "span");
            __builder.AddAttribute(4, "class", "message");
            __builder.AddContent(5, VM.FooterMessage);
            __builder.CloseElement();
            if (apiError)
            {
                __builder.AddMarkupContent(6, "<div style=\"height: 20px; width: 20px; background-color: #f5222d; color: white; border-radius: 50%; font-size: 14px; display: flex; justify-content: center;\">!</div>");
            }
            else
            {
                // An empty 20px box takes the badge's place, so the footer keeps the same layout
                // either way.
                __builder.AddMarkupContent(7, "<div style=\"width: 20px;\"></div>");
            }
            __builder.CloseElement();
        }
        protected override void OnInitialized()
        {
            base.OnInitialized();
            
            MessageRelay.Subscribe<ApiErrorMessage>(async _ => await InvokeAsync(async () => 
            { 
                apiError = true;
                // Example: errors at 0s and 2s get numbers 1 and 2. The first delay ends at 3s and
                // sees 2, so the badge stays until the second delay clears it at 5s.
                var error = ++apiErrors;
                StateHasChanged();
                // Only the latest error's delay clears the badge, three seconds after it.
                await Task.Delay(3000);
                if (error == apiErrors) apiError = false;
                StateHasChanged();
            }));
        }
    }
}

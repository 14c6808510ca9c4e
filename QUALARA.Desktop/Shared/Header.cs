/*
 * Renders the top bar: the logo, the view model's CompanyName, a network-unavailable banner while
 * VM.NetworkAvailable is false, and a wrapper that holds the UserView and BluetoothIcon
 * components.
 */
using QUALARA.Core.ViewModels;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;

namespace QUALARA.Desktop.Shared
{
    public class Header : ViewModelComponent<HeaderViewModel>
    {
        [Inject]
        private IJSRuntime JS { get; set; }

        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            __builder.OpenElement(0, "div");
            __builder.AddAttribute(1, "class", "header");
            __builder.OpenElement(2, "div");
            __builder.AddAttribute(3, "class", "headerLogos");
            __builder.AddMarkupContent(4, "<img src=\"./media/QUALARA_Logo.png\">\r\n        ");
            __builder.OpenElement(5, "span");
            __builder.AddContent(6, VM.CompanyName);
            __builder.CloseElement();
            __builder.CloseElement();
            // The banner sits between the logos and the user wrapper, and it is added or removed
            // on each render as NetworkAvailable changes.
            if (!VM.NetworkAvailable)
            {
                __builder.AddMarkupContent(7, "<div class=\"networkUnavailableMessage\"><span>Network unavailable</span></div>");
            }
            __builder.OpenElement(8, "div");
            __builder.AddAttribute(9, "class", "userWrapper");
            // UserView and BluetoothIcon are opened with no parameters, so whatever they show
            // comes from their own code.
            __builder.OpenComponent<UserView>(10);
            __builder.CloseComponent();
            __builder.AddMarkupContent(11, "\r\n        ");
            __builder.OpenComponent<BluetoothIcon>(12);
            __builder.CloseComponent();
            __builder.CloseElement();
            __builder.CloseElement();
        }
    }
}

/*
 * Shows a compact Bluetooth status icon. An ellipsis placeholder appears while VM.Connecting. A
 * clickable Bluetooth glyph that calls VM.Connect appears when VM.ShowConnectBluetoothIcon is
 * true. Otherwise nothing is rendered. The view model's Initialize is awaited once, during
 * component initialization.
 */
using System.Threading.Tasks;
using QUALARA.Desktop.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace QUALARA.Desktop.Shared
{
    public class BluetoothIcon : ViewModelComponent<BluetoothViewModel>
    {
        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            // Connecting is checked first, so while a connection is under way the connect glyph is
            // replaced by the placeholder and cannot be clicked again.
            if (VM.Connecting)
            {
                __builder.AddMarkupContent(0, "<div class=\"connectBluetooth\"><span style=\"color: white;\">...</span></div>");
            }
            else if (VM.ShowConnectBluetoothIcon)
            {
                __builder.OpenElement(1, "div");
                __builder.AddAttribute(2, "class", "connectBluetooth");
                __builder.AddAttribute(3, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, VM.Connect));
                __builder.AddMarkupContent(4, "<svg style=\"color: white\" xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"0 0 320 512\"><path d=\"M196.48 260.023l92.626-103.333L143.125 0v206.33l-86.111-86.111-31.406 31.405 108.061 108.399L25.608 368.422l31.406 31.405 86.111-86.111L145.84 512l148.552-148.644-97.912-103.333zm40.86-102.996l-49.977 49.978-.338-100.295 50.315 50.317zM187.363 313.04l49.977 49.978-50.315 50.316.338-100.294z\" fill=\"white\"></path></svg>");
                __builder.CloseElement();
            }
        }

        protected override async Task OnInitializedAsync()
        {
            await base.OnInitializedAsync();
            // Runs after the base initialization completes. The component can render before this
            // await finishes, showing whatever state the view model has until Initialize
            // completes.
            await VM.Initialize();
        }
    }
}

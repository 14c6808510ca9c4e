/*
 * Renders one raise-alert tile and starts raising that alert on click. Main alerts get a tile
 * filled with the alert's background colour, the title in its text colour and an image icon in the
 * button. Non-main alerts get a bordered tile with a smaller icon and title, plus a colour bar and
 * an inline SVG in the button. A click anywhere on the tile runs Click. Click ignores an alert
 * already in the alert service's ActiveAlerts. It raises directly when no E911 confirmation is
 * needed and otherwise publishes a confirmation popup whose action raises the alert. In both cases
 * it then reports the click to JavaScript with the alert title.
 */
using System.Linq;
using System.Threading.Tasks;
using QUALARA.Core.Interfaces;
using QUALARA.Core.Models.DTO;
using QUALARA.Core.Models.Messages;
using QUALARA.Core.ViewModels;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace QUALARA.Desktop.Shared
{
    public class AlertView : ComponentBase
    {
        [Parameter]
        public AlertItemViewModel Alert { get; set; }

        /// <summary>
        /// The alert's background colour; only main tiles apply it to the tile itself, while
        /// non-main tiles use Alert.BackgroundColor on the button and colour bar.
        /// </summary>
        private string bgColor => Alert.BackgroundColor;
        /// <summary>
        /// Title colour applied through the h2 style on main tiles.
        /// </summary>
        private string fgColor => Alert.IsMain ? Alert.TextColor : "#313131";

        [Inject]
        private IJSRuntime JSRuntime { get; set; }

        [Inject]
        private ISettingsService SettingsService { get; set; }

        [Inject]
        private IMessageRelay MessageRelay { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            __builder.OpenElement(0, "div");
            // Non-main alerts get the class "alertView hasBorder"; for main ones the null
            // concatenates as empty, giving "alertView " with a trailing space.
            __builder.AddAttribute(1, "class", "alertView " + (Alert.IsMain ? null : "hasBorder"));
            // A null style on non-main tiles leaves the attribute off, so only main tiles get an
            // inline background.
            __builder.AddAttribute(2, "style", Alert.IsMain ? "background-color: " + bgColor + ";" : null);
            // The handler sits on the whole tile and the inner button has none, so a click on the
            // button bubbles up to this div and runs Click.
            __builder.AddAttribute(3, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Click));
            __builder.OpenElement(4, "div");
            __builder.OpenElement(5, "img");
            __builder.AddAttribute(6, "class", "alertViewIcon");
            __builder.AddAttribute(7, "style", Alert.IsMain ? null : "height: 25px;");
            __builder.AddAttribute(8, "src", Alert.Icon);
            __builder.CloseElement();
            __builder.AddMarkupContent(9, "\r\n        ");
            __builder.OpenElement(10, "h2");
            __builder.AddAttribute(11, "class", "alertViewTitle");
            __builder.AddAttribute(12, "style", Alert.IsMain ? "color: " + fgColor : "font-size: 16px;");
            // The title is upper-cased for display, e.g. "Fire" shows as "FIRE".
            __builder.AddContent(13, Alert.Title.ToUpper());
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(14, "\r\n    ");
            __builder.OpenElement(15, "button");
            __builder.AddAttribute(16, "class", Alert.IsMain ? "alertViewButton" : "alertViewButtonNonMain btn");
            __builder.AddAttribute(17, "style", Alert.IsMain ? null : "background-color: " + Alert.BackgroundColor + "; color: " + Alert.TextColor + ";");
            // Main tiles get a small image icon in the button. Non-main tiles get a colour bar in
            // the alert's background colour and an SVG whose fill is the alert's text colour. Both
            // end with the same "Raise alert" label.
            if (Alert.IsMain)
            {
                __builder.AddMarkupContent(18, "<img style=\"height: 16px;\" src=\"media/alert.svg\">");
            }
            else
            {
                __builder.OpenElement(19, "div");
                __builder.AddAttribute(20, "class", "alertViewColorBar");
                __builder.AddAttribute(21, "style", "background-color: " + Alert.BackgroundColor);
                __builder.CloseElement();
                __builder.AddMarkupContent(22, "\r\n            ");
                __builder.OpenElement(23, "svg");
                __builder.AddAttribute(24, "viewBox", "64 64 896 896");
                __builder.AddAttribute(25, "height", "16");
                __builder.AddAttribute(26, "width", "16");
                __builder.AddAttribute(27, "xmlns", "http://www.w3.org/2000/svg");
                __builder.AddAttribute(28, "xmlns:svg", "http://www.w3.org/2000/svg");
                __builder.OpenElement(29, "path");
                __builder.AddAttribute(30, "fill", Alert.TextColor);
                __builder.AddAttribute(31, "d", "M193 796c0 17.7 14.3 32 32 32h574c17.7 0 32-14.3 32-32V563c0-176.2-142.8-319-319-319S193 386.8 193 563v233zm72-233c0-136.4 110.6-247 247-247s247 110.6 247 247v193H404V585c0-5.5-4.5-10-10-10h-44c-5.5 0-10 4.5-10 10v171h-75V563zm-48.1-252.5l39.6-39.6c3.1-3.1 3.1-8.2 0-11.3l-67.9-67.9a8.03 8.03 0 0 0-11.3 0l-39.6 39.6a8.03 8.03 0 0 0 0 11.3l67.9 67.9c3.1 3.1 8.1 3.1 11.3 0zm669.6-79.2l-39.6-39.6a8.03 8.03 0 0 0-11.3 0l-67.9 67.9a8.03 8.03 0 0 0 0 11.3l39.6 39.6c3.1 3.1 8.2 3.1 11.3 0l67.9-67.9c3.1-3.2 3.1-8.2 0-11.3zM832 892H192c-17.7 0-32 14.3-32 32v24c0 4.4 3.6 8 8 8h688c4.4 0 8-3.6 8-8v-24c0-17.7-14.3-32-32-32zM484 180h56c4.4 0 8-3.6 8-8V76c0-4.4-3.6-8-8-8h-56c-4.4 0-8 3.6-8 8v96c0 4.4 3.6 8 8 8z");
                __builder.CloseElement();
                __builder.CloseElement();
            }
            __builder.AddMarkupContent(32, "        Raise alert\r\n    ");
            __builder.CloseElement();
            __builder.CloseElement();
        }
        
        private async Task Click()
        {
            // If any active alert already has this alert's Id, the click returns early and does
            // nothing, which also skips the JavaScript notification at the end.
            var alreadyActive = Alert.AlertService.ActiveAlerts.Any(x => x.Alert.Id == Alert.Id);
            if (alreadyActive)
                return;

            // Raising happens at once when the alert does not call E911 or its behaviour is
            // RaiseImmediately. In every other case the user must confirm in a popup, and
            // RaiseAlert runs only if the popup invokes its Action. The behaviour value is passed
            // along in the message.
            if(!Alert.CallsE911 || Alert.E911AlertBehavior == E911AlertBehavior.RaiseImmediately)
            {
                Alert.RaiseAlert.Execute(null);
            }
            else
                MessageRelay.Publish(new ShowPopupMessage
                {
                    Title = "E911 Notice",
                    ContentKey = "E911AlertNotice",
                    Action = () => Alert.RaiseAlert.Execute(null),
                    ActionText = "Yes, raise alert",
                    E911AlertBehavior = Alert.E911AlertBehavior

                });
            // Reached after both branches, so JavaScript hears of the click even when the alert is
            // still waiting for confirmation in the popup.
            await JSRuntime.InvokeVoidAsync("raiseAlertButtonClick", Alert.Title);
        }
    }
}

/*
 * Renders the alerts screen. A left column holds the alert list, the current-location tag and, on
 * the main tab, a box linking to the mobile app. The active alerts list sits beside it, and the
 * AlertDelayView countdown appears while a delay is pending. The list has "Main alerts" and "Other
 * alerts" tabs driven by VM.DisplayMainAlerts; the other tab adds a search box bound to VM.Query
 * and lists VM.OtherAlerts. The only local state is showDelay, switched by relay messages:
 * ShowDelayMessage turns it on, and CloseDelayMessage or AlertCanceledMessage turn it off. Help
 * and the mobile-app link are also sent out as relay messages.
 */
using QUALARA.Core.Interfaces;
using QUALARA.Core.ViewModels;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using System;
using QUALARA.Core.Models.Messages;

namespace QUALARA.Desktop.Shared
{
    public class AlertsList : ViewModelComponent<AlertListViewModel>
    {
        [Inject]
        private IMessageRelay MessageRelay { get; set; }

        /// <summary>
        /// Starts false, so no countdown overlay shows until a ShowDelayMessage arrives; only the
        /// subscriptions in OnInitialized change it.
        /// </summary>
        private bool showDelay = false;

        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            __builder.OpenElement(0, "div");
            __builder.AddAttribute(1, "class", "alertsView");
            __builder.OpenElement(2, "div");
            __builder.AddAttribute(3, "class", "leftColumnWrapper");
            // With no alerts, the header, tabs, search and list give way to a single "No alerts
            // available" message. The location tag, the mobile box and the active alerts list
            // still render.
            if (VM.HasAlerts)
            {
                __builder.OpenElement(4, "div");
                __builder.AddAttribute(5, "class", "alertList");
                __builder.OpenElement(6, "div");
                __builder.AddAttribute(7, "class", "alertListHeaderContainer");
                __builder.AddMarkupContent(8, "<p class=\"heavier\">Your alert list:</p>\r\n                    ");
                __builder.OpenElement(9, "span");
                // The total of VM.Alerts, shown beside the header whichever tab is selected.
                __builder.AddContent(10, VM.Alerts.Count);
                __builder.CloseElement();
                __builder.AddMarkupContent(11, "\r\n                    ");
                __builder.OpenElement(12, "img");
                __builder.AddAttribute(13, "src", "./media/help.svg");
                __builder.AddAttribute(14, "class", "helpIcon");
                // Clicking the help icon only publishes a popup message; see GetHelp.
                __builder.AddAttribute(15, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, GetHelp));
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.AddMarkupContent(16, "\r\n                ");
                __builder.OpenElement(17, "div");
                // The tabs get the "disabled" class unless both main and non-main alerts exist;
                // e.g. with only main alerts the class is "alertListTabs disabled". The click
                // handlers below are attached either way.
                __builder.AddAttribute(18, "class", "alertListTabs " + (!(VM.HasMain && VM.HasNonMain) ? "disabled" : null));
                __builder.OpenElement(19, "div");
                // A tab click sets DisplayMainAlerts on the view model. Because the callback is
                // bound to this component, it then re-renders, so the active class and the shown
                // list follow.
                __builder.AddAttribute(20, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => VM.DisplayMainAlerts = true));
                __builder.AddAttribute(21, "class", VM.DisplayMainAlerts ? "active" : string.Empty);
                __builder.AddContent(22, "Main alerts");
                __builder.CloseElement();
                __builder.AddMarkupContent(23, "\r\n                    ");
                __builder.OpenElement(24, "div");
                __builder.AddAttribute(25, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => VM.DisplayMainAlerts = false));
                __builder.AddAttribute(26, "class", VM.DisplayMainAlerts ? string.Empty : "active");
                __builder.AddContent(27, "Other alerts");
                __builder.CloseElement();
                __builder.CloseElement();
                if (VM.DisplayMainAlerts)
                {
                    __builder.OpenElement(28, "div");
                    __builder.AddAttribute(29, "class", "mainAlerts");
                    // Each main alert becomes one AlertView tile that receives the item as its
                    // Alert parameter.
                    foreach (AlertItemViewModel x in VM.MainAlerts)
                    {
                        __builder.OpenComponent<AlertView>(30);
                        __builder.AddAttribute(31, "Alert", x);
                        __builder.CloseComponent();
                    }
                    __builder.CloseElement();
                }
                else
                {
                    __builder.OpenElement(32, "div");
                    __builder.AddAttribute(33, "class", "otherAlerts");
                    __builder.OpenElement(34, "div");
                    __builder.AddAttribute(35, "class", "searchBoxContainer");
                    __builder.OpenElement(36, "input");
                    __builder.AddAttribute(37, "placeholder", "Search alerts");
                    __builder.AddAttribute(38, "value", BindConverter.FormatValue(VM.Query));
                    // Two-way binding: value shows VM.Query and each input event writes the text
                    // back, so the query changes on every keystroke rather than on blur.
                    // SetUpdatesAttributeName tells the renderer that this event updates the
                    // input's value attribute.
                    __builder.AddAttribute(39, "oninput", EventCallback.Factory.CreateBinder(this, value => VM.Query = value, VM.Query));
                    __builder.SetUpdatesAttributeName("value");
                    __builder.CloseElement();
                    __builder.AddMarkupContent(40, "\r\n                            <img src=\"./media/search.svg\">");
                    // The clear button appears only when the query has non-whitespace text.
                    // Clicking it sets Query to empty, which also hides the button on the next
                    // render.
                    if (!string.IsNullOrWhiteSpace(VM.Query))
                    {
                        __builder.OpenElement(41, "span");
                        __builder.AddAttribute(42, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => VM.Query = string.Empty));
                        __builder.AddMarkupContent(43, "╳");
                        __builder.CloseElement();
                    }
                    __builder.CloseElement();
                    __builder.AddMarkupContent(44, "\r\n                        ");
                    __builder.OpenElement(45, "div");
                    __builder.AddAttribute(46, "class", "otherAlertsContainer");
                    // Uses VM.OtherAlerts as the view model provides it; no filtering by Query
                    // happens in this component.
                    foreach (AlertItemViewModel alert in VM.OtherAlerts)
                    {
                        __builder.OpenComponent<AlertView>(47);
                        __builder.AddAttribute(48, "Alert", alert);
                        __builder.CloseComponent();
                    }
                    __builder.CloseElement();
                    __builder.CloseElement();
                }
                __builder.CloseElement();
            }
            else
            {
                __builder.AddMarkupContent(49, "<span class=\"noAlertsMessage\">No alerts available</span>");
            }
            // CurrentLocationTag takes no parameters and renders whether or not there are alerts.
            __builder.OpenComponent<CurrentLocationTag>(50);
            __builder.CloseComponent();
            // The mobile-app box depends only on the main tab being selected. It sits outside the
            // HasAlerts check, so it also appears when the list is empty.
            if (VM.DisplayMainAlerts)
            {
                __builder.OpenElement(51, "div");
                __builder.AddAttribute(52, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenMobileLandingPage));
                __builder.AddAttribute(53, "class", "alertListBottomBox");
                __builder.AddMarkupContent(54, "<span>Free TeamAlert Mobile App Here</span>\r\n                ");
                __builder.AddMarkupContent(55, "<div class=\"mobileAppCtaArrowContainer\"><svg viewBox=\"64 64 896 896\" focusable=\"false\" data-icon=\"arrow-right\" width=\"1em\" height=\"1em\" fill=\"currentColor\" aria-hidden=\"true\"><path d=\"M869 487.8L491.2 159.9c-2.9-2.5-6.6-3.9-10.5-3.9h-88.5c-7.4 0-10.8 9.2-5.2 14l350.2 304H152c-4.4 0-8 3.6-8 8v60c0 4.4 3.6 8 8 8h585.1L386.9 854c-5.6 4.9-2.2 14 5.2 14h91.5c1.9 0 3.8-.7 5.2-2L869 536.2a32.07 32.07 0 000-48.4z\"></path></svg></div>");
                __builder.CloseElement();
            }
            __builder.CloseElement();
            __builder.AddMarkupContent(56, "\r\n    ");
            // ActiveAlertsList sits beside the left column inside the alertsView div and takes no
            // parameters.
            __builder.OpenComponent<ActiveAlertsList>(57);
            __builder.CloseComponent();
            __builder.CloseElement();
            // The overlay renders after the alertsView div closes, as its sibling, and takes no
            // parameters; it draws its content from its own AlertDelayViewModel.
            if (showDelay)
            {
                __builder.OpenComponent<AlertDelayView>(58);
                __builder.CloseComponent();
            }
        }

        /// <summary>
        /// The popup gets only a title and the content key "AlertsListHelp"; the help text itself
        /// is not built in this component.
        /// </summary>
        private void GetHelp()
        {
            MessageRelay.Publish(new ShowPopupMessage
            {
                Title = "Available alerts",
                ContentKey = "AlertsListHelp",
            });
        }

        /// <summary>
        /// Subscriptions are made once at initialization.
        /// </summary>
        protected override void OnInitialized()
        {
            base.OnInitialized();

            // Relay callbacks can arrive outside the renderer's dispatcher. Each handler therefore
            // sets showDelay and then queues StateHasChanged through InvokeAsync, discarding the
            // returned task.
            MessageRelay.Subscribe<ShowDelayMessage>(msg =>
            {
                showDelay = true;
                _ = InvokeAsync(StateHasChanged);
            });

            MessageRelay.Subscribe<CloseDelayMessage>(msg =>
            {
                showDelay = false;
                _ = InvokeAsync(StateHasChanged);
            });

            // A canceled alert closes the overlay exactly as CloseDelayMessage does.
            MessageRelay.Subscribe<AlertCanceledMessage>(msg =>
            {
                showDelay = false;
                _ = InvokeAsync(StateHasChanged);
            });
        }

        /// <summary>
        /// Opening the link is left to whatever handles OpenUrlMessage; IsWebPanel false marks the
        /// URL as not meant for the web panel.
        /// </summary>
        private void OpenMobileLandingPage() => MessageRelay.Publish(new OpenUrlMessage
        {
            IsWebPanel = false,
            Url = "https://www.vendor.example/mobile-app"
        });
    }
}

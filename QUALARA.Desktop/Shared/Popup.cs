/*
 * Hosts one modal popup driven by the message relay. A ShowPopupMessage fills in the title, picks
 * a prebuilt content fragment by key, and stores the help URL and an optional action with its
 * button text. A HidePopupMessage or any button closes it. The content fragments are built once at
 * initialization but read the component's fields when they render, so the E911 notice picks up the
 * action and E911 behavior of the latest message. The Online help button publishes an
 * OpenUrlMessage instead of navigating by itself.
 */
using QUALARA.Core.Interfaces;
using QUALARA.Core.Models.DTO;
using QUALARA.Core.Models.Messages;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using System;
using System.Collections.Generic;

namespace QUALARA.Desktop.Shared
{
    public class Popup : ComponentBase
    {
        [Inject]
        private IAlertService AlertService { get; set; }

        [Inject]
        private IMessageRelay MessageRelay { get; set; }

        /// <summary>
        /// These fields describe the single popup on screen. A new ShowPopupMessage overwrites all
        /// of them, so a second popup replaces the first rather than waiting behind it.
        /// </summary>
        private string title;
        private RenderFragment content;
        private string helpUrl;
        private Action action;
        private string actionText;
        private bool show;
        private E911AlertBehavior e911AlertBehavior;

        /// <summary>
        /// The keys here must match ShowPopupMessage.ContentKey values. InitializeContent fills the
        /// dictionary before either subscription exists.
        /// </summary>
        Dictionary<string, RenderFragment> helpContent;

        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            if (show)
            {
                __builder.OpenElement(0, "div");
                __builder.AddAttribute(1, "class", "help");
                __builder.OpenElement(2, "div");
                __builder.AddAttribute(3, "class", "helpContent");
                __builder.OpenElement(4, "h2");
                __builder.AddContent(5, title);
                __builder.CloseElement();
                __builder.AddMarkupContent(6, "\r\n            ");
                __builder.AddContent(7, content);
                __builder.AddMarkupContent(8, "\r\n            ");
                __builder.OpenElement(9, "div");
                __builder.AddAttribute(10, "class", "buttons");
                __builder.OpenElement(11, "button");
                __builder.AddAttribute(12, "class", "btnText");
                __builder.AddAttribute(13, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenHelpUrl));
                __builder.AddContent(14, "Online help");
                __builder.CloseElement();
                // The action button appears only when the message supplied an action, and it is
                // labelled with actionText.
                if (action != null)
                {
                    __builder.OpenElement(15, "button");
                    __builder.AddAttribute(16, "class", "btn");
                    __builder.AddAttribute(17, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => 
                    {
                        // The action runs before Hide clears it. If the action throws, Hide is
                        // skipped and the popup stays open. Because the callback's receiver is
                        // this component, the re-render that follows removes the popup.
                        action();
                        Hide();
                    }));
                    __builder.AddContent(18, actionText);
                    __builder.CloseElement();
                }
                __builder.OpenElement(19, "button");
                __builder.AddAttribute(20, "class", "btn");
                // Close only hides the popup; the stored action is dropped without running.
                __builder.AddAttribute(21, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Hide));
                __builder.AddContent(22, "Close");
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.CloseElement();
            }
        }
        protected override void OnInitialized()
        {
            base.OnInitialized();

            // The content must exist before subscribing, because the show handler indexes
            // helpContent at once.
            InitializeContent();

            MessageRelay.Subscribe<ShowPopupMessage>(m =>
            {
                title = m.Title;
                // A ContentKey that is not in the dictionary makes the indexer throw
                // KeyNotFoundException. By then title has already been overwritten, while show
                // keeps its previous value.
                content = helpContent[m.ContentKey];
                helpUrl = m.HelpUrl ?? "support";
                action = m.Action;
                actionText = m.ActionText;
                show = true;
                // Stored for the E911 fragment, which passes it to E911Countdown when the popup
                // renders.
                e911AlertBehavior = m.E911AlertBehavior;
                StateHasChanged();
            });

            // Hide runs through InvokeAsync because E911Countdown publishes this message from a
            // timer thread.
            MessageRelay.Subscribe<HidePopupMessage>(_ => InvokeAsync(() =>
            {
                Hide();
                StateHasChanged();
            }));
        }

        /// <summary>
        /// Hide only resets state and does not render. Event callbacks re-render afterwards on
        /// their own, and the HidePopupMessage handler calls StateHasChanged itself.
        /// e911AlertBehavior is left as it is until the next ShowPopupMessage.
        /// </summary>
        private void Hide()
        {
            title = string.Empty;
            content = null;
            helpUrl = string.Empty;
            action = null;
            show = false;
            actionText = null;
        }

        /// <summary>
        /// The popup stays open after Online help; opening the URL is left to whatever handles
        /// OpenUrlMessage.
        /// </summary>
        private void OpenHelpUrl() => MessageRelay.Publish(new OpenUrlMessage { Url = helpUrl });

        private void InitializeContent()
        {
            helpContent = new Dictionary<string, RenderFragment>
            {
                { "AlertsListHelp", (builder) =>
                    {
                        // The help texts are fixed markup; only the E911 notice builds components.
                        builder.AddMarkupContent(23, "<div><p>This section is where the alerts that are available for you to raise are located. If you would like access or need a new alert for this list, you will need to contact the company administrator at your organization that setup TeamAlert. The company administrator can create a new alert or give you access to the alert that you need.</p>\r\n                    <p>We have broken the alerts into two sections: <b>Main Alerts</b> and <b>Other Alerts</b>. The <b>Main Alerts section</b> can only have two alerts. The Main Alerts section is used for urgent alerts that are time-sensitive. These alerts are easily seen and can be accessed quickly.</p>\r\n                    <p>The <b>Other Alerts section</b> can have an unlimited number of alerts, and the level of color is reduced so as not to be so overwhelming.</p>\r\n                    <p>At the top where it says <b>“Your alert list”</b> is used to let you know the total number of alerts that are available to you.</p></div>\r\n");
                    }
                },

                { "OutgoingAlertsHelp", (builder) =>
                    {
                        builder.AddMarkupContent(24, "<div><p>This section shows the alerts that you have raised and sent to other users. You can click <b>“Open chat”</b> and enter a chat room where everyone that is associated with that alert can communicate and share information about the alert. If your permissions allow you to close active alerts that you raise, you will also see an <b>“End Alert”</b> button allowing you to end the alert once the situation has been handled effectively. System Administrators are also able to end alerts.</p></div>\r\n");
                    }
                },

                { "IncomingAlertsHelp", (builder) =>
                    {
                        builder.AddMarkupContent(25, "<div><p>This section shows the alerts that have been raised by other users in which you participate. Initially, when the alert is raised, you will hear a distinct audio announcement (if enabled), followed by the application opening to the currently active alerts chat room. You will be able to see who raised the alert and any information typed into the live chat room by other users. You can also enter a message in the live chat rooms in which you participate.</p>\r\n                    <p>You can also leave the chat room by clicking the <b>“&lt;&lt; Go back to the list”</b> item in the top left of the screen. You can reenter the chat room while the alert is active by pressing the <b>“Open chat”</b> button. Only users who raised the alert (if enabled) and TeamAlert administrators can lower active alerts. If you are a QUALARA Notify administrator and you wish to end the alert, please click your name in the top right which takes you to the <b>QUALARA Notify Web Control Panel</b> where you can click <b>“Active Alerts”</b> on the left and then choose <b>“Lower”</b> to end the active alert.</p></div>\r\n");
                    }
                },

                { "E911AlertNotice", (builder) =>
                    {
                        builder.OpenElement(26, "div");
                        builder.AddMarkupContent(27, "<p>Raising this alert notifies the Emergency Services via E911. Do you want to proceed?</p>\r\n                    ");
                        // Because the countdown lives inside this fragment, hiding the popup
                        // removes and disposes it, which stops its timer. If it reaches zero
                        // first, it calls the action and publishes HidePopupMessage, which runs
                        // Hide here.
                        builder.OpenComponent<E911Countdown>(28);
                        // action is read when the fragment renders, not when the dictionary is
                        // built (at that point it is still null). So the countdown raises the same
                        // action as the confirm button.
                        builder.AddAttribute(29, "RaiseAlert", action);
                        builder.AddAttribute(30, "E911AlertBehavior", e911AlertBehavior);
                        builder.CloseComponent();
                        builder.CloseElement();
                        builder.AddMarkupContent(31, "\r\n");
                    }
                },
            };
        }
    }
}

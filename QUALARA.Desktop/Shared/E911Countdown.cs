/*
 * Runs a once-a-second countdown for an E911 confirmation. A System.Threading.Timer lowers
 * remaining and asks for a re-render on each tick. When the behavior is AskWithTimeout and the
 * count reaches zero, it stops itself, invokes the RaiseAlert parameter and publishes
 * HidePopupMessage. The number is shown only for AskWithTimeout, and Dispose releases the timer
 * when the component leaves the tree.
 */
using QUALARA.Core.Interfaces;
using QUALARA.Core.Models.DTO;
using QUALARA.Core.Models.Messages;
using Microsoft.AspNetCore.Components;
using System;
using System.Threading;

namespace QUALARA.Desktop.Shared
{
    /// <summary>
    /// Counts down from 30 seconds and then raises the alert automatically, when E911AlertBehavior
    /// is AskWithTimeout.
    /// </summary>
    public class E911Countdown : ComponentBase, IDisposable
    {
        [Inject]
        private IMessageRelay MessageRelay { get; set; }

        [Inject]
        private ISettingsService SettingsService{ get; set; }

        [Parameter]
        public Action RaiseAlert { get; set; }

        [Parameter]
        public E911AlertBehavior E911AlertBehavior { get; set; }

        /// <summary>
        /// With a due time of 0 the first tick fires at once, so 30 becomes 29 immediately and zero
        /// is reached about 29 seconds after initialization.
        /// </summary>
        private int remaining = 30;
        private Timer countdown;

        protected override void OnInitialized()
        {
            base.OnInitialized();

            countdown = new Timer(_ =>
            {
                // The count keeps dropping below zero when the behavior is not AskWithTimeout,
                // because the timer is stopped only at zero inside that branch.
                remaining--;

                // Timer callbacks run on a thread-pool thread, so the re-render is queued on the
                // component's dispatcher through InvokeAsync.
                InvokeAsync(StateHasChanged);

                if (E911AlertBehavior == E911AlertBehavior.AskWithTimeout)
                {
                    if (remaining == 0)
                    {
                        // Parking the timer first stops further ticks while RaiseAlert and the
                        // publish run.
                        countdown.Change(Timeout.Infinite, Timeout.Infinite);
                        RaiseAlert();

                        MessageRelay.Publish(new HidePopupMessage());
                    }
                }
            }, null, 0, 1000);
        }

        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            if (E911AlertBehavior == E911AlertBehavior.AskWithTimeout)
            {
                __builder.OpenElement(0, "p");
                __builder.AddAttribute(1, "class", "e911notice");
                __builder.AddContent(2, "Alert will be raised automatically in ");
                __builder.AddContent(3, remaining);
                __builder.AddContent(4, "s");
                __builder.CloseElement();
            }
        }

        public void Dispose()
        {
            countdown.Dispose();
        }
    }
}

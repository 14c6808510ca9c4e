/*
 * Plays an alert sound for each PlayAlertSoundMessage by rendering an autoplaying audio element,
 * high or low according to the message's HighAlert flag. A one-shot timer removes the element 8
 * seconds after the latest request.
 */
using QUALARA.Core.Interfaces;
using QUALARA.Core.Models.Messages;
using Microsoft.AspNetCore.Components;
using System;
using System.Threading;

namespace QUALARA.Desktop.Shared
{
    public class SoundPlayer : ComponentBase, IDisposable
    {
        [Inject]
        private IMessageRelay MessageRelay { get; set; }

        Timer timer;
        IDisposable subscription;

        private string alert = null;
        private int played;

        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            if (alert != null)
            {
                __builder.OpenElement(0, "audio");
                // A new key for each request makes a new element, so a repeated sound plays again.
                __builder.SetKey(played);
                __builder.AddAttribute(1, "autoplay");
                __builder.AddAttribute(2, "src", "./media/" + alert);
                __builder.CloseElement();
            }
        }

        protected override void OnInitialized()
        {
            // The timer is created with no due time, so it stays idle until a message arms it.
            timer = new Timer(_ => InvokeAsync(() =>
                {
                    alert = null;
                    StateHasChanged();
                }));

            subscription = MessageRelay.Subscribe<PlayAlertSoundMessage>(msg =>
            {
                InvokeAsync(() =>
                {
                    alert = msg.HighAlert ? "high_alert.mp3" : "low_alert.mp3";
                    played++;
                    StateHasChanged();
                });

                // Each message re-arms the timer. A message at 0s and another at 5s leave the
                // element in place until 13s.
                timer.Change(8000, Timeout.Infinite);
            });
        }

        public void Dispose()
        {
            // The subscription ends before the timer it arms is released.
            subscription.Dispose();
            timer.Dispose();
        }
    }
}

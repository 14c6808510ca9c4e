using QUALARA.Core.Interfaces;
using QUALARA.Core.Models.Messages;
using Microsoft.AspNetCore.Components;
using System.Threading;

namespace QUALARA.Desktop.Shared
{
    /// <summary>
    /// Plays the high or low alert sound through an autoplay audio element, then removes it after 8
    /// seconds.
    /// </summary>
    public class SoundPlayer : ComponentBase
    {
        [Inject]
        private IMessageRelay MessageRelay { get; set; }

        Timer timer;

        private string alert = null;

        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            if (alert != null)
            {
                __builder.OpenElement(0, "audio");
                __builder.AddAttribute(1, "autoplay");
                __builder.AddAttribute(2, "src", "./media/" + alert);
                __builder.CloseElement();
            }
        }

        protected override void OnInitialized()
        {
            // The timer is created without a due time and stays idle until a sound is requested.
            timer = new Timer(_ => InvokeAsync(() =>
                {
                    alert = null;
                    StateHasChanged();
                }));

            MessageRelay.Subscribe<PlayAlertSoundMessage>(msg =>
            {
                InvokeAsync(() =>
                {
                    // A new sound replaces the current one.
                    alert = msg.HighAlert ? "high_alert.mp3" : "low_alert.mp3";
                    StateHasChanged();
                });

                // Each request restarts the 8-second window, so back-to-back alerts extend
                // playback rather than cutting it short.
                timer.Change(8000, Timeout.Infinite);
            });
        }
    }
}

/*
 * Opens a coordinate in Google Maps by publishing an OpenUrlMessage, then a MapLaunchedMessage,
 * and returns a task that is already complete.
 */
using QUALARA.Core.Models.Messages;
using QUALARA.Core.Interfaces;
using System;
using System.Threading.Tasks;

namespace QUALARA.Desktop.Services
{
    public class DesktopMapLauncher : IMapLauncher
    {
        private readonly IMessageRelay messageRelay;
        public DesktopMapLauncher(IMessageRelay messageRelay) => this.messageRelay = messageRelay;
        public Task LaunchMap(double latitude, double longitude)
        {
            // Invariant formatting keeps '.' as the decimal separator whatever the culture, e.g.
            // 52.5 and 13.4 give ".../place/52.5+13.4".
            messageRelay.Publish(new OpenUrlMessage { IsWebPanel = false, Url = FormattableString.Invariant($"https://google.com/maps/place/{latitude}+{longitude}") });
            messageRelay.Publish(new MapLaunchedMessage());
            return Task.CompletedTask;
        }
    }
}

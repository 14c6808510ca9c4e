/*
 * Supplies desktop configuration values. The platform and device id come from script when
 * Initialize runs, and IsMobile is fixed to false.
 */
using QUALARA.Core.Interfaces;
using QUALARA.Core.Models.Messages;
using QUALARA.Core.Services;
using Microsoft.JSInterop;
using System.Threading.Tasks;

namespace QUALARA.Desktop.Services
{
    public class DesktopConfiguration : Configuration
    {
        private readonly IJSRuntime js;
        private readonly IMessageRelay messageRelay;
        private ClientType clientType;

        public string WebsocketUrl => "wss://ws2.prod.alerts.example/ws";
        public override bool IsMobile => false;
        /// <summary>
        /// Holds its default value until Initialize succeeds, so anything reading it earlier sees
        /// that default.
        /// </summary>
        public override ClientType ClientType => clientType;

        public DesktopConfiguration(IJSRuntime js, IMessageRelay messageRelay)
        {
            this.js = js;
            this.messageRelay = messageRelay;
        }

        public async Task Initialize()
        {
            try
            {
                // "win32" maps to Windows and any other platform string maps to Web. DeviceId is
                // read only if this call succeeds.
                var platform = await js.InvokeAsync<string>("getPlatform");
                clientType = platform == "win32" ? ClientType.Windows : ClientType.Web;
                DeviceId = await js.InvokeAsync<string>("getDeviceId");

                messageRelay.Publish(new VersionInfoMessage());
            }
            catch (JSException)
            {
                // ignore
            }
        }
    }
}

/*
 * Code-behind for one active-alert entry. Its parent passes in the alert, the viewer's permission
 * level and two commands as parameters, and its click handlers call JavaScript functions through
 * interop.
 */
using QUALARA.Core.Models;
using QUALARA.Core.ViewModels.Base;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using System.Threading.Tasks;

namespace QUALARA.Desktop.Shared
{
    public partial class ActiveAlertItem
    {
        public static int Group_Admin_Permission_Level = 3;
        public static int Company_Admin_Permission_Level = 4;

        [Inject] private IJSRuntime JSRuntime { get; set; }

        [Parameter]
        public ActiveAlert ActiveAlert { get; set; }

        [Parameter]
        public int PermissionLevel { get; set; }

        [Parameter]
        public Command<ActiveAlert> OpenChatCommand { get; set; }

        [Parameter]
        public Command<ActiveAlert> LowerAlertCommand { get; set; }

        /// <summary>
        /// Awaits the named global JavaScript function with no arguments; interop raises a
        /// JSException if the page defines no such function.
        /// </summary>
        private async Task OnEndAlertClicked()
        {
            await JSRuntime.InvokeVoidAsync("endAlertClick");
        }

        private async Task OnOpenChatClicked()
        {
            await JSRuntime.InvokeVoidAsync("openChatClick");
        }
    }
}

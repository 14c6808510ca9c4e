/*
 * Switches between the chat view and the alerts list on the view model's ShowChat flag; the chat
 * view gets a callback that clears the flag, which brings the alerts list back.
 */
using QUALARA.Core.ViewModels;
using QUALARA.Desktop.Shared;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace QUALARA.Desktop.Pages
{
    public class Main : ViewModelComponent<MainViewModel>
    {
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (this.VM.ShowChat)
            {
                builder.OpenComponent<ChatView>(0);
                // Clearing ShowChat through the callback re-renders this page showing AlertsList.
                builder.AddAttribute(1, "OnHide", EventCallback.Factory.Create(this, () => this.VM.ShowChat = false));
                builder.CloseComponent();
            }
            else
            {
                builder.OpenComponent<AlertsList>(2);
                builder.CloseComponent();
            }
        }
    }
}

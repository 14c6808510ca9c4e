using QUALARA.Core.Interfaces;
using QUALARA.Core.ViewModels;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;

namespace QUALARA.Desktop.Shared
{
    /// <summary>
    /// The signed-in user in the header: photo and name open the profile in the web panel, with
    /// entries for Settings and Logout.
    /// </summary>
    public class UserView : ViewModelComponent<UserViewModel>
    {
        [Inject]
        private INavigationService NavigationService { get; set; }

        [Inject]
        private IAuthenticationService AuthenticationService { get; set; }

        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            __builder.OpenElement(0, "div");
            __builder.AddAttribute(1, "class", "userView");
            __builder.OpenElement(2, "div");
            __builder.AddAttribute(3, "class", "userProfile");
            // The command instance is captured at render time. A replaced OpenUserProfile is used
            // only after the next render.
            __builder.AddAttribute(4, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, VM.OpenUserProfile.ExecuteCommand));
            __builder.OpenComponent<UserPhoto>(5);
            // With no user, PhotoUrl is passed as null.
            __builder.AddAttribute(6, "PhotoUrl", VM.User?.PhotoSmall);
            __builder.CloseComponent();
            __builder.OpenElement(7, "span");
            // With no user, the name renders as a single space, since null + " " + null gives " ".
            __builder.AddContent(8, VM.User?.FirstName + " " + VM.User?.LastName);
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.OpenElement(9, "a");
            __builder.AddAttribute(10, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, NavigationService.NavigateTo<SettingsViewModel>));
            __builder.AddContent(11, "Settings");
            __builder.CloseElement();
            __builder.OpenElement(12, "a");
            __builder.AddAttribute(13, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, AuthenticationService.LogoutAsync));
            __builder.AddContent(14, "Logout");
            __builder.CloseElement();
            __builder.CloseElement();
        }
    }
}

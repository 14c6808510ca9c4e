/*
 * Shows a user's photo in a userPhoto box, falling back to a bundled default image.
 */
using Microsoft.AspNetCore.Components;

namespace QUALARA.Desktop.Shared
{
    public class UserPhoto : ComponentBase
    {
        [Parameter]
        public string PhotoUrl { get; set; }

        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            __builder.OpenElement(0, "div");
            __builder.AddAttribute(1, "class", "userPhoto");
            // Only null selects the default image, which has the class default. Any other PhotoUrl
            // is used as the img src exactly as given.
            if (PhotoUrl == null)
            {
                __builder.AddMarkupContent(2, "<img src=\"./media/user.svg\" class=\"default\">");
            }
            else
            {
                __builder.OpenElement(3, "img");
                __builder.AddAttribute(4, "src", PhotoUrl);
                __builder.CloseElement();
            }
            __builder.CloseElement();
        }
    }
}

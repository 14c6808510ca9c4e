/*
 * Shows the name of the selected location tag in a bottom box, and renders nothing when
 * VM.SelectedTagId matches none of the view model's LocationTags.
 */
using QUALARA.Core.ViewModels;
using System.Linq;

namespace QUALARA.Desktop.Shared
{
    public class CurrentLocationTag : ViewModelComponent<LocationTagsViewModel>
    {
        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            // The Any check ensures that First below finds a match, so First cannot throw here.
            if (VM.LocationTags.Any(x => x.TagId == VM.SelectedTagId))
            {
                __builder.OpenElement(0, "div");
                __builder.AddAttribute(1, "class", "alertListBottomBox locationTag");
                __builder.AddMarkupContent(2, "\r\n        Your location: ");
                __builder.OpenElement(3, "b");
                __builder.AddContent(4, VM.LocationTags.First(x => x.TagId == VM.SelectedTagId).TagOrLocationName);
                __builder.CloseElement();
                __builder.CloseElement();
            }
        }
    }
}

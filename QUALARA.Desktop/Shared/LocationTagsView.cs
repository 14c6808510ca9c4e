/*
 * Renders a location picker: an EditForm over the LocationTagsViewModel with an InputSelect of
 * integer tag IDs. Each change writes straight into VM.SelectedTagId. Nothing is rendered when
 * there are no location tags.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using QUALARA.Core.ViewModels;
using System;
using System.Linq;
using System.Linq.Expressions;

namespace QUALARA.Desktop.Shared
{
    public class LocationTagsView : ViewModelComponent<LocationTagsViewModel>
    {
        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            if (VM.LocationTags.Any())
            {
                __builder.OpenComponent<EditForm>(0);
                __builder.AddAttribute(1, "Model", VM);
                __builder.AddAttribute(2, "ChildContent", (RenderFragment<EditContext>)((context) => (formBuilder) => {
                    formBuilder.AddMarkupContent(3, "<label style=\"margin-top: 20px;\">Location</label>\r\n        ");
                    formBuilder.OpenComponent<InputSelect<int>>(4);
                    formBuilder.AddAttribute(5, "style", "margin-top: 10px;");
                    // Value, ValueChanged and ValueExpression together do what @bind-Value would
                    // produce. ValueExpression gives the input a field identifier inside the
                    // form's EditContext.
                    formBuilder.AddAttribute(6, "Value", VM.SelectedTagId);
                    // The callback's receiver is this component, so after the assignment the
                    // picker re-renders with the new selection.
                    formBuilder.AddAttribute(7, "ValueChanged", EventCallback.Factory.Create<int>(this, value => VM.SelectedTagId = value));
                    formBuilder.AddAttribute(8, "ValueExpression", (Expression<Func<int>>)(() => VM.SelectedTagId));
                    formBuilder.AddAttribute(9, "ChildContent", (RenderFragment)((optionsBuilder) => {
                        foreach(var tag in VM.LocationTags)
                        {
                            optionsBuilder.OpenElement(10, "option");
                            // Each option's value is the tag ID, which InputSelect<int> parses
                            // back to an int when the user picks it.
                            optionsBuilder.AddAttribute(11, "value", tag.TagId);
                            optionsBuilder.AddContent(12, tag.TagOrLocationName);
                            optionsBuilder.CloseElement();
                        }
                    }));
                    formBuilder.CloseComponent();
                }));
                __builder.CloseComponent();
            }
        }
    }
}

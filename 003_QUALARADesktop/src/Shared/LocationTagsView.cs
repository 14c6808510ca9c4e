using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using QUALARA.Core.ViewModels;
using System.Linq;

namespace QUALARA.Desktop.Shared
{
    /// <summary>
    /// Location dropdown bound two-way to SelectedTagId; nothing is rendered while there are no
    /// tags.
    /// </summary>
    public class LocationTagsView : ViewModelComponent<LocationTagsViewModel>
    {
        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            if (VM.LocationTags.Any())
            {
                __builder.OpenComponent<EditForm>(0);
                __builder.AddAttribute(1, "Model", VM);
                __builder.AddAttribute(2, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment<Microsoft.AspNetCore.Components.Forms.EditContext>)((context) => (formBuilder) => {
                    formBuilder.AddMarkupContent(3, "<label style=\"margin-top: 20px;\">Location</label>\r\n        ");
                    formBuilder.OpenComponent<InputSelect<int>>(4);
                    formBuilder.AddAttribute(5, "style", "margin-top: 10px;");
                    formBuilder.AddAttribute(6, "Value", VM.SelectedTagId);
                    // Selecting an option writes the new id straight into the view model.
                    formBuilder.AddAttribute(7, "ValueChanged", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<System.Int32>(this, global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, value => VM.SelectedTagId = value, VM.SelectedTagId)));
                    // ValueExpression is required by InputSelect inside an EditForm to identify
                    // the bound field.
                    formBuilder.AddAttribute(8, "ValueExpression", (System.Linq.Expressions.Expression<System.Func<System.Int32>>)(() => VM.SelectedTagId));
                    formBuilder.AddAttribute(9, "ChildContent", (RenderFragment)((optionsBuilder) => {
                        foreach(var m in VM.LocationTags)
                        {
                            optionsBuilder.OpenElement(10, "option");
                            // Option values are the integer TagIds, which InputSelect parses back
                            // into int.
                            optionsBuilder.AddAttribute(11, "value", m.TagId);
                            optionsBuilder.AddContent(12, m.TagOrLocationName);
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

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
                __builder.AddAttribute(2, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment<Microsoft.AspNetCore.Components.Forms.EditContext>)((context) => (__builder2) => {
                    __builder2.AddMarkupContent(3, "<label style=\"margin-top: 20px;\">Location</label>\r\n        ");
                    __builder2.OpenComponent<InputSelect<int>>(4);
                    __builder2.AddAttribute(5, "style", "margin-top: 10px;");
                    __builder2.AddAttribute(6, "Value", VM.SelectedTagId);
                    // Selecting an option writes the new id straight into the view model.
                    __builder2.AddAttribute(7, "ValueChanged", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<System.Int32>(this, global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => VM.SelectedTagId = __value, VM.SelectedTagId)));
                    // ValueExpression is required by InputSelect inside an EditForm to identify
                    // the bound field.
                    __builder2.AddAttribute(8, "ValueExpression", (System.Linq.Expressions.Expression<System.Func<System.Int32>>)(() => VM.SelectedTagId));
                    __builder2.AddAttribute(9, "ChildContent", (RenderFragment)((__builder3) => {
                        foreach(var m in VM.LocationTags)
                        {
                            __builder3.OpenElement(10, "option");
                            // Option values are the integer TagIds, which InputSelect parses back
                            // into int.
                            __builder3.AddAttribute(11, "value", m.TagId);
                            __builder3.AddContent(12, m.TagOrLocationName);
                            __builder3.CloseElement();
                        }
                    }));
                    __builder2.CloseComponent();
                }));
                __builder.CloseComponent();
            }
        }
    }
}

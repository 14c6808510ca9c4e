/*
 * Layout that renders the routed page's Body and nothing around it.
 */
using Microsoft.AspNetCore.Components;

namespace QUALARA.Desktop.Shared
{
    public class EmptyLayout : LayoutComponentBase
    {
        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            __builder.AddContent(0, Body);
        }
    }
}

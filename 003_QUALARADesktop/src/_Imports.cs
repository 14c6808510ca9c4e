using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using System.Net.Http;

namespace QUALARA.Desktop
{
    /// <summary>
    /// Carries no logic; Execute has an empty body.
    /// </summary>
    public class _Imports
    {
        protected void Execute()
        {
        }
    }
}

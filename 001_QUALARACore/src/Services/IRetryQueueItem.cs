using System.Runtime.CompilerServices;
using QUALARA.Core.Models;
using QUALARA.Core.Models.ServiceResponses;

namespace QUALARA.Core.Services
{
    /// <summary>
    /// Queued work item; Execute runs the stored call.
    /// </summary>
    internal interface IRetryQueueItem
    {
        void Execute();

    }
}

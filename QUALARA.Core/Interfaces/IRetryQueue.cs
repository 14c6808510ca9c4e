/*
 * Declares a retry queue that stores a caller, its arguments and its method for later execution,
 * and that checks network state with a retry count and delay.
 */
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using QUALARA.Core.Models;
using QUALARA.Core.Models.ServiceResponses;

namespace QUALARA.Core.Interfaces
{
    public interface IRetryQueue
    {
        /// <summary>
        /// When callingMethod is omitted, CallerMemberName supplies the calling method's name.
        /// </summary>
        void Enqueue(object caller, object[] parameters, [CallerMemberName] string callingMethod = null);
        Task<ServiceResponse<T>> Enqueue<T>(object caller, object[] parameters, System.Type[] genericArguments, [CallerMemberName] string callingMethod = null) where T : new();
        Task CheckNetworkState(int tryCount = 3, int millisecondsDelay = 500);
    }
}

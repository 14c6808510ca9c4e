/*
 * Holds calls that failed for lack of network and replays them once a connectivity probe succeeds.
 * A caller re-enters itself through Enqueue with its own arguments, and reflection finds the
 * calling method by name. The first Enqueue opens a 60-second window and starts a 5-second retry
 * timer. Each tick sends a HEAD probe; on success it reports the network as up, stops the timer,
 * clears the window and runs the queued items in order. Calls enqueued after the window expires
 * fail at once. On desktop a second timer checks the network every 30 seconds. LogoutMessage stops
 * retrying and empties the queue.
 */
using QUALARA.Core.Interfaces;
using QUALARA.Core.Models;
using QUALARA.Core.Models.Messages;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

namespace QUALARA.Core.Services
{
    public class RetryQueue : IRetryQueue
    {
        private readonly IMessageRelay messageRelay;
        private readonly Configuration configuration;

        private readonly Queue<IRetryQueueItem> queueItems = new Queue<IRetryQueueItem>();
        private readonly HttpClient http;
        private readonly Timer retryTimer;
        private readonly Timer networkStateTimer;

        /// <summary>
        /// Null means no window is open. It is set by the first enqueue and cleared by a successful
        /// replay or by logout.
        /// </summary>
        private DateTime? retryDeadline;

        public RetryQueue(IMessageRelay messageRelay, Configuration configuration, HttpClient http)
        {
            this.messageRelay = messageRelay;
            this.http = http;
            this.configuration = configuration;

            // Queued calls belong to the signed-out user, so they are dropped, not replayed.
            this.messageRelay.Subscribe<LogoutMessage>(_ =>
            {
                retryTimer.Change(Timeout.Infinite, Timeout.Infinite);
                lock (queueItems) queueItems.Clear();
                retryDeadline = null;
            });

            if (!this.configuration.IsMobile)
            {
                // First check after 30 s, then every 30 s. It is created only when IsMobile is
                // false.
                networkStateTimer = new Timer(async _ => await CheckNetworkState(3, 500), null, 30000, 30000);
            }
            // Created with only a callback, so it stays stopped until SetupDeadline starts it.
            // While the probe keeps failing, the catch swallows the error and the timer keeps
            // ticking every 5 s.
            retryTimer = new Timer(async _ =>
            {
                try
                {
                    await http.SendAsync(new HttpRequestMessage(HttpMethod.Head, "https://google.com"));
                    this.messageRelay.Publish(new NetworkChangedMessage(true));

                    // The timer is stopped and the deadline reset before draining, so a call that
                    // fails again during replay opens a new 60-second window. The queue is locked
                    // because calls enqueue from other threads and ticks can overlap.
                    retryTimer.Change(Timeout.Infinite, Timeout.Infinite);
                    retryDeadline = null;

                    lock (queueItems) while (queueItems.Any()) queueItems.Dequeue().Execute();
                }
                catch { }
            });
        }

        public async Task CheckNetworkState(int tryCount = 3, int millisecondsDelay = 500)
        {
            try
            {
                // SendAsync throws only on transport failure, so any HTTP reply, even an error
                // status, counts as online.
                await http.SendAsync(new HttpRequestMessage(HttpMethod.Head, "https://google.com"));
                messageRelay.Publish(new NetworkChangedMessage(true));
            }
            catch
            {
                // Retries with a doubling delay. With the defaults, the waits are 500, 1000 and
                // 2000 ms, across four probes in total, before offline is reported.
                if (tryCount-- > 0)
                {
                    await Task.Delay(millisecondsDelay);
                    await CheckNetworkState(tryCount, millisecondsDelay * 2);
                }
                else
                {
                    messageRelay.Publish(new NetworkChangedMessage(false));
                }
            }
        }

        /// <summary>
        /// The caller passes its own arguments and generic type arguments. CallerMemberName
        /// supplies the method name, so this must be called from inside the method to be replayed.
        /// Public methods are searched first, then non-public instance methods, matching on name
        /// and generic arity. The returned task completes when the replay finishes, or at once with
        /// an error response if the window has expired.
        /// </summary>
        public Task<ServiceResponse<T>> Enqueue<T>(object caller, object[] parameters, Type[] genericArguments, [CallerMemberName] string callingMethod = null)
            where T : new()
        {
            if (SetupDeadline()) return Task.FromResult(ServiceResponse<T>.ErrorResponse());

            MethodInfo m = caller.GetType().GetMethods().FirstOrDefault(x => x.Name == callingMethod && x.GetGenericArguments().Length == genericArguments.Length);
            if (m == null) m = caller.GetType().GetMethods(BindingFlags.NonPublic | BindingFlags.Instance).FirstOrDefault(x => x.Name == callingMethod && x.GetGenericArguments().Length == genericArguments.Length);

            m = m.MakeGenericMethod(genericArguments);
            var tcs = new TaskCompletionSource<ServiceResponse<T>>();

            lock (queueItems) queueItems.Enqueue(new RetryQueueItem<T>(caller, m, parameters, tcs));
            return tcs.Task;
        }

        /// <summary>
        /// Fire-and-forget form: nothing reports the replayed call's outcome. For a generic method,
        /// the single type argument comes from the runtime type of the argument in the first
        /// generic-typed parameter. For parameters (string s, TItem item) called with ["x", 5],
        /// TItem becomes Int32.
        /// </summary>
        public void Enqueue(
            object caller,
            object[] parameters,
            [CallerMemberName] string callingMethod = null)
        {
            if (SetupDeadline()) return;

            var method = caller.GetType().GetMethod(callingMethod);
            if (method.IsGenericMethod)
            {
                var parameterInfo = method.GetParameters().ToList();
                method = method.MakeGenericMethod(parameters[parameterInfo.FindIndex(x => x.ParameterType.IsGenericParameter)].GetType());
            }

            lock (queueItems) queueItems.Enqueue(new RetryQueueItem(caller, method, parameters));
        }

        /// <summary>
        /// Returns true when the window has expired and the call should be refused. The first
        /// failure at t=0 sets the deadline to t=60 and starts 5-second probes. An enqueue at t=30
        /// is queued, and one at t=61 is refused. The deadline stays past until a probe succeeds or
        /// the user logs out, so every call in between is refused.
        /// </summary>
        private bool SetupDeadline()
        {
            if (retryDeadline == null)
            {
                retryDeadline = DateTime.Now.AddSeconds(60);
                retryTimer.Change(5000, 5000);
                return false;
            }
            else if (retryDeadline.Value < DateTime.Now)
                return true;

            return false;
        }
    }

    /// <summary>
    /// Replays an untyped call once. Exceptions thrown by Invoke are discarded.
    /// </summary>
    internal class RetryQueueItem : IRetryQueueItem
    {
        private readonly object caller;
        private readonly MethodInfo method;
        private readonly object[] parameters;

        public RetryQueueItem(object caller, MethodInfo method, object[] parameters)
        {
            this.caller = caller;
            this.method = method;
            this.parameters = parameters;
        }

        public void Execute()
        {
            try
            {
                method.Invoke(caller, parameters);
            }
            catch { }
        }
    }

    internal class RetryQueueItem<T> : IRetryQueueItem
        where T : new()
    {
        private readonly object caller;
        private readonly MethodInfo method;
        private readonly object[] parameters;
        /// <summary>
        /// This is the source whose task Enqueue&lt;T&gt; handed back. Execute completes it exactly
        /// once, with either the replayed result or an error response.
        /// </summary>
        private readonly TaskCompletionSource<ServiceResponse<T>> tcs;

        public RetryQueueItem(object caller, MethodInfo method, object[] parameters, TaskCompletionSource<ServiceResponse<T>> tcs)
        {
            this.caller = caller;
            this.method = method;
            this.parameters = parameters;
            this.tcs = tcs;
        }

        /// <summary>
        /// This is async void. If the invocation throws or the result is not the expected Task
        /// type, the waiting caller gets an error response.
        /// </summary>
        public async void Execute()
        {
            try
            {
                var result = method.Invoke(caller, parameters);
                var typedResult = result as Task<ServiceResponse<T>>;
                tcs.SetResult(await typedResult);
            }
            catch (Exception ex)
            {
                tcs.SetResult(ServiceResponse<T>.ErrorResponse(ex));
            }
        }
    }
}

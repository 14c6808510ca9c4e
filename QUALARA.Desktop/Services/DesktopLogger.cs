/*
 * Keeps a bounded in-memory history of every LogMessage published on the relay, which Log exposes
 * in queue order from oldest to newest.
 */
using QUALARA.Core.Models.Messages;
using QUALARA.Core.Interfaces;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace QUALARA.Desktop.Services
{
    public class DesktopLogger
    {
        private readonly IMessageRelay messageRelay;
        private readonly ConcurrentQueue<LogMessage> log = new();
        public IEnumerable<LogMessage> Log => log;

        public DesktopLogger(IMessageRelay messageRelay)
        {
            this.messageRelay = messageRelay;
            this.messageRelay.Subscribe<LogMessage>(msg =>
            {
                // Only one entry is removed per message, so the queue settles at 4001 entries. For
                // example, at 4001 one is dequeued down to 4000 and the new one is enqueued back
                // up to 4001.
                if (log.Count > 4000)
                {
                    log.TryDequeue(out var _);
                }
                log.Enqueue(msg);
            });
        }
    }
}

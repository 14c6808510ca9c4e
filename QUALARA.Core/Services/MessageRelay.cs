/*
 * Passes messages between services through one Rx subject. A subscriber receives every published
 * message that is of its type or derived from it. Subject.OnNext calls each handler synchronously
 * on the publisher's thread. Disposing the returned handle unsubscribes.
 */
using QUALARA.Core.Interfaces;
using QUALARA.Core.Models.Messages;
using System;
using System.Reactive.Linq;
using System.Reactive.Subjects;

namespace QUALARA.Core.Services
{
    public class MessageRelay : IMessageRelay
    {
        private ISubject<MessageBase> relay = new Subject<MessageBase>();

        public IDisposable Subscribe<TMessage>(Action<TMessage> handler) where TMessage : MessageBase
            => relay.Where(m => m is TMessage).Subscribe(m => handler(m as TMessage));

        public void Publish<TMessage>(TMessage message) where TMessage : MessageBase => relay.OnNext(message);
    }
}

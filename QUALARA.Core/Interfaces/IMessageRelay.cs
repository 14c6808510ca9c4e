/*
 * Declares typed publish and subscribe for MessageBase messages. Each subscription returns an
 * IDisposable handle.
 */
using System;
using QUALARA.Core.Models.Messages;

namespace QUALARA.Core.Interfaces
{
    public interface IMessageRelay
    {
        void Publish<TMessage>(TMessage message) where TMessage : MessageBase;
        IDisposable Subscribe<TMessage>(Action<TMessage> handler) where TMessage : MessageBase;
    }
}

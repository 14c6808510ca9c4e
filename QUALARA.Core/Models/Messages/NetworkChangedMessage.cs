/*
 * Message carrying whether a network is available, fixed at construction.
 */
namespace QUALARA.Core.Models.Messages
{
    public class NetworkChangedMessage : MessageBase
    {
        public NetworkChangedMessage(bool networkAvailable)
            => NetworkAvailable = networkAvailable;

        public bool NetworkAvailable { get; }
    }
}

/*
 * Message carrying an alert type and the sender's own CancellationTokenSource instance, so
 * cancelling it from any holder signals every token drawn from that source.
 */
using System.Threading;
using QUALARA.Core.Models.DTO;

namespace QUALARA.Core.Models.Messages
{
    public class ShowDelayMessage : MessageBase
    {
        public ShowDelayMessage(AlertType alertType, CancellationTokenSource cancellationTokenSource)
        {
            AlertType = alertType;
            CancellationTokenSource = cancellationTokenSource;
        }

        public AlertType AlertType { get; }

        public CancellationTokenSource CancellationTokenSource { get; }
    }
}

/*
 * Empty message type signalling an alert was canceled; carries no data.
 */
namespace QUALARA.Core.Models.Messages
{
    public class AlertCanceledMessage : MessageBase
    {
    }
}

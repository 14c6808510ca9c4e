/*
 * Empty message type named for battery saver mode being off.
 */
namespace QUALARA.Core.Models.Messages
{
    public class BatterySaverModeOffMessage : MessageBase
    {        
    }
}

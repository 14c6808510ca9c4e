/*
 * Lists three E911 alert behaviors, numbered 1 to 3, so no member has the value 0.
 */
namespace QUALARA.Core.Models.DTO
{
    public enum E911AlertBehavior
    {
        AskWithTimeout = 1,
        AskAndWait,
        RaiseImmediately
    }
}

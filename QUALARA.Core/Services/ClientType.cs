/*
 * Lists client platforms with explicit values 1 to 5.
 */
namespace QUALARA.Core.Services
{
    public enum ClientType
    {
        IOS = 1,
        MacOS = 2,
        Windows = 3,
        Android = 4,
        Web = 5
    }

    
}

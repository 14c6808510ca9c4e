/*
 * Lists single, double and triple press types, numbered 0 to 2 by default.
 */
namespace QUALARA.Core.Models
{
    public enum PressTypeSetting
    {
        Single,
        Double,
        Triple
    }
}

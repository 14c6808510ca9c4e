/*
 * Empty result type for a password reset; holds no fields.
 */
namespace QUALARA.Core.Models.ServiceResponses
{
    public class PasswordResetResponse
    {        
    }
}

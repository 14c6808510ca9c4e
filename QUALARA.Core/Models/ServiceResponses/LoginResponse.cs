/*
 * Login result telling whether a new password is required.
 */
namespace QUALARA.Core.Models.ServiceResponses
{
    public class LoginResponse
    {
        public bool NewPasswordRequired { get; set; }
    }
}

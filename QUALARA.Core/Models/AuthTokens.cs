/*
 * Holds an access token and its refresh token as two strings.
 */
namespace QUALARA.Core.Models
{
    public class AuthTokens
    {
        public string Token { get; set; }
        public string RefreshToken { get; set; }
    }
}

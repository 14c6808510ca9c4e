/*
 * Declares raw HTTP token calls: exchanging a refresh token or authorization code, first SSO
 * sign-in, provider lookup by email and revocation. Each call returns the unparsed
 * HttpResponseMessage for the caller to interpret.
 */
using System.Net.Http;
using System.Threading.Tasks;

namespace QUALARA.Core.Interfaces
{
    public interface ICognitoClient
    {
        Task<HttpResponseMessage> RequestTokenUsingRefreshToken(string refreshToken, string clientId);
        Task<HttpResponseMessage> RequestTokenUsingAuthorizationCode(string authCode, string clientId, string redirectUri);
        Task<HttpResponseMessage> GetUserFirstSsoSignIn(string idToken);
        Task<HttpResponseMessage> GetSsoProvider(string email);
        Task<HttpResponseMessage> RevokeCognitoToken(string token, string clientId, string clientSecret = null);
    }
}

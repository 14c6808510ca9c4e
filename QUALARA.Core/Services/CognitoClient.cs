/*
 * Talks to the Cognito hosted domain and to the app API for the SSO flow. It exchanges a refresh
 * token or an authorization code for tokens, revokes a token, checks a user's first SSO sign-in
 * and looks up a company's SSO provider by email. Token and revoke requests go through
 * CallCognitoApi, which posts form data on a fresh HttpClient each time. The two API calls share
 * one long-lived client. The HttpResponseMessage is returned unread, so callers check status and
 * parse the body themselves.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;

namespace QUALARA.Core.Services
{
    public class CognitoClient : Interfaces.ICognitoClient
    {
        private readonly Configuration configuration;

        /// <summary>
        /// Built once from SSODomain, which ends with a slash, so the relative path appends
        /// directly.
        /// </summary>
        private string cognitoTokenUrl;
        private string revokeTokenEndpoint;
        /// <summary>
        /// Shared by the two API calls. Its default headers persist between calls.
        /// </summary>
        HttpClient _httpClient = new HttpClient();

        public CognitoClient(Configuration configuration)
        {
            this.configuration = configuration;

            cognitoTokenUrl = this.configuration.SSODomain + "token";
            revokeTokenEndpoint = this.configuration.SSODomain + "oauth2/revoke";
        }

        /// <summary>
        /// Standard refresh_token grant sent as form data. The response body carries the new
        /// tokens.
        /// </summary>
        public async Task<HttpResponseMessage> RequestTokenUsingRefreshToken(string refreshToken, string clientId)
        {
            var postData = new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>("grant_type", "refresh_token"),
                new KeyValuePair<string, string>("client_id", clientId),
                new KeyValuePair<string, string>("refresh_token", refreshToken)
            };
            return await CallCognitoApi(HttpMethod.Post, cognitoTokenUrl, postData);
        }

        /// <summary>
        /// Standard authorization_code grant. redirectUri must match the one used when the code was
        /// issued, or the token endpoint rejects the exchange.
        /// </summary>
        public async Task<HttpResponseMessage> RequestTokenUsingAuthorizationCode(string authCode, string clientId, string redirectUri)
        {
            var postData = new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>("grant_type", "authorization_code"),
                new KeyValuePair<string, string>("client_id", clientId),
                new KeyValuePair<string, string>("code", authCode),
                new KeyValuePair<string, string>("redirect_uri", redirectUri),
            };
            return await CallCognitoApi(HttpMethod.Post, cognitoTokenUrl, postData);
        }

        public async Task<HttpResponseMessage> RevokeCognitoToken(string token, string clientId, string clientSecret = null)
        {
            // With a client secret, the revoke request itself carries the Basic credentials.
            AuthenticationHeaderValue authorization = null;
            if (!string.IsNullOrEmpty(clientSecret))
            {
                // The Basic value is the base64 of the UTF-8 bytes of "clientId:clientSecret".
                string basicAuthHeaderValue = Convert.ToBase64String(Encoding.UTF8.GetBytes(clientId + ":" + clientSecret));
                authorization = new AuthenticationHeaderValue("Basic", basicAuthHeaderValue);
            }

            var postData = new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>("token", token),
                new KeyValuePair<string, string>("client_id", clientId),
            };

            return await CallCognitoApi(HttpMethod.Post, revokeTokenEndpoint, postData, authorization);
        }

        public async Task<HttpResponseMessage> GetUserFirstSsoSignIn(string idToken)
        {
            string apiUrl = configuration.ApiBaseUrl + "user/first-sso-sign-in";
            // This sets the header on the shared client, so later GetSsoProvider calls on this
            // instance send the same bearer token.
            _httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", idToken);
            return await _httpClient.GetAsync(apiUrl);
        }

        public async Task<HttpResponseMessage> GetSsoProvider(string email)
        {
            // EscapeDataString encodes characters such as '@' and '+', so the email reaches the
            // query string intact.
            string apiUrl = configuration.ApiBaseUrl + "sso-providers/get-company-sso-provider?email=" + Uri.EscapeDataString(email);
            return await _httpClient.GetAsync(apiUrl);
        }

        /// <summary>
        /// The method argument is not used to choose the verb: every request is a POST. The client
        /// is disposed after the response arrives. The response content is already buffered by
        /// then, so callers can still read it.
        /// </summary>
        private async Task<HttpResponseMessage> CallCognitoApi(HttpMethod method, string url, List<KeyValuePair<string, string>> formData, AuthenticationHeaderValue authorization = null)
        {
            using (var httpClient = new HttpClient())
            {
                httpClient.DefaultRequestHeaders.Authorization = authorization;
                var content = new FormUrlEncodedContent(formData);
                // Replaces the content headers so that Content-Type is exactly the bare
                // form-urlencoded type.
                content.Headers.Clear();
                content.Headers.Add("Content-Type", "application/x-www-form-urlencoded");

                return await httpClient.PostAsync(url, content);
            }
        }
    }
}

/*
 * Holds static helpers for sign-in: a check for whether a JWT payload carries the
 * custom:qualara_id claim, and builders for the SSO authorize and logout URLs. The claim check
 * splits the token, decodes the base64url payload with the private Base64UrlDecode and looks only
 * at key presence, not the value.
 */
using System;
using Newtonsoft.Json;

namespace QUALARA.Core.Services;

public static class AuthenticationHelpers
{
    /// <summary>
    /// Throws InvalidOperationException unless the token has exactly three dot-separated parts;
    /// decoding or JSON errors propagate to the caller.
    /// </summary>
    public static bool ContainsCustomQualaraId(this string jwtToken)
    {
        var tokenParts = jwtToken.Split('.');
        if (tokenParts.Length != 3)
        {
            throw new InvalidOperationException("Invalid JWT token format");
        }

        // Decode the Payload
        var payload = tokenParts[1];
        var decodedPayload = Base64UrlDecode(payload);

        // Convert payload from JSON string to dictionary
        var payloadDictionary =
            JsonConvert.DeserializeObject<System.Collections.Generic.Dictionary<string, object>>(decodedPayload);

        // Check for custom:qualara_id
        return payloadDictionary.ContainsKey("custom:qualara_id");
    }

    /// <summary>
    /// Only redirectUri and scope are percent-escaped; domain, identityProvider and clientId are
    /// inserted as given. The response type is always the authorization code flow.
    /// </summary>
    public static string BuildSsoUrl(string domain, string identityProvider, string redirectUri, string clientId,
        string scope)
    {
        var encodedRedirectUri = Uri.EscapeDataString(redirectUri);
        var encodedScope = Uri.EscapeDataString(scope);

        return $"{domain}/oauth2/authorize?identity_provider={identityProvider}&redirect_uri={encodedRedirectUri}&response_type=code&client_id={clientId}&scope={encodedScope}";
    }

    public static string BuildSsoLogoutUrl(string domain, string clientId, string logoutRedirectUri)
    {
        // logoutRedirectUri is inserted without escaping, unlike the redirect URI in BuildSsoUrl.
        return $"{domain}/logout?client_id={clientId}&logout_uri={logoutRedirectUri}";
    }

    /// <summary>
    /// Padding comes from the remainder: a length of 10 has 10 % 4 = 2, so Substring(2) appends
    /// "==". A remainder of 1 appends "===", which base64 decoding rejects with an exception.
    /// </summary>
    private static string Base64UrlDecode(string base64Url)
    {
        // Add padding if necessary
        var padded = base64Url.Length % 4 == 0
            ? base64Url
            : base64Url + "====".Substring(base64Url.Length % 4);
        // Decode Base64
        var base64 = padded.Replace("_", "/").Replace("-", "+");
        var bytes = Convert.FromBase64String(base64);
        return System.Text.Encoding.UTF8.GetString(bytes);
    }
}

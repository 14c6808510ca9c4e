/*
 * Supplies fixed endpoints, the Cognito client id, the SSO domain, scope and redirect, the sync
 * interval and the app version. Subclasses supply the platform facts: whether the device is
 * mobile, its client type and its device id. VersionInfo combines the client type number, the
 * version and the device id into one colon-separated string.
 */
using System;

namespace QUALARA.Core.Services
{
    public abstract class Configuration
    {

        public const bool IsDev = false;

        public string ApiBaseUrl
        {
            get
            {
                return "https://api.example/api/v2/";
            }
        }

        public string CognitoPoolId
        {
            get
            {
                return "YOUR_COGNITO_POOL_ID";
            }
        }

        public string CognitoClientId
        {
            get
            {
                return "YOUR_COGNITO_CLIENT_ID";
            }
        }

        public string WebPanelUrl
        {
            get
            {
                return "https://manage.example/";
            }
        }

        public string VersionNumber
        {
            get
            {
                return "2.5.1";
            }
        }

        // Cognito SSO configuration
        public string SSODomain
        {
            // Must end with a slash, because CognitoClient appends "token" and "oauth2/revoke" to
            // it directly.
            get
            {
                return "https://auth.example/";
            }
        }
        public string RedirectUri
        {
            get
            {
                return "jalrenix://";
            }
        }

        /// <summary>
        /// Space-separated OAuth scopes.
        /// </summary>
        public string Scope
        {
            get
            {
                return "aws.cognito.signin.user.admin email openid profile";
            }
        }

        public TimeSpan SynchronizationInterval
        {
            get
            {
                return TimeSpan.FromHours(2);
            }
        }

        public string VersionInfo
        {
            get
            {
                // With ClientType value 2 and DeviceId "abc", this gives "2:2.5.1:abc". A DeviceId
                // not yet set leaves the last part empty.
                return $"{(int)ClientType}:{VersionNumber}:{DeviceId}";
            }
        }

        public abstract bool IsMobile { get; }
        public abstract ClientType ClientType { get; }
        /// <summary>
        /// The setter is protected, so only subclasses assign it.
        /// </summary>
        public string DeviceId { get; protected set; }
    }
}

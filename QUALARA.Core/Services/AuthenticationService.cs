/*
 * Holds the signed-in user, the access token and the SSO refresh token, shared by the login flows
 * that subclasses supply through the abstract members. The constructor creates the synchronization
 * timer stopped. While it runs, each tick calls Synchronize, which reloads the current user and
 * the company footer and announces each change through the message relay. LogoutAsync revokes the
 * SSO refresh token if one is held, clears stored tokens, stops the timer, and drops the user and
 * password. It publishes LogoutMessage last, so subscribers such as the retry queue and settings
 * service reset after the user is gone.
 */
using QUALARA.Core.Interfaces;
using QUALARA.Core.Models;
using QUALARA.Core.Models.DTO;
using QUALARA.Core.Models.Messages;
using QUALARA.Core.Models.ServiceResponses;
using Microsoft.IdentityModel.Tokens;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.IdentityModel.Tokens.Jwt;
using System.Threading;
using System.Threading.Tasks;
using User = QUALARA.Core.Models.DTO.User;

namespace QUALARA.Core.Services
{
    public abstract class AuthenticationService : IAuthenticationService
    {
        protected readonly IMessageRelay messageRelay;
        protected readonly IApiClient apiClient;
        protected readonly ICognitoClient cognitoClient;
        protected readonly ICredentialsManager credentialsManager;
        /// <summary>
        /// Created with infinite due time and period, so it does nothing until Change is called
        /// with real intervals.
        /// </summary>
        protected readonly Timer synchronizationTimer;
        protected readonly Configuration configuration;
        /// <summary>
        /// Cleared on logout together with CurrentUser.
        /// </summary>
        protected string password;
        /// <summary>
        /// Starts at InitialSso. The base class never changes it.
        /// </summary>
        protected SsoAuthState _ssoUserState = SsoAuthState.InitialSso;

        public abstract Task<ServiceResponse<LoginResponse>> Login(string username, string password, bool rememberUser);
        public abstract Task<ServiceResponse<LoginResponse>> LoginWithNewPassword(string username, string newPassword, bool rememberUser);
        public abstract Task<bool> RefreshToken();
        public abstract Task<ServiceResponse<PasswordResetResponse>> RequestPasswordReset(string username);
        public abstract Task<ServiceResponse<PasswordResetResponse>> ResetPassword(string newPassword, string token);
        public abstract string GetSsoProviderRedirectUrl(string email);
        public abstract Task<string> GetSsoProviderAsync(string email);
        public abstract Task HandleRedirectUrl(string url);
        public abstract void SetUserEmail(string userEmail);
        public abstract Task ExecuteSsoLogin(string token, string refreshToken = null);

        public AuthenticationService(
            IMessageRelay messageRelay,
            IApiClient apiClient,
            ICredentialsManager credentialsManager,
            Configuration configuration,
            ICognitoClient cognitoClient)
        {
            this.messageRelay = messageRelay;
            this.apiClient = apiClient;
            this.cognitoClient = cognitoClient;
            this.credentialsManager = credentialsManager;
            this.configuration = configuration;

            // Timer callbacks return void, so Synchronize catches its own errors to keep them from
            // escaping the timer thread.
            synchronizationTimer = new Timer(async _ => await Synchronize(), null, Timeout.Infinite, Timeout.Infinite);
        }

        public User CurrentUser { get; protected set; }
        public string Token { get; protected set; }
        public string SsoRefreshToken { get; protected set; }

        /// <summary>
        /// With no SSO refresh token, the revoke step and the clearing of Token and stored tokens
        /// in the finally block are skipped. The rest still runs.
        /// </summary>
        public virtual async Task LogoutAsync()
        {
            if (!string.IsNullOrWhiteSpace(SsoRefreshToken))
            {
                try
                {
                    // No client secret is passed, so the revoke request goes out without a Basic
                    // authorization header.
                    await cognitoClient.RevokeCognitoToken(SsoRefreshToken, configuration.CognitoClientId);
                }
                catch (Exception e)
                {
                    // A failed revocation, for example offline, still ends the session here.
                    messageRelay.Publish(LogMessage.Info($"Failed to revoke the SSO token. Error: {e.Message}"));
                }
                finally
                {
                    // Runs whether or not revocation succeeded, so local tokens are always dropped
                    // once an SSO session ends.
                    await credentialsManager.ClearAuthTokens();
                    Token = null;
                    SsoRefreshToken = null;
                }
            }

            synchronizationTimer.Change(Timeout.Infinite, Timeout.Infinite);
            CurrentUser = null;
            password = null;

            messageRelay.Publish(new LogoutMessage());
        }

        /// <summary>
        /// Returns at once when no one is signed in.
        /// </summary>
        public async Task Synchronize()
        {
            if (CurrentUser == null) return;

            try
            {
                var userResponse = await apiClient.GetCurrentUser();
                // A reply that arrives after logout is dropped, so the user stays signed out.
                if (!userResponse.Error && CurrentUser != null)
                {
                    CurrentUser = userResponse.Value;
                    messageRelay.Publish(new UserUpdatedMessage());
                }

                // If a logout cleared CurrentUser during the first call, the company id falls back
                // to 0. Any exception from either call is swallowed by the empty catch.
                var companyResponse = await apiClient.GetCompany(CurrentUser?.CompanyId ?? 0);
                if (!companyResponse.Error)
                {
                    messageRelay.Publish(new FooterMessage
                    {
                        Content = companyResponse.Value?.FooterNote
                    });
                }
            }
            catch { }
        }

        /// <summary>
        /// Represents the SSO authentication state of the user.
        /// </summary>
        protected enum SsoAuthState
        {
            /// <summary>
            /// Initial state to determine if the user is in the SSO flow.
            /// </summary>
            InitialSso = 0,

            /// <summary>
            /// User is logged in via SSO.
            /// </summary>
            SsoUserLoggedIn = 1,

            /// <summary>
            /// User is logged in with a regular token.
            /// </summary>
            RegularUserLoggedIn = 2,

            /// <summary>
            /// A second token is awaited.
            /// </summary>
            AwaitingSecondToken = 3,

            /// <summary>
            /// The SSO token has expired.
            /// </summary>
            SsoTokenExpired = 4
        }
    }
}

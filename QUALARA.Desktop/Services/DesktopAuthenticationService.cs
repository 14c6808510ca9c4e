/*
 * Desktop authentication on top of the shared AuthenticationService. Password login, the
 * new-password challenge and password reset run in script. Their results come back as strings
 * through JSInvokable callbacks that complete the pending TaskCompletionSource. SSO opens a script
 * window, and the returned code reaches ReceiveSsoCode, which exchanges it through the Cognito
 * client. _ssoUserState then moves from InitialSso either straight to login or to
 * AwaitingSecondToken for a second redirect, ending in SsoUserLoggedIn. RefreshToken picks its
 * path from that state. DoLogin and DoSsoLogin finish both flows: they load the user, remember
 * them, publish company data, restart synchronization and publish LoginMessage.
 */
using Microsoft.JSInterop;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using QUALARA.Core.Interfaces;
using QUALARA.Core.Models;
using QUALARA.Core.Models.DTO;
using QUALARA.Core.Models.Messages;
using QUALARA.Core.Models.ServiceResponses;
using QUALARA.Core.Services;
using System.IdentityModel.Tokens.Jwt;
using Microsoft.IdentityModel.Tokens;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using QUALARA.Core.ViewModels;

namespace QUALARA.Desktop.Services
{
    public class DesktopAuthenticationService : AuthenticationService
    {
        private readonly IJSRuntime js;
        /// <summary>
        /// Passed on each script call so the script can reach SetLoginResult,
        /// SetPasswordResetResult and ReceiveSsoCode on this instance.
        /// </summary>
        private readonly DotNetObjectReference<DesktopAuthenticationService> objRef;
        private readonly INavigationService navigation;

        /// <summary>
        /// Used to re-login regular users in RefreshToken and as the email for the SSO provider
        /// lookup. Set by DoLogin or SetUserEmail and cleared by LogoutAsync.
        /// </summary>
        private string username;
        /// <summary>
        /// Holds the one pending script login. A new login replaces it, so a callback completes
        /// only the latest request, and null makes SetLoginResult a no-op.
        /// </summary>
        private TaskCompletionSource<string> loginResult;
        private TaskCompletionSource<string> passwordResetResult;

        public DesktopAuthenticationService(IJSRuntime js, IApiClient apiClient, IMessageRelay messageRelay, ICredentialsManager credentialsManager, Configuration configuration, INavigationService navigation, ICognitoClient cognitoClient) : base(messageRelay, apiClient, credentialsManager, configuration, cognitoClient)
        {
            this.js = js;
            this.navigation = navigation;
            objRef = DotNetObjectReference.Create(this);

            // Each TokenExpiredMessage starts a refresh from an async lambda, so the publisher
            // does not wait for it.
            messageRelay.Subscribe<TokenExpiredMessage>(async _ =>  await RefreshToken());
        }

        /// <summary>
        /// The script replies with one string. "ERROR" plus text becomes an error with the first
        /// five characters cut, e.g. "ERRORBad password" gives "Bad password".
        /// "NEW_PASSWORD_REQUIRED" asks the caller to use LoginWithNewPassword. Any other string is
        /// taken as the token.
        /// </summary>
        public override async Task<ServiceResponse<LoginResponse>> Login(string username, string password, bool rememberUser)
        {
            loginResult = new TaskCompletionSource<string>();
            await js.InvokeVoidAsync("login", username, password, objRef);
            // This waits until the script calls SetLoginResult. No timeout is applied here.
            var result = await loginResult.Task;
            loginResult = null;
            if (result.StartsWith("ERROR"))
            {
                return ServiceResponse<LoginResponse>.ErrorResponse(result[5..]);
            }
            if (result == "NEW_PASSWORD_REQUIRED") return new ServiceResponse<LoginResponse>(new LoginResponse { NewPasswordRequired = true });
            Token = result;
            // This parses the string as a JWT, so a reply that is not a JWT throws here before
            // DoLogin.
            LogInfoAboutTokenExpiration(Token);
            return await DoLogin(username, password, rememberUser, false);
        }

        /// <summary>
        /// Uses the same reply protocol as Login. The script gets only the new password. Passing
        /// true makes DoLogin set the user's Status to 4 and save it.
        /// </summary>
        public override async Task<ServiceResponse<LoginResponse>> LoginWithNewPassword(string username, string newPassword, bool rememberUser)
        {
            loginResult = new TaskCompletionSource<string>();
            await js.InvokeVoidAsync("loginWithNewPassword", newPassword, objRef);
            var result = await loginResult.Task;
            if (result.StartsWith("ERROR"))
            {
                return ServiceResponse<LoginResponse>.ErrorResponse(result[5..]);
            }
            Token = result;
            return await DoLogin(username, newPassword, rememberUser, true);
        }


        /// <summary>
        /// SSO states ask Cognito for a new id token with the stored refresh token. A failed
        /// response logs out and returns false. Regular users log in again with the kept username
        /// and password, without rewriting the remembered user. Every other state, and any
        /// exception, returns false.
        /// </summary>
        public override async Task<bool> RefreshToken()
        {
            try
            {
                if (_ssoUserState == SsoAuthState.SsoUserLoggedIn || _ssoUserState == SsoAuthState.SsoTokenExpired)
                {
                    // SsoRefreshToken itself is not replaced. The same refresh token is stored
                    // again alongside the new id token below.
                    var response = await cognitoClient.RequestTokenUsingRefreshToken(SsoRefreshToken, configuration.CognitoClientId);

                    if (!response.IsSuccessStatusCode)
                    {
                        string errorDetails = await response.Content.ReadAsStringAsync();
                        messageRelay.Publish(LogMessage.Info($"Failed to refresh SSO token. Error: {errorDetails})"));
                        await LogoutAsync();
                        return false;
                    }

                    var responseBody = await response.Content.ReadAsStringAsync();
                    var jsonResponse = JsonConvert.DeserializeObject<Dictionary<string, string>>(responseBody);
                    // A response without id_token leaves Token null, and that null is passed on to
                    // the API client and storage.
                    var newIdToken = jsonResponse.TryGetValue("id_token", out var idToken) ? idToken : null;

                    Token = newIdToken;
                    apiClient.SetToken(Token);
                    await credentialsManager.SetAuthTokens(Token, SsoRefreshToken);
                    LogInfoAboutTokenExpiration(Token);


                    return true;
                }
                else if (_ssoUserState == SsoAuthState.RegularUserLoggedIn)
                {
                    // This runs the full Login path again, so DoLogin restarts the synchronization
                    // timer and publishes LoginMessage again.
                    var result = await Login(username, password, false);
                    return !result.Error;
                }

                return false;
            }
            catch (Exception e)
            {
                messageRelay.Publish(LogMessage.Info($"Failed while refreshing token. Error: {e.Message}"));
                return false;
            }
        }

        /// <summary>
        /// The state is reset before the base logout, so the next SSO code is treated as a first
        /// token again.
        /// </summary>
        public override async Task LogoutAsync()
        {
            username = null;
            _ssoUserState = SsoAuthState.InitialSso;
            await base.LogoutAsync();
        }

        /// <summary>
        /// Uses the same "ERROR" prefix protocol as Login, but completes through
        /// passwordResetResult. Success returns an empty response.
        /// </summary>
        public override async Task<ServiceResponse<PasswordResetResponse>> RequestPasswordReset(string username)
        {
            passwordResetResult = new TaskCompletionSource<string>();
            await js.InvokeVoidAsync("requestPasswordReset", username, objRef);
            var result = await passwordResetResult.Task;
            passwordResetResult = null;
            if (result.StartsWith("ERROR"))
            {
                return ServiceResponse<PasswordResetResponse>.ErrorResponse(result[5..]);
            }
            return new ServiceResponse<PasswordResetResponse>();
        }        

        public override async Task<ServiceResponse<PasswordResetResponse>> ResetPassword(string newPassword, string token)
        {
            passwordResetResult = new TaskCompletionSource<string>();
            await js.InvokeVoidAsync("resetPassword", newPassword, token, objRef);
            var result = await passwordResetResult.Task;
            passwordResetResult = null;
            if (result.StartsWith("ERROR"))
            {
                return ServiceResponse<PasswordResetResponse>.ErrorResponse(result[5..]);
            }
            return new ServiceResponse<PasswordResetResponse>();
        }

        /// <summary>
        /// Only opens the window. The outcome arrives later, when the script calls ReceiveSsoCode.
        /// </summary>
        public async override Task HandleRedirectUrl(string url)
        {
            await js.InvokeVoidAsync("openSsoWindow", url, objRef);
        }

        [JSInvokable]
        public void SetLoginResult(string result)
        {
            // Callbacks that arrive while no request is pending are dropped by the
            // null-conditional call.
            loginResult?.SetResult(result);
        }

        [JSInvokable]
        public void SetPasswordResetResult(string result)
        {
            passwordResetResult?.SetResult(result);
        }

        /// <summary>
        /// Trailing slashes are trimmed, so a configured domain ending in '/' gives the same base
        /// as one without it. Any exception while building the URL is logged and yields null, which
        /// HandleInitialToken treats as "do not redirect".
        /// </summary>
        public override string GetSsoProviderRedirectUrl(string identityProvider)
        {
            try
            {
                var clientId = configuration.CognitoClientId;
                var cognitoDomain = configuration.SSODomain.TrimEnd('/');
                var redirectUri = configuration.RedirectUri;
                var scope = configuration.Scope;
                var url = AuthenticationHelpers.BuildSsoUrl(cognitoDomain, identityProvider, redirectUri, clientId, scope);

                return url;
            }
            catch (Exception ex)
            {
                messageRelay.Publish(LogMessage.Info($"Error while creating redirect URL: {ex.Message})"));
                return null;
            }
        }

        /// <summary>
        /// Returns the "provider" field of the JSON body. The result is null for a non-success
        /// status, a missing field or any exception.
        /// </summary>
        public async override Task<string> GetSsoProviderAsync(string email)
        {
            try
            {
                var response = await cognitoClient.GetSsoProvider(email);

                if (response.IsSuccessStatusCode)
                {
                    var content = await response.Content.ReadAsStringAsync();

                    var json = JObject.Parse(content);

                    return json.Value<string>("provider");
                }
            }
            catch (Exception e)
            {
                messageRelay.Publish(LogMessage.Info($"Cannot get an identity provider name. Error: {e.Message})"));
                return null;
            }
            return null;


        }

        /// <summary>
        /// Only the first email is kept until LogoutAsync clears the field, so later calls cannot
        /// overwrite a known user.
        /// </summary>
        public override void SetUserEmail(string userEmail)
        {
            if (string.IsNullOrEmpty(username))
            {
                username = userEmail;
            }
        }

        /// <summary>
        /// Called by the script with the SSO authorization code, and an empty code is ignored. A
        /// failed exchange logs out. The tokens are kept in memory and in storage before the state
        /// switch, and states other than the two handled keep the tokens without logging in.
        /// Exceptions are logged, not rethrown, since the caller is script.
        /// </summary>
        [JSInvokable]
        public async Task ReceiveSsoCode(string authCode)
        {
            if (!string.IsNullOrEmpty(authCode))
            {
                try
                {
                    var response = await cognitoClient.RequestTokenUsingAuthorizationCode(authCode, configuration.CognitoClientId, configuration.RedirectUri);

                    if (!response.IsSuccessStatusCode)
                    {
                        string errorDetails = await response.Content.ReadAsStringAsync();
                        messageRelay.Publish(LogMessage.Info($"An Error occured while fetching tokens: {errorDetails}"));
                        await LogoutAsync();
                        return;
                    }

                    var responseBody = await response.Content.ReadAsStringAsync();

                    var jsonResponse = JsonConvert.DeserializeObject<Dictionary<string, string>>(responseBody);
                    var newIdToken = jsonResponse.TryGetValue("id_token", out var idToken) ? idToken : null;
                    var newRefreshToken = jsonResponse.TryGetValue("refresh_token", out var refreshToken) ? refreshToken : null;

                    Token = newIdToken;
                    SsoRefreshToken = newRefreshToken;

                    await credentialsManager.SetAuthTokens(newIdToken, newRefreshToken);

                    switch (_ssoUserState)
                    {
                        case SsoAuthState.InitialSso:
                            await HandleInitialToken(Token);
                            break;
                        case SsoAuthState.AwaitingSecondToken:
                            await HandleSecondToken(Token);
                            break;
                    }
                }
                catch (Exception ex)
                {
                    messageRelay.Publish(LogMessage.Info($"An error occured during SSO authentication: {ex.Message}"));
                }
            }
        }

        /// <summary>
        /// The state becomes SsoUserLoggedIn only after navigation. When DoSsoLogin reports an
        /// error, the state and the current page stay as they were.
        /// </summary>
        public override async Task ExecuteSsoLogin(string token, string refreshToken = null)
        {
            if ((await DoSsoLogin(token, refreshToken)).Error) return;
            await navigation.NavigateTo<MainViewModel>();
            _ssoUserState = SsoAuthState.SsoUserLoggedIn;
        }

        private async Task<ServiceResponse<LoginResponse>> DoLogin(string username, string password, bool rememberUser, bool updateUserStatus)
        {
            // These assignments fill the fields that RefreshToken later uses to log the user in
            // again.
            this.username = username;
            this.password = password;

            apiClient.SetToken(Token);
            var response = await apiClient.GetCurrentUser();
            if (response.Error) return ServiceResponse<LoginResponse>.ErrorResponse("Could not get user data");
            CurrentUser = response.Value;
            if (updateUserStatus)
            {
                CurrentUser.Status = 4;
                await apiClient.UpdateUser(CurrentUser);
            }

            username = username.Trim().ToLower();
            if (rememberUser) await credentialsManager.SetRememberedUser(username, password);

            await SetAdditionalCompanyData();

            // Restarts synchronization with the configured interval as both the first delay and
            // the period.
            synchronizationTimer.Change(configuration.SynchronizationInterval, configuration.SynchronizationInterval);

            _ssoUserState = SsoAuthState.RegularUserLoggedIn;
            messageRelay.Publish(new LoginMessage());
            return new ServiceResponse<LoginResponse>();
        }

        /// <summary>
        /// An expired token moves the state to SsoTokenExpired so that RefreshToken takes the SSO
        /// path. Its boolean result is not checked, so GetCurrentUser below decides the outcome.
        /// </summary>
        private async Task<ServiceResponse<LoginResponse>> DoSsoLogin(string token, string refreshToken = null)
        {
            Token = token;
            apiClient.SetToken(token);
            if(refreshToken != null) SsoRefreshToken = refreshToken;

            if (!apiClient.CheckTokenValidity(Token))
            {
                messageRelay.Publish(LogMessage.Info("Auth token expired, refreshing"));
                _ssoUserState = SsoAuthState.SsoTokenExpired;
                await RefreshToken();
            }

            var response = await apiClient.GetCurrentUser();

            if (response.Error)
            {
                return ServiceResponse<LoginResponse>.ErrorResponse("Could not get user data");
            }

            CurrentUser = response.Value;

            // Replaces any remembered user with the SSO email and no password. A stored password
            // is removed only when a user had been remembered.
            if (await credentialsManager.ClearRememberedUser())
            {
                await credentialsManager.SetRememberedUser(CurrentUser.Email);
            }

            await SetAdditionalCompanyData();

            if (!configuration.IsMobile) synchronizationTimer.Change(configuration.SynchronizationInterval, configuration.SynchronizationInterval);

            messageRelay.Publish(new LoginMessage());
            return new ServiceResponse<LoginResponse>();
        }

        private async Task SetAdditionalCompanyData()
        {
            messageRelay.Publish(LogMessage.Info($"Logging in as {CurrentUser.Id} ({CurrentUser.PermissionLevel})"));
            // A missing CompanyId is sent as 0. When the company call has no value, both messages
            // carry null content.
            var company = await apiClient.GetCompany(CurrentUser?.CompanyId ?? 0);
            messageRelay.Publish(new FooterMessage { Content = company.Value?.FooterNote });
            messageRelay.Publish(new UpdateStatusMessage { IsUpdateOn = company.Value?.IsUpdateOn });
        }

        /// <summary>
        /// A token that already carries the custom id logs in at once. Otherwise the first sign-in
        /// is registered, the provider is looked up from the stored email, and a second redirect is
        /// opened. The state moves to AwaitingSecondToken only when a URL was built, so the next
        /// code goes to HandleSecondToken.
        /// </summary>
        private async Task HandleInitialToken(string idToken)
        {
            if (AuthenticationHelpers.ContainsCustomQualaraId(idToken))
            {
                await ExecuteSsoLogin(idToken);
                return;
            }

            var response = await cognitoClient.GetUserFirstSsoSignIn(idToken);

            if (response.IsSuccessStatusCode)
            {
                var identityProvider = await GetSsoProviderAsync(username);
                var redirectUrl = GetSsoProviderRedirectUrl(identityProvider);

                if (!string.IsNullOrWhiteSpace(redirectUrl))
                {
                    _ssoUserState = SsoAuthState.AwaitingSecondToken;
                    await HandleRedirectUrl(redirectUrl);
                }
            }
            else
            {
                string errorDetails = await response.Content.ReadAsStringAsync();
                messageRelay.Publish(LogMessage.Info($"First time SSO login failed: {errorDetails})"));
            }
        }

        /// <summary>
        /// The second token logs in directly, with no check for the custom id.
        /// </summary>
        private async Task HandleSecondToken(string accessToken)
        {
            await ExecuteSsoLogin(accessToken);
        }

        /// <summary>
        /// ValidTo is in UTC and is converted to local time only for the log text.
        /// </summary>
        private void LogInfoAboutTokenExpiration(string token)
        {
            JwtSecurityToken jwtSecurityToken = new JwtSecurityToken(token);
            messageRelay.Publish(LogMessage.Info($"Auth Token valid until: {jwtSecurityToken.ValidTo.ToLocalTime()}"));
        }
    }
}

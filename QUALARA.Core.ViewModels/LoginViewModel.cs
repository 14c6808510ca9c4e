/*
 * Drives the sign-in screen through its regular, single sign-on, new-password and password-reset
 * flows. The mode flags RegularLogin, NewPasswordRequired and PasswordResetRequested, together
 * with IsBusy and Username, feed the commands' CanExecute predicates, so the setters of those
 * values raise CanExecuteChanged on the commands that read them. Initialize does its work once per
 * instance, restoring a session from stored tokens or a remembered user. Login attempts first ask
 * the authentication service whether the email belongs to an SSO provider and redirect there;
 * otherwise they send the password, and on success they synchronize and navigate to the main view.
 */
using System.Linq.Expressions;
using QUALARA.Core.Interfaces;
using QUALARA.Core.ViewModels.Base;
using System.Threading.Tasks;
using QUALARA.Core.Models;
using QUALARA.Core.Utilities;
using QUALARA.Core.Models.Messages;

namespace QUALARA.Core.ViewModels
{
    public class LoginViewModel : ViewModelBase
    {
        private readonly ICredentialsManager credentialsManager;
        private readonly IAuthenticationService authenticationService;
        private readonly INavigationService navigation;
        private readonly IMessageRelay messageRelay;
        private bool initialized = false;

        public LoginViewModel(ICredentialsManager credentialsManager, IAuthenticationService authenticationService, INavigationService navigation, IMessageRelay messageRelay)
        {
            this.authenticationService = authenticationService;
            this.credentialsManager = credentialsManager;
            this.navigation = navigation;
            this.messageRelay = messageRelay;
            
            // Login and RequestPasswordReset need regular mode, a non-blank username and no
            // pending call; LoginByProvidedEmail ignores the mode. Password is not part of any
            // predicate.
            Login = new Command(ExecuteLogin, () => regularLogin && !isBusy && !string.IsNullOrWhiteSpace(username));
            LoginByProvidedEmail = new Command(async () => await ExecuteLoginByProvidedEmail(), () => !isBusy && !string.IsNullOrWhiteSpace(username));
            RequestPasswordReset = new Command(ExecuteRequestPasswordReset, () => regularLogin && !isBusy && !string.IsNullOrWhiteSpace(username));
            SetupNewPassword = new Command(ExecuteSetupNewPassword, () => newPasswordRequired && !isBusy);
            ResetPassword = new Command(ExecuteResetPassword, () => passwordResetRequested && !isBusy);
            // Cancel returns to regular mode and clears the reset code and new password; the
            // new-password and reset flows call it on success to leave their forms.
            Cancel = new Command(() => {
                NewPassword = null;
                ResetCode = null;
                NewPasswordRequired = false;
                PasswordResetRequested = false;
                RegularLogin = true;
                return Task.CompletedTask;
            });

            OpenTermsAndConditions = new Command(() => OpenUrl("https://vendor.example/terms-of-use/"));
            OpenPrivacyPolicy = new Command(() => OpenUrl("https://vendor.example/privacy-policy/"));
            OpenEULA = new Command(() => OpenUrl("https://vendor.example/eula/"));
            OpenSignUp = new Command(() => OpenUrl("https://manage.vendor.example/signup"));
            OpenWebsite = new Command(() => OpenUrl("https://vendor.example/"));
        }

        private string username;
        private string password;
        private bool rememberMe;
        private bool error;
        private bool isBusy;
        private bool newPasswordRequired;
        private bool passwordResetRequested;
        private string resetCode;
        private string newPassword;
        private string errorMessage;
        /// <summary>
        /// Null until an SSO lookup has run; after that, true when a provider name came back.
        /// </summary>
        private bool? isEnterpriseEmail = null;
        private bool regularLogin = true;

        public string Username
        {
            get { return username; }
            set
            {
                Set(ref username, value);
                // Username feeds three CanExecute predicates, so each edit re-evaluates those
                // commands.
                Login.RaiseCanExecuteChanged();
                LoginByProvidedEmail.RaiseCanExecuteChanged();
                RequestPasswordReset.RaiseCanExecuteChanged();
            }
        }

        public string Password
        {
            get { return password; }
            set
            {
                Set(ref password, value);
                Login.RaiseCanExecuteChanged();
            }
        }

        public bool RememberMe
        {
            get { return rememberMe; }
            set { Set(ref rememberMe, value); }
        }

        public bool? IsEnterpriseEmail
        {
            get { return isEnterpriseEmail; }
            set
            {
                Set(ref isEnterpriseEmail, value);
                ResetPassword.RaiseCanExecuteChanged();
                Login.RaiseCanExecuteChanged();
            }
        }

        public bool Error
        {
            get { return error; }
            set { Set(ref error, value); }
        }

        public bool IsBusy
        {
            get { return isBusy; }
            set
            {
                // IsBusy appears in five predicates, and raising them all disables those commands
                // for the length of each awaited call.
                Set(ref isBusy, value);
                Login.RaiseCanExecuteChanged();
                LoginByProvidedEmail.RaiseCanExecuteChanged();
                SetupNewPassword.RaiseCanExecuteChanged();
                RequestPasswordReset.RaiseCanExecuteChanged();
                ResetPassword.RaiseCanExecuteChanged();
            }
        }

        public bool RegularLogin
        {
            get { return regularLogin; }
            set
            {
                Set(ref regularLogin, value);
                ResetPassword.RaiseCanExecuteChanged();
                Login.RaiseCanExecuteChanged();
                RequestPasswordReset.RaiseCanExecuteChanged();
            }
        }

        public bool NewPasswordRequired
        {
            get { return newPasswordRequired; }
            set
            {
                Set(ref newPasswordRequired, value);
                SetupNewPassword.RaiseCanExecuteChanged();
            }
        }

        public bool PasswordResetRequested
        {
            get { return passwordResetRequested; }
            set
            {
                Set(ref passwordResetRequested, value);
                ResetPassword.RaiseCanExecuteChanged();
            }
        }

        public string ResetCode
        {
            get { return resetCode; }
            set { Set(ref resetCode, value); }
        }

        public string NewPassword
        {
            get { return newPassword; }
            set { Set(ref newPassword, value); }
        }

        public string ErrorMessage
        {
            get { return errorMessage; }
            set { Set(ref errorMessage, value); }
        }

        public Command Login { get; private set; }
        public Command LoginByProvidedEmail { get; private set; }
        public Command SetupNewPassword { get; private set; }
        public Command RequestPasswordReset { get; private set; }
        public Command ResetPassword { get; private set; }
        public Command Cancel { get; private set; }

        public Command OpenTermsAndConditions { get; private set; }
        public Command OpenPrivacyPolicy { get; set; }
        public Command OpenEULA { get; set; }
        public Command OpenSignUp { get; set; }
        public Command OpenWebsite { get; set; }

        public async Task Initialize()
        {
            // On a repeat call the password is blanked unless RememberMe is set, and no automatic
            // login is tried.
            if (initialized)
            {
                if (!rememberMe)
                    Password = string.Empty;

                return;
            }

            // The flag is set before the awaits, so a second call arriving while they run takes
            // the early return instead of restoring twice.
            initialized = true;

            IsBusy = true;
            var remembered = await credentialsManager.GetRememberedUser();
            var tokens = await credentialsManager.GetAuthTokens();

            // Stored tokens take priority. With a non-empty token the session resumes through
            // ExecuteSsoLogin and the remembered password is never used; only the remembered
            // username is copied into the field.
            if (tokens != null && !string.IsNullOrEmpty(tokens.Token))
            {
                if (remembered != null)
                    Username = remembered.Username;

                await authenticationService.ExecuteSsoLogin(tokens.Token, tokens.RefreshToken);

                IsBusy = false;
                return;
            }

            if (remembered != null)
            {
                RememberMe = true;
                Username = remembered.Username;
                Password = remembered.Password;

                // A remembered user with a saved password is logged in automatically. With only a
                // username, the fields are filled and the user signs in by hand.
                if (!string.IsNullOrWhiteSpace(Password))
                    await ExecuteLogin();      
            }
            IsBusy = false;
        }

        private async Task ExecuteLogin()
        {
            try
            {
                Error = false;
                ErrorMessage = string.Empty;

                // This check reads the field directly because Initialize calls this method without
                // going through the command's CanExecute.
                if (string.IsNullOrWhiteSpace(username))
                {
                    Error = true;
                    ErrorMessage = "Email cannot be empty.";
                    return;
                }

                if (!IsEmailValid())
                    return;

                IsBusy = true;

                // The email is trimmed for the lookup; an empty or null provider name means a
                // regular account.
                var providerName = await authenticationService.GetSsoProviderAsync(username.Trim());
                isEnterpriseEmail = !string.IsNullOrEmpty(providerName);

                if (isEnterpriseEmail == true)
                {
                    await ExecuteSingleSignOn(providerName);
                    return;
                }

                // With no SSO provider and an empty password, nothing is sent and the method only
                // clears IsBusy.
                if (!string.IsNullOrEmpty(password))
                {
                    await HandleRegularLogin();
                    return;
                }
            }
            finally
            {
                // Runs on every exit, including the validation returns and a lookup that throws.
                IsBusy = false;
            }
        }

        private async Task HandleRegularLogin()
        {
            IsBusy = true;
            try
            {
                var response = await authenticationService.Login(username.Trim(), password, rememberMe);

                // IsBusy is cleared before the outcome is applied, so the mode changes below
                // re-evaluate the commands with the call finished; the finally covers a Login call
                // that throws.
                IsBusy = false;
                if (response.Error)
                {
                    Error = true;
                    ErrorMessage = response.Message;
                }
                else if (response.Value.NewPasswordRequired)
                {
                    // The server asked for a new password: leaving regular mode disables Login and
                    // enables SetupNewPassword, which reuses the same username.
                    RegularLogin = false;
                    NewPasswordRequired = true;
                }
                else
                {
                    // Stored auth tokens are cleared after a password login, so the next
                    // first-time Initialize does not take the token path with older tokens.
                    await credentialsManager.ClearAuthTokens();
                    await authenticationService.Synchronize();
                    await navigation.NavigateTo<MainViewModel>();
                }
            }
            finally
            {
                IsBusy = false;
            }
        }

        private async Task ExecuteSetupNewPassword()
        {
            Error = false;
            ErrorMessage = string.Empty;

            IsBusy = true;
            // Sends the username from the first attempt with the new password and the current
            // RememberMe choice.
            var response = await authenticationService.LoginWithNewPassword(username, newPassword, rememberMe);
            IsBusy = false;

            if (response.Error)
            {
                Error = true;
                ErrorMessage = response.Message;
            }
            else
            {
                // Cancel resets the mode flags to regular login before navigating away.
                Cancel.Execute(null);
                await navigation.NavigateTo<MainViewModel>();
            }
        }

        private async Task ExecuteRequestPasswordReset()
        {
            Error = false;

            IsBusy = true;
            var response = await authenticationService.RequestPasswordReset(username);
            IsBusy = false;

            if (response.Error)
                Error = true;
            else
            {
                // On success the screen moves to the reset form, where ResetPassword becomes
                // available.
                RegularLogin = false;
                PasswordResetRequested = true;
            }
        }

        private async Task ExecuteResetPassword()
        {
            Error = false;

            IsBusy = true;
            // Only the new password and the reset code are passed; the username is not sent here.
            var response = await authenticationService.ResetPassword(newPassword, resetCode);
            IsBusy = false;

            if (response.Error)
            {
                Error = true;
                ErrorMessage = response.Message;
            }
            else
                Cancel.Execute(null);
        }

        private Task OpenUrl(string url)
        {
            // The view model only publishes the request; a subscriber to OpenUrlMessage acts on
            // it, and IsWebPanel is false for all five pages.
            messageRelay.Publish(new OpenUrlMessage() { IsWebPanel = false, Url = url });
            return Task.CompletedTask;
        }

        private async Task ExecuteLoginByProvidedEmail()
        {
            try
            {
                // IsBusy is raised before validation, and the finally resets it when the email is
                // invalid.
                IsBusy = true;
                if (!IsEmailValid())
                    return;

                var providerName = await authenticationService.GetSsoProviderAsync(username.Trim());
                isEnterpriseEmail = !string.IsNullOrEmpty(providerName);

                if (isEnterpriseEmail == true)
                {
                    IsBusy = false;
                    await ExecuteSingleSignOn(providerName);
                }
                else
                    await navigation.NavigateTo<LoginViewModel>();
            }
            finally
            {
                IsBusy = false;
            }    
        }

        private async Task ExecuteSingleSignOn(string providerName)
        {
            var redirectUrl = authenticationService.GetSsoProviderRedirectUrl(providerName);

            // A null redirect URL leaves the user on this screen with no error set.
            if (redirectUrl != null)
            {
                // The typed email is stored on the service before the redirect is handled.
                authenticationService.SetUserEmail(Username);
                await authenticationService.HandleRedirectUrl(redirectUrl);
            }
        }

        private bool IsEmailValid()
        {
            // Clearing any earlier error first means a valid address also removes a stale message.
            Error = false;
            ErrorMessage = string.Empty;

            bool isEmailValid = RegExUtilities.IsValidEmail(username);

            if (!isEmailValid)
            {
                Error = true;
                ErrorMessage = "Email must be valid.";
            }

            return isEmailValid;
        }
    }
}

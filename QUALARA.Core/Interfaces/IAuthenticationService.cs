/*
 * Declares authentication: password login, login with a new password, password reset request and
 * completion, single sign-on provider lookup and login, redirect handling, logout and token
 * refresh. It also exposes the current user and token.
 */
using System.Threading.Tasks;
using QUALARA.Core.Interfaces;
using QUALARA.Core.Models;
using QUALARA.Core.Models.DTO;
using QUALARA.Core.Models.ServiceResponses;

namespace QUALARA.Core.Interfaces
{
    public interface IAuthenticationService
    {
        Task<ServiceResponse<LoginResponse>> Login(string username, string password, bool rememberUser);
        /// <summary>
        /// Takes a new password in place of the current one and returns the same LoginResponse
        /// shape as Login.
        /// </summary>
        Task<ServiceResponse<LoginResponse>> LoginWithNewPassword(string username, string newPassword, bool rememberUser);
        Task<ServiceResponse<PasswordResetResponse>> RequestPasswordReset(string username);
        Task<ServiceResponse<PasswordResetResponse>> ResetPassword(string newPassword, string token);
        User CurrentUser { get; }
        string Token { get; }
        string GetSsoProviderRedirectUrl(string email);
        Task<string> GetSsoProviderAsync(string email);
        Task ExecuteSsoLogin(string token, string refreshToken = null);
        Task HandleRedirectUrl(string url);
        void SetUserEmail(string email);
        Task LogoutAsync();
        Task<bool> RefreshToken();
        Task Synchronize();

    }



}

/*
 * Declares storage for a remembered username with an optional password, and for the auth and
 * refresh token pair. Each has set, get and clear operations.
 */
using System.Threading.Tasks;
using QUALARA.Core.Models;
using QUALARA.Core.Models.DTO;

namespace QUALARA.Core.Interfaces
{
    public interface ICredentialsManager
    {
        Task<bool> SetRememberedUser(string username, string password = null);
        Task<Credentials> GetRememberedUser();
        Task<bool> ClearRememberedUser();
        Task<AuthTokens> GetAuthTokens();
        Task<bool> SetAuthTokens(string token, string refreshToken);
        Task ClearAuthTokens();
    }
}

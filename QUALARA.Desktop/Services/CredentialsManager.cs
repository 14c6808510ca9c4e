/*
 * Keeps the remembered login and the auth tokens in two stores. The username goes through
 * IRepository, while the password and both tokens are saved as plain strings in browser local
 * storage under the fixed keys below. The remember methods keep the two stores paired. The read
 * methods turn any exception into a null result instead of throwing.
 */
using Blazored.LocalStorage;
using QUALARA.Core.Interfaces;
using QUALARA.Core.Models;
using System;
using System.Threading.Tasks;

namespace QUALARA.Desktop.Services
{
    public class CredentialsManager : ICredentialsManager
    {
        /// <summary>
        /// Local storage keys. Changing them orphans values saved under the old names.
        /// </summary>
        private const string PasswordKey = "SavedPassword";
        private const string TokenKey = "SavedToken";
        private const string RefreshTokenKey = "SavedRefreshToken";

        private readonly IRepository repository;
        private readonly ILocalStorageService localStorage;

        public CredentialsManager(IRepository repository, ILocalStorageService localStorage)
        {
            this.repository = repository;
            this.localStorage = localStorage;
        }

        /// <summary>
        /// The repository returns the name it cleared. When nothing was remembered, the stored
        /// password is left untouched. Every path returns true.
        /// </summary>
        public async Task<bool> ClearRememberedUser()
        {
            var username = repository.ClearRememberedUser();
            if (username == null) return true;
            await localStorage.RemoveItemAsync(PasswordKey);

            return true;
        }

        /// <summary>
        /// Returns null when no user is remembered or when either store throws. Password stays null
        /// if its key is absent, so callers must handle a username with no password.
        /// </summary>
        public async Task<Credentials> GetRememberedUser()
        {
            try
            {
                var username = repository.GetRememberedUser();
                if (username == null) return null;

                string password = null;
                if (await localStorage.ContainKeyAsync(PasswordKey)) password = await localStorage.GetItemAsStringAsync(PasswordKey);

                return new Credentials { Password = password, Username = username };
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// A null password leaves any earlier stored password in place. DoSsoLogin calls this with
        /// only an email, after clearing the remembered user first.
        /// </summary>
        public async Task<bool> SetRememberedUser(string username, string password = null)
        {
            repository.SetRememberedUser(username);
            if (password != null)
            {
                await localStorage.SetItemAsStringAsync(PasswordKey, password);
            }

            return true;
        }

        /// <summary>
        /// Each token is written only when non-null, so passing null for one keeps its stored
        /// value. Returns false only when a write throws.
        /// </summary>
        public async Task<bool> SetAuthTokens(string token, string refreshToken)
        {
            try
            {
                if (token != null)
                {
                    await localStorage.SetItemAsStringAsync(TokenKey, token);
                }

                if (refreshToken != null)
                {
                    await localStorage.SetItemAsStringAsync(RefreshTokenKey, refreshToken);
                }

                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Returns a non-null object whenever both reads succeed, even if a token is missing.
        /// Returns null only when a read throws.
        /// </summary>
        public async Task<AuthTokens> GetAuthTokens()
        {
            try
            {
                var token = await localStorage.GetItemAsStringAsync(TokenKey);
                var refreshToken = await localStorage.GetItemAsStringAsync(RefreshTokenKey);

                return new AuthTokens
                {
                    Token = token,
                    RefreshToken = refreshToken,
                };
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// There is no catch here, so storage errors reach the caller.
        /// </summary>
        public async Task ClearAuthTokens()
        {
            await localStorage.RemoveItemAsync(TokenKey);
            await localStorage.RemoveItemAsync(RefreshTokenKey);
        }
    }
}

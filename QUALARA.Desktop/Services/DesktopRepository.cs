/*
 * Keeps the remembered login name and per-user settings in synchronous local storage, reading and
 * writing them under fixed string keys.
 */
using Blazored.LocalStorage;
using QUALARA.Core.Interfaces;
using QUALARA.Core.Models;
using System.Security.Authentication;

namespace QUALARA.Desktop.Services
{
    public class DesktopRepository : IRepository
    {
        /// <summary>
        /// Both keys come from nameof, and settings keys get the user id appended, so user 42's
        /// settings are stored under UserSettings_42.
        /// </summary>
        private const string RememberedUser = nameof(RememberedUser);
        private const string UserSettings = nameof(UserSettings) + "_";
        private readonly ISyncLocalStorageService localStorage;

        public DesktopRepository(ISyncLocalStorageService localStorage)
        {
            this.localStorage = localStorage;
        }

        /// <summary>
        /// Returns the name that was stored before removing it, or null when no name is remembered.
        /// </summary>
        public string ClearRememberedUser()
        {
            if (!localStorage.ContainKey(RememberedUser))
                return null;
            var username = localStorage.GetItemAsString(RememberedUser);
            localStorage.RemoveItem(RememberedUser);
            return username;
        }

        public string GetRememberedUser()
        {
            if (!localStorage.ContainKey(RememberedUser))
                return null;
            return localStorage.GetItemAsString(RememberedUser);
        }

        public UserSettings GetUserSettings(int userId)
        {
            // On the first read for a user, defaults with the alert sound on are written, so the
            // returned value is read back from storage.
            if (!localStorage.ContainKey(UserSettings + userId))
            {
                UpdateUserSettings(new UserSettings
                {
                    AlertSoundEnabled = true,
                    Id = userId.ToString(),
                    UserId = userId
                });
            }
            return localStorage.GetItem<UserSettings>(UserSettings + userId);
        }

        public void SetRememberedUser(string username)
            => localStorage.SetItemAsString(RememberedUser, username);

        /// <summary>
        /// The key uses UserId, not Id, so it matches the key GetUserSettings reads.
        /// </summary>
        public void UpdateUserSettings(UserSettings settings)
            => localStorage.SetItem(UserSettings + settings.UserId, settings);
    }
}

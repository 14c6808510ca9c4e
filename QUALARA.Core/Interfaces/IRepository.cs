/*
 * Declares local storage for the remembered username and for per-user settings looked up by user
 * id.
 */
using QUALARA.Core.Models;

namespace QUALARA.Core.Interfaces
{
    public interface IRepository
    {
        string ClearRememberedUser();
        string GetRememberedUser();
        void SetRememberedUser(string username);
        UserSettings GetUserSettings(int userId);
        void UpdateUserSettings(UserSettings settings);
    }
}

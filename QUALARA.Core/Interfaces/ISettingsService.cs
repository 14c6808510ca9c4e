/*
 * Declares access to the current user settings and a way to update them.
 */
using QUALARA.Core.Models;

namespace QUALARA.Core.Interfaces
{
    public interface ISettingsService
    {
        UserSettings Settings { get; }
        void UpdateSettings();
    }
}

/*
 * Declares where the database file and downloads are kept.
 */
namespace QUALARA.Core.Interfaces
{
    public interface IPathProvider
    {
        string GetDbPath();
        string GetDownloadsPath();
    }
}

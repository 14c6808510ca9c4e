/*
 * Declares a single asynchronous download of a file from a URL.
 */
using System.Threading.Tasks;

namespace QUALARA.Core.Interfaces
{
    public interface IFileDownloader
    {
        Task DownloadFile(string url);
    }
}

/*
 * Provides the desktop IFileDownloader. DownloadFile throws NotImplementedException on every call.
 */
using QUALARA.Core.Interfaces;
using System.Threading.Tasks;

namespace QUALARA.Desktop.Services
{
    public class DesktopFileDownloader : IFileDownloader
    {
        public Task DownloadFile(string url)
        {
            throw new System.NotImplementedException();
        }
    }
}

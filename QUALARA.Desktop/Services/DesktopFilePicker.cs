/*
 * Provides the desktop IFilePicker. PickFile throws NotImplementedException on every call.
 */
using QUALARA.Core.Interfaces;
using System.IO;
using System.Threading.Tasks;

namespace QUALARA.Desktop.Services
{
    public class DesktopFilePicker : IFilePicker
    {
        public Task<(Stream file, string fileName, bool cancel)> PickFile()
        {
            throw new System.NotImplementedException();
        }
    }
}

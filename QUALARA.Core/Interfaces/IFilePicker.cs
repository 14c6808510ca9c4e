/*
 * Declares file picking, which returns a stream, its name and a cancel flag.
 */
using System.IO;
using System.Threading.Tasks;

namespace QUALARA.Core.Interfaces
{
    public interface IFilePicker
    {
        Task<(Stream file, string fileName, bool cancel)> PickFile();
    }
}

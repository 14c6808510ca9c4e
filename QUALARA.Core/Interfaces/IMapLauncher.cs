/*
 * Declares opening a map at a given latitude and longitude.
 */
using System.Threading.Tasks;

namespace QUALARA.Core.Interfaces
{
    public interface IMapLauncher
    {
        Task LaunchMap(double latitude, double longitude);
    }
}

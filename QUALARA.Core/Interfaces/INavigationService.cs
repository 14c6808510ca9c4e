/*
 * Declares navigation by type and going back, and exposes the current location and a navigated
 * event.
 */
using System;
using System.Threading.Tasks;

namespace QUALARA.Core.Interfaces
{
    public interface INavigationService
    {
        event Action OnNavigated;
        Task NavigateTo<T>();
        Task GoBack();
        string Current { get; }
    }
}

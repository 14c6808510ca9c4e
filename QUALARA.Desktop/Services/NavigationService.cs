/*
 * Maps view model types to routes and keeps a stack of visited routes that starts at the root.
 * Each push or pop raises OnNavigated, so listeners can then read Current.
 */
using QUALARA.Core.Interfaces;
using QUALARA.Core.ViewModels;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace QUALARA.Desktop.Services
{
    public class NavigationService : INavigationService
    {
        public event Action OnNavigated;

        private Stack<string> navigationStack = new Stack<string>(new[] { "/" });
        private readonly Dictionary<Type, string> registry = new()
        {
            { typeof(LoginViewModel), "/" },
            { typeof(MainViewModel), "/Main" },
            { typeof(SettingsViewModel), "/Settings" }
        };

        public string Current => navigationStack.Peek();

        public Task NavigateTo<T>()
        {
            // A view model type that is not in the registry throws KeyNotFoundException.
            var url = registry[typeof(T)];
            navigationStack.Push(url);
            OnNavigated?.Invoke();
            return Task.CompletedTask;
        }

        public Task GoBack()
        {
            // Callers must not go back from the root: that pop empties the stack, and then Current
            // and any further pop throw.
            navigationStack.Pop();
            OnNavigated?.Invoke();
            return Task.CompletedTask;
        }
    }
}

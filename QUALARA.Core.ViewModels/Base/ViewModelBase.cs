/*
 * Base for view models that raises INotifyPropertyChanged notifications and routes work through an
 * optional UI-thread dispatcher, which can be set globally or per instance.
 */
using System;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace QUALARA.Core.ViewModels.Base
{
    public class ViewModelBase : INotifyPropertyChanged
    {
        public static Func<Action, Task> Dispatcher { get; set; }

        public static bool IsMobile => Dispatcher != null;

        public Func<Action, Task> InstanceDispatcher { get; set; }

        protected async Task InvokeOnUIThread(Action action)
        {
            // The instance dispatcher wins over the static one; with neither set, the action runs
            // inline on the caller's thread.
            if (InstanceDispatcher == null && Dispatcher == null) action.Invoke();
            else await (InstanceDispatcher ?? Dispatcher).Invoke(action);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Notifies on every call, even when value equals the old field.
        /// </summary>
        public void Set<T>(ref T field, T value, [CallerMemberName] string caller = null)
        {
            field = value;

            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(caller));
        }

        public void RaisePropertyChanged<T>(Expression<Func<T>> property)
        {
            // Expects a lambda whose body reads a property, such as () => User, which raises
            // "User".
            var member = (property.Body as MemberExpression).Member as System.Reflection.PropertyInfo;

            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(member.Name));
        }
    }
}

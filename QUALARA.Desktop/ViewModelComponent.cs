/*
 * Base class that ties a Razor component to its injected view model. Initialization subscribes to
 * property changes and hands over the component's dispatcher; disposal removes both. Each change
 * re-renders the component.
 */
using QUALARA.Core.ViewModels.Base;
using Microsoft.AspNetCore.Components;
using System;

namespace QUALARA.Desktop
{
    public abstract class ViewModelComponent<TViewModel> : ComponentBase, IDisposable where TViewModel : ViewModelBase
    {
        [Inject]
        public TViewModel VM { get; private set; }

        public virtual void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // The scoped view model outlives the component, so without unhooking it would keep
            // calling StateHasChanged on a disposed component.
            VM.PropertyChanged -= OnPropertyChanged;
            VM.InstanceDispatcher = null;
        }

        protected override void OnInitialized()
        {
            base.OnInitialized();
            VM.PropertyChanged += OnPropertyChanged;
            // Lets the view model run work through this component's InvokeAsync, on the renderer's
            // context.
            VM.InstanceDispatcher = InvokeAsync;
        }

        private void OnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs args)
        {
            // InvokeAsync marshals the re-render onto the renderer's context, whichever thread
            // raised the event.
            InvokeAsync(StateHasChanged);
        }
    }
}

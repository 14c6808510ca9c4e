/*
 * Drives a countdown screen for an alert during which raising it can still be cancelled. A
 * ShowDelayMessage stores the alert, its id and the sender's cancellation token source, and sets a
 * deadline from CancellationTimeout. When there is a deadline, a timer refreshes Delay about every
 * 100 ms until one second past it, then drops the token source and allows leaving. CancelAlert
 * cancels the stored token source, and Leave publishes a CloseDelayMessage with the stored id. An
 * AlertRaisingFailedMessage shows the error and allows leaving at once.
 */
using QUALARA.Core.Interfaces;
using QUALARA.Core.Models.DTO;
using QUALARA.Core.Models.Messages;
using QUALARA.Core.ViewModels.Base;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace QUALARA.Core.ViewModels
{
    public class AlertDelayViewModel : ViewModelBase
    {
        private readonly IMessageRelay messageRelay;
        /// <summary>
        /// The timer is created idle, with an infinite due time and period, and is started only for
        /// an alert with a positive timeout.
        /// </summary>
        private readonly Timer cancelationTimer;
        /// <summary>
        /// Set to null once the countdown ends, so CancelAlert then has nothing to cancel.
        /// </summary>
        private CancellationTokenSource tokenSource;
        private DateTime canCancelUntil;
        private int alertId;

        public AlertDelayViewModel(IMessageRelay messageRelay)
        {
            this.messageRelay = messageRelay;
            this.messageRelay.Subscribe<ShowDelayMessage>(async m =>
            {
                Alert = m.AlertType;
                alertId = Alert.Id;
                tokenSource = m.CancellationTokenSource;

                // A null, zero or negative timeout means no countdown: the deadline becomes
                // MinValue and leaving is allowed immediately.
                var canCancel = Alert.CancellationTimeout != null && Alert.CancellationTimeout > 0;

                if (canCancel)
                {
                    // For example, a timeout of 30 at 12:00:00 gives a deadline of 12:00:30; the
                    // cast only runs once null has been ruled out.
                    canCancelUntil = DateTime.Now.AddSeconds((double)Alert.CancellationTimeout);
                }
                else
                {
                    canCancelUntil = DateTime.MinValue;
                }

                await InvokeOnUIThread(() =>
                {
                    Error = false;
                    ErrorMessage = null;
                    CanLeave = !canCancel;
                    RaisePropertyChanged(() => Alert);
                });

                // A due time of 0 runs the callback at once; the timer is started only after the
                // UI state has been reset.
                if (canCancel) cancelationTimer.Change(0, 500);
            });

            this.messageRelay.Subscribe<AlertRaisingFailedMessage>(async m =>
            {
                await InvokeOnUIThread(() =>
                {
                    Error = true;
                    ErrorMessage = m.Message;
                    CanLeave = true;
                });
            });

            cancelationTimer = new Timer(async _ =>
            {
                // The loop ends one second after the deadline, so with a deadline of 12:00:30 it
                // stops at 12:00:31 and raises Delay every 100 ms until then.
                while (DateTime.Now < canCancelUntil.AddSeconds(1))
                {
                    await InvokeOnUIThread(() =>
                    {
                        RaisePropertyChanged(() => Delay);
                    });

                    await Task.Delay(100);
                }

                canCancelUntil = DateTime.MinValue;
                // Stops further ticks; the deadline and token source are cleared so that nothing
                // from this alert remains cancellable.
                cancelationTimer.Change(Timeout.Infinite, Timeout.Infinite);
                tokenSource = null;

                await InvokeOnUIThread(() =>
                {
                    CanLeave = true;
                });
            }, null, Timeout.Infinite, Timeout.Infinite);

            CancelAlert = new Command(() =>
            {
                // The null-conditional call does nothing when no token source is held, for example
                // after the countdown has finished.
                tokenSource?.Cancel();

                return Task.CompletedTask;
            });
            Leave = new Command(() =>
            {
                messageRelay.Publish(new CloseDelayMessage(alertId));

                return Task.CompletedTask;
            });
        }

        private bool canLeave;

        public bool CanLeave
        {
            get { return canLeave; }
            set { Set(ref canLeave, value); }
        }

        private bool error;

        public bool Error
        {
            get { return error; }
            set { Set(ref error, value); }
        }

        private string errorMessage;
        public string ErrorMessage
        {
            get { return errorMessage; }
            set { Set(ref errorMessage, value); }
        }

        public AlertType Alert { get; private set; }

        public int Delay
        {
            get
            {
                // Before the first ShowDelayMessage there is neither an alert nor a deadline, so 0
                // is shown.
                if (Alert == null) return 0;

                // Whole seconds left plus one, so 4.3 s left displays as 5 and 89.9 s as 90.
                return (int)(canCancelUntil - DateTime.Now).TotalSeconds + 1;
            }
        }

        public Command CancelAlert { get; private set; }
        public Command Leave { get; private set; }
    }
}

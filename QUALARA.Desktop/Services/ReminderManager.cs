/*
 * Schedules weekly in-process reminders with one timer per weekday, each publishing a popup
 * message through the relay when due.
 */
using QUALARA.Core.Interfaces;
using QUALARA.Core.Models.Messages;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace QUALARA.Desktop.Services
{
    public partial class ReminderManager : IReminderManager
    {
        private static readonly TimeSpan Week = TimeSpan.FromDays(7);

        private readonly IMessageRelay messageRelay;
        private readonly Dictionary<int, Timer> reminders = new();

        public ReminderManager(IMessageRelay messageRelay)
        {
            this.messageRelay = messageRelay;
        }

        /// <summary>
        /// Sunday maps to 0 and Saturday to 6, so each weekday has its own slot and rescheduling a
        /// day replaces its timer.
        /// </summary>
        public int GetNotificationIdFromDayOfWeekOfNotification(DayOfWeek dayOfWeek) => (int)dayOfWeek;

        /// <summary>
        /// Replaces the day's reminder with one due at the next such weekday and time, repeating
        /// every seven days.
        /// </summary>
        public Task ScheduleReminder(DayOfWeek dayOfWeek, TimeSpan time)
        {
            var id = GetNotificationIdFromDayOfWeekOfNotification(dayOfWeek);
            RemoveReminder(id);

            var now = DateTime.Now;
            // The days ahead are the weekday difference wrapped into 0 to 6. On a Wednesday at
            // 10:00, asking for Monday 09:00 gives (1 - 3 + 7) % 7 = 5 days. The same weekday
            // gives 0 days, so if the time has passed, the check below adds a week.
            var due = now.Date.AddDays(((int)dayOfWeek - (int)now.DayOfWeek + 7) % 7) + time;
            if (due <= now)
                due += Week;

            // The dictionary keeps each timer referenced until RemoveReminder disposes it.
            reminders[id] = new Timer(_ => messageRelay.Publish(new PopupMessage
            {
                Title = "Reminder",
                Content = "Please check that your selected location is still correct."
            }), null, due - now, Week);

            return Task.CompletedTask;
        }

        public void RemoveReminder(int notificationId)
        {
            if (reminders.Remove(notificationId, out var timer))
                timer.Dispose();
        }
    }
}

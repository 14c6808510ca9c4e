/*
 * Declares weekly reminders that are scheduled by weekday and time. Each is removed by a
 * notification id obtained from its weekday.
 */
using System;
using System.Threading.Tasks;

namespace QUALARA.Core.Interfaces
{
    public interface IReminderManager
    {
        Task ScheduleReminder(DayOfWeek dayOfWeek, TimeSpan time);
        int GetNotificationIdFromDayOfWeekOfNotification(DayOfWeek dayOfWeek);
        void RemoveReminder(int notificationId);
    }
}

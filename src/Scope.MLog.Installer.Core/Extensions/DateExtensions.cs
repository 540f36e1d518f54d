using System;

namespace Scope.MLog.Installer.Core.Extensions
{
    public static class DateExtensions
    {
        /// <summary>
        /// The day of the week that starts on firstDay and holds date, at the time of day of date.
        /// </summary>
        public static DateTime FirstDayOfWeek(this DateTime date, DayOfWeek firstDay)
        {
            int diff = (7 + (date.DayOfWeek - firstDay)) % 7;
            return date.AddDays(-diff);
        }
    }
}

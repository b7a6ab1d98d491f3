// Stand-in for the AvalancheX framework (not available): the clock in Central European time,
// written from the callers in src/ (see ../shared/reference/avalanchex-api.md §4.9).
using System;

namespace AvalancheX.Components
{
    public static class DateTimeSupport
    {
        private static readonly TimeZoneInfo _centralEurope = FindCentralEurope();

        /// <summary>Now in Central European time (CET in winter, CEST in summer).</summary>
        public static DateTime CESTNow => TimeZoneInfo.ConvertTimeFromUtc(DateTime.UtcNow, _centralEurope);

        /// <summary>Today's date in Central European time.</summary>
        public static DateTime CESTToday => CESTNow.Date;

        private static TimeZoneInfo FindCentralEurope()
        {
            foreach (string id in new[] { "Europe/Prague", "Central Europe Standard Time" })
            {
                try
                {
                    return TimeZoneInfo.FindSystemTimeZoneById(id);
                }
                catch (TimeZoneNotFoundException) { }
                catch (InvalidTimeZoneException) { }
            }

            // No time-zone data on this machine: UTC+1, summer time from the last Sunday of March 02:00
            // to the last Sunday of October 03:00 (the EU rule).
            var rule = TimeZoneInfo.AdjustmentRule.CreateAdjustmentRule(
                DateTime.MinValue.Date, DateTime.MaxValue.Date, TimeSpan.FromHours(1),
                TimeZoneInfo.TransitionTime.CreateFloatingDateRule(new DateTime(1, 1, 1, 2, 0, 0), 3, 5, DayOfWeek.Sunday),
                TimeZoneInfo.TransitionTime.CreateFloatingDateRule(new DateTime(1, 1, 1, 3, 0, 0), 10, 5, DayOfWeek.Sunday));
            return TimeZoneInfo.CreateCustomTimeZone("CET", TimeSpan.FromHours(1), "Central European Time", "CET", "CEST", new[] { rule });
        }
    }
}

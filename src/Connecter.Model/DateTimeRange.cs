using System;

namespace Connecter
{
    /// <summary>
    /// A span of time from Start (included) to End (excluded). The factory methods give whole
    /// local calendar days, months and years.
    /// </summary>
    public class DateTimeRange
    {
        public DateTime Start { get; private set; }
        public DateTime End { get; private set; }

        public DateTimeRange(DateTime start, DateTime end)
        {
            Start = start;
            End = end;
        }

        public bool IsInRange(DateTime dateTime)
        {
            return dateTime >= Start && dateTime < End;
        }

        public static DateTimeRange Today()
        {
            var today = DateTime.Today;
            return new DateTimeRange(today, today.AddDays(1));
        }

        public static DateTimeRange Yesterday()
        {
            var today = DateTime.Today;
            return new DateTimeRange(today.AddDays(-1), today);
        }

        public static DateTimeRange Month(int year, int month)
        {
            var start = new DateTime(year, month, 1);
            return new DateTimeRange(start, start.AddMonths(1));
        }

        public static DateTimeRange Year(int year)
        {
            var start = new DateTime(year, 1, 1);
            return new DateTimeRange(start, start.AddYears(1));
        }

        public override string ToString()
        {
            return $"{Start:d} - {End:d}";
        }
    }
}

// Stand-in for the maker's framework, which cannot be had here: time window tests.
using System;

namespace Garretor.Timer
{
    /// <summary>
    /// Tests whether a time lies in a window.
    /// </summary>
    public static class DateTimeExtensions
    {
        /// <summary>
        /// Half-open window: start &lt;= time &lt; end.
        /// </summary>
        public static bool Between(this DateTime time, DateTime start, DateTime end)
        {
            return time >= start && time < end;
        }

        /// <summary>
        /// Closed window: start &lt;= time &lt;= end, so the end instant still belongs to it.
        /// </summary>
        public static bool BetweenEnd(this DateTime time, DateTime start, DateTime end)
        {
            return time >= start && time <= end;
        }
    }
}

/*
 * Converts between local tick counts, millisecond counts since the 1970 epoch, and display
 * strings. Now_Sec and Now_MS count from DateTime's zero tick in local time. ServerTimeMS counts
 * UTC milliseconds since the epoch, which is the kind the To* format helpers expect, while
 * ConvertDateTime takes epoch seconds instead. ConvertData labels a past DateTime relative to
 * today.
 */
using System;

namespace DORVITRO.Util
{
    public static class TimeUtil
    {
        /// <summary>
        /// 10,000,000 ticks of 100 ns make one second.
        /// </summary>
        public const uint TickSecDiff = 10 * 1000 * 1000;//100纳秒--->秒的差

        public const long MSPerHour = 3600000;
        public const long MSPerDay = 86400000;
        public const uint MSPerMinute = 60 * 1000;
        public const long SecPerHour = 3600;
        public const long SecPerDay = 86400;

        private const string HHmm = "HH:mm";
        private const string Hmm = "H:mm";
        private const string MMSS = "mm:ss";
        private const string YMD = "yyyy/MM/dd";
        private const string MD = "MM/dd";
        private const string MDHM = "MM/dd HH:mm";
        private const string HHMMFF = "HH:mm:ss.FFF";
        private const string DateTime_M = "yy/MM/dd HH:mm";
        private const string DateTime_S = "yy/MM/dd HH:mm:ss";
        private const string FullDateTime = "yy/MM/dd HH:mm:ss.FFF";


        private static DateTime StartTime = new DateTime(1970, 1, 1);

        /// <summary>
        /// 当前时间（秒）
        /// </summary>
        /// <returns></returns>
        public static long Now_Sec()
        {
            // Seconds since DateTime's zero tick in local time, not since 1970, so the result does
            // not mix with ServerTimeMS.
            return DateTime.Now.Ticks / TickSecDiff;
        }
        /// <summary>
        /// 当前时间（毫秒）
        /// </summary>
        /// <returns></returns>
        public static long Now_MS()
        {
            // A tick is 100 ns, so 10,000 ticks make one millisecond.
            return DateTime.Now.Ticks / 10000;
        }

        public static long ServerTimeMS()
        {
            var time1 = StartTime.Ticks;
            var time2 = DateTime.UtcNow.Ticks;
            return (time2 - time1) / 10000;
        }


        private static string ConvertFormat(long timestamp, string format)
        {
            // Adds the value as milliseconds to the epoch and then shifts to the local time of that
            // moment, so callers must pass milliseconds since 1970; a value of 3600000 gives 01:00
            // past the local epoch.
            return System.TimeZone.CurrentTimeZone.ToLocalTime(StartTime.AddMilliseconds(timestamp)).ToString(format);
        }
        public static DateTime ConvertDateTime(long timestamp)
        {
            // Takes seconds, unlike the format helpers. For example, 86400 gives one day past the
            // epoch, shifted to local time.
            return StartTime.AddSeconds(timestamp).ToLocalTime();
        }
        public static string ToHM(long timestamp)
        {
            return ConvertFormat(timestamp, HHmm);
        }
        public static string ToMS(int time_MS)
        {
            // Only minutes and seconds print, so in a whole-hour time zone 3,725,000 ms (1 h 2 min
            // 5 s) shows as 02:05.
            return ConvertFormat(time_MS, MMSS);
        }
        public static string ToHMF(long time_MS)
        {
            return ConvertFormat(time_MS, HHMMFF);
        }
        public static string ToDateTime(long timeStamp)
        {
            return ConvertFormat(timeStamp,DateTime_S);
        }
        public static string ToFullDateTime(long time)
        {
            return ConvertFormat(time, FullDateTime);
        }

        /// <summary>
        /// Compares whole-day indexes of epoch milliseconds and is true when biggerTime's day is
        /// not after smallerTime's. For example, 86,399,999 and 0 are both day 0 and give true,
        /// while 86,400,000 and 0 give false.
        /// </summary>
        public static bool IsSameDay(long biggerTime,long smallerTime)
                {return (biggerTime / TimeUtil.MSPerDay - smallerTime / TimeUtil.MSPerDay) > 0 ? false : true;
        }
        public static string ConvertData(DateTime dt)
        {
            DateTime now = DateTime.Now;
            TimeSpan ts = now - dt;
            // Day numbers come from ticks, so the cases follow calendar days rather than elapsed
            // hours. For example, 23:50 yesterday seen at 00:10 today gives 1.
            var nowDay = now.Ticks / TickSecDiff / SecPerDay;
            var dtDay = dt.Ticks / TickSecDiff / SecPerDay;
            var tmpDay = nowDay - dtDay;
            switch (tmpDay)
            {
                case 0:
                    return dt.ToString(Hmm);
                case 1:
                    return "昨天 " + dt.ToString(Hmm);
                case 2:
                    return "前天 " + dt.ToString(Hmm);
            }
            // Older dates and future dates fall through to here, and the year is shown only when
            // it differs from the current year.
            var yearDiff = now.Year - dt.Year;
            if (yearDiff == 0)
            {
                return dt.ToString("M/d H:mm");
            }
            else
            {
                return dt.ToString("yy/M/d H:mm");
            }
        }
    }
}

/*
 * Converts between DateTime and the Unix-second and day-number forms that AtriumValueConverter
 * stores.
 */
using System;

namespace Evmeto.AtriumService.Helpers {

    public static class DateTimeUtils {

        public const string OrchestratorDateTimeFormat = "yyyy-MM-ddTHH:mm:ss";

        public const string OrchestratorDateFormat = "yyyy-MM-dd";

        public const int MinJulianDate = 2415019;

        public static DateTime FromJulianDate(long value) {
            // The day number is shifted by MinJulianDate onto the OLE Automation scale, and the
            // result is marked UTC.
            return DateTime.SpecifyKind(DateTime.FromOADate(value - MinJulianDate), DateTimeKind.Utc);
        }

        public static DateTime FromUnixTime(long value) {
            return DateTime.UnixEpoch.Add(TimeSpan.FromSeconds(value));
        }

        public static long ToJulianDate(this DateTime value) {
            return (long)value.Date.ToOADate() + MinJulianDate;
        }

        public static long ToUnixTime(this DateTime value) {
            // Only Local values are converted; Unspecified values are treated as already UTC.
            var utc = value.Kind == DateTimeKind.Local ? value.ToUniversalTime() : value;
            return (long)Math.Floor((utc - FromUnixTime(0)).TotalSeconds);
        }
    }
}

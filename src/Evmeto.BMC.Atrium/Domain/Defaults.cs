/*
 * Holds fixed values shared by the module: the date and date-time text formats, a monitoring
 * interval and the Remedy object resolution variables. All are constants or read-only and need no
 * setup.
 */
using System.Collections.Generic;

namespace Evmeto.BMC.Atrium.Domain
{
    public static class Defaults
    {
        /// <summary>
        /// The T is a literal separator, and there are no fractional seconds or offset, so values
        /// formatted with this pattern lose both.
        /// </summary>
        public const string OrchestratorDateTimeFormat = "yyyy-MM-ddTHH:mm:ss";
        public const string OrchestratorDateFormat = "yyyy-MM-dd";
        /// <summary>
        /// Holds the two patterns above, date-time first, for parsing that accepts either form.
        /// </summary>
        public static readonly string[] DateFormats = { OrchestratorDateTimeFormat, OrchestratorDateFormat };
        public const int MonitorInterval = 15;

        /// <summary>
        /// A list of the object resolution variables used by BMC Remedy,
        /// which are restricted and may not be used within a view.
        /// </summary>
        public static IEnumerable<string> RemedyKeywords
        {
            // Each enumeration replays all 33 names from the start with nothing cached, so a
            // Contains check walks the sequence every time. Every name is wrapped in dollar signs,
            // so matching must include them.
            get
            {
                yield return "$APPLICATION$";
                yield return "$TIMESTAMP$";
                yield return "$BROWSER$";
                yield return "$CLIENT-TYPE$";
                yield return "$DATABASE$";
                yield return "$DATE$";
                yield return "$FIELDHELP$";
                yield return "$FIELDID$";
                yield return "$FIELDLABEL$";
                yield return "$GROUPS$";
                yield return "$GROUPID$";
                yield return "$GUIDE$";
                yield return "$GUIDETEXT$";
                yield return "$HARDWARE$";
                yield return "$LASTCOUNT$";
                yield return "$LASTID$";
                yield return "$LOCALE$";
                yield return "$NULL$";
                yield return "$OPERATION$";
                yield return "$OS$";
                yield return "$ROLES$";
                yield return "$ROWCHANGED$";
                yield return "$ROWSELECTED$";
                yield return "$SCHEMA$";
                yield return "$SCHEMA-ALIAS$";
                yield return "$SERVER$";
                yield return "$SERVERTIMESTAMP$";
                yield return "$TIME$";
                yield return "$USER$";
                yield return "$VERSION$";
                yield return "$VUI$";
                yield return "$VUI-TYPE$";
                yield return "$WEEKDAY$";
            }
        }
    }
}

/*
 * Classifies RemedyDataType values: IsSupported accepts the eleven types that
 * AtriumValueConverter.ToRemedyValue handles, and IsNumeric marks the eight of them whose values
 * QualificationBuilder writes without quotes.
 */
using Evmeto.IntegrationLibrary.BMC.Atrium.Interface;

namespace Evmeto.AtriumService.Domain {

    public static class RemedyDataTypeExtensions {

        public static bool IsSupported(this RemedyDataType source) {
            switch (source) {
                case RemedyDataType.Integer:
                case RemedyDataType.Real:
                case RemedyDataType.Char:
                case RemedyDataType.Diary:
                case RemedyDataType.Enum:
                case RemedyDataType.Time:
                case RemedyDataType.Bitmask:
                case RemedyDataType.Decimal:
                case RemedyDataType.Currency:
                case RemedyDataType.Date:
                case RemedyDataType.TimeOfDay:
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Char, Diary and Currency are the supported types left out, so their values are quoted in
        /// qualifications; Enum, Time, Date and TimeOfDay count as numeric because their stored
        /// forms are numbers.
        /// </summary>
        public static bool IsNumeric(this RemedyDataType source) {
            switch (source) {
                case RemedyDataType.Integer:
                case RemedyDataType.Real:
                case RemedyDataType.Enum:
                case RemedyDataType.Time:
                case RemedyDataType.Bitmask:
                case RemedyDataType.Decimal:
                case RemedyDataType.Date:
                case RemedyDataType.TimeOfDay:
                    return true;
            }
            return false;
        }
    }
}

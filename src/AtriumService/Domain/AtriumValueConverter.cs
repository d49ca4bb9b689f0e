/*
 * Translates values between the forms the service handles, such as strings, numbers, DateTime,
 * TimeSpan and diary entry lists, and the typed RemedyValue of the Atrium library. FromRemedyValue
 * switches on the value's own data type, while ToRemedyValue switches on the attribute's declared
 * type and delegates to one To*Value method per type. Each To*Value method first normalises its
 * input through the shared IValueConverter field, then tags the result with its data type. Enum
 * attributes use the attribute's limits in both directions to map between item names and numbers.
 */
using System;
using System.Globalization;
using System.Linq;
using Evmeto.AtriumService.Helpers;
using Evmeto.IntegrationLibrary.BMC.Atrium.Interface;
using Evmeto.IntegrationModule.Common;
using Evmeto.IntegrationModule.Common.Extensions;

namespace Evmeto.AtriumService.Domain {

    public class AtriumValueConverter {

        /// <summary>
        /// Null values and null payloads give null; otherwise the casts assume the payload already
        /// has the expected CLR type: int for Time, Date and TimeOfDay, uint for Enum, and string
        /// for Diary and Decimal.
        /// </summary>
        public static object FromRemedyValue(AttributeInfo attribute, RemedyValue value) {
            if (value?.Value == null) {
                return null;
            }
            switch (value.DataType) {
                case RemedyDataType.Null:
                    return null;
                case RemedyDataType.Diary:
                    return DiaryEntry.Parse((string)value.Value).ToList();
                case RemedyDataType.Currency:
                    return value.ToString();
                case RemedyDataType.Time:
                    return DateTimeUtils.FromUnixTime((int)value.Value);
                case RemedyDataType.Date:
                    return DateTimeUtils.FromJulianDate((int)value.Value);
                case RemedyDataType.TimeOfDay:
                    return TimeSpan.FromSeconds((int)value.Value);
                case RemedyDataType.Enum:
                    // Yields the item name when the limits define one, otherwise the raw number,
                    // so callers may get either a string or a uint.
                    return ConvertEnum(attribute.Limits, (uint)value.Value);
                case RemedyDataType.Decimal:
                    // Decimals arrive as invariant-culture strings, the way ToDecimalValue writes
                    // them, so parsing ignores the current culture.
                    return Convert.ToDecimal((string)value.Value, CultureInfo.InvariantCulture);
                default:
                    return value.Value;
            }
        }

        /// <summary>
        /// The converter is chosen by the attribute's declared type, not by the runtime type of
        /// value; null gives RemedyValue.Null for every attribute.
        /// </summary>
        public static RemedyValue ToRemedyValue(AttributeInfo attribute, object value) {
            
            if (value == null) {
                return RemedyValue.Null;
            }

            try {
                switch (attribute.DataType) {
                    case RemedyDataType.Char:
                        return ToCharValue(value);
                    case RemedyDataType.Diary:
                        return ToDiaryValue(value);
                    case RemedyDataType.Integer:
                        return ToIntegerValue(value);
                    case RemedyDataType.Real:
                        return ToRealValue(value);
                    case RemedyDataType.Decimal:
                        return ToDecimalValue(value);
                    case RemedyDataType.Enum:
                        return ToEnumValue(attribute.Limits, value);
                    case RemedyDataType.Bitmask:
                        return ToBitmaskValue(value);
                    case RemedyDataType.Currency:
                        return ToCurrencyValue(value);
                    case RemedyDataType.Time:
                        return ToTimeValue(value);
                    case RemedyDataType.Date:
                        return ToDateValue(value);
                    case RemedyDataType.TimeOfDay:
                        return ToTimeOfDayValue(value);
                    default:
                        throw new InvalidOperationException($"The attribute '{attribute.Name}' is not supported.");
                }
            } catch (Exception e) {
                // Every failure, including the unsupported-type error, becomes a FormatException
                // that names the value and the attribute and appends the inner message; the
                // original exception is not kept as InnerException.
                throw new FormatException($"The value '{value}' is not a valid entry for field '{attribute.Name}'. {e.Message}");
            }
        }

        public static RemedyValue ToDiaryValue(object value) {
            return new RemedyValue(ValueConverter.Convert(value, typeof(string)), RemedyDataType.Diary);
        }

        public static RemedyValue ToCharValue(object value) {
            return new RemedyValue(ValueConverter.Convert(value, typeof(string)), RemedyDataType.Char);
        }

        public static RemedyValue ToIntegerValue(object value) {
            return new RemedyValue(ValueConverter.Convert(value, typeof(int)), RemedyDataType.Integer);
        }

        public static RemedyValue ToRealValue(object value) {
            return new RemedyValue(ValueConverter.Convert(value, typeof(double)), RemedyDataType.Real);
        }

        public static RemedyValue ToDecimalValue(object value) {
            return new RemedyValue(Convert.ToString(ValueConverter.Convert(value, typeof(decimal)), CultureInfo.InvariantCulture), RemedyDataType.Decimal);
        }

        /// <summary>
        /// Accepts an item name, matched ignoring case with the first match winning, or an unsigned
        /// number. With items 0 "Yes" and 1 "No", "no" gives 1 and "7" gives 7, because numbers are
        /// not checked against the items. Limits that are not an EnumLimit reject every value.
        /// </summary>
        public static RemedyValue ToEnumValue(AttributeLimit limit, object value) {
            var strValue = (string)ValueConverter.Convert(value, typeof(string));
            if (limit is EnumLimit enumLimit) {
                var enumValue = enumLimit.Items.FirstOrDefault(x => x.Name.Equals(strValue, StringComparison.OrdinalIgnoreCase));
                if (enumValue != null) {
                    return new RemedyValue(enumValue.Number, RemedyDataType.Enum);
                }
                if (uint.TryParse(strValue, out var num)) {
                    return new RemedyValue(num, RemedyDataType.Enum);
                }
            }
            throw new ArgumentOutOfRangeException(nameof(value), $"The value '{value}' is not a valid enumeration.");
        }

        public static RemedyValue ToBitmaskValue(object value) {
            return new RemedyValue(ValueConverter.Convert(value, typeof(uint)), RemedyDataType.Bitmask);
        }

        public static RemedyValue ToCurrencyValue(object value) {
            return new RemedyValue(CurrencyValue.Parse((string)ValueConverter.Convert(value, typeof(string))), RemedyDataType.Currency);
        }

        public static RemedyValue ToTimeValue(object value) {
            // Stores whole seconds since the Unix epoch; ToUnixTime converts Local values to UTC
            // first.
            return new RemedyValue((int)((DateTime)ValueConverter.Convert(value, typeof(DateTime))).ToUnixTime(), RemedyDataType.Time);
        }

        public static RemedyValue ToDateValue(object value) {
            return new RemedyValue((int)((DateTime)ValueConverter.Convert(value, typeof(DateTime))).ToJulianDate(), RemedyDataType.Date);
        }

        public static RemedyValue ToTimeOfDayValue(object value) {
            var timeSpan = (TimeSpan)ValueConverter.Convert(value, typeof(TimeSpan));
            CheckTimeOfDayRange(timeSpan);
            // The cast truncates, so 01:30:00.9 is stored as 5400 seconds.
            return new RemedyValue((int)timeSpan.TotalSeconds, RemedyDataType.TimeOfDay);
        }

        public static object ConvertEnum(AttributeLimit limit, uint value) {
            if (limit is EnumLimit enumLimit) {
                var enumValue = enumLimit.Items.FirstOrDefault(x => x.Number == value);
                if (enumValue != null) {
                    return enumValue.Name;
                }
            }
            return value;
        }

        private static void CheckTimeOfDayRange(TimeSpan timeSpan) {
            // Both bounds are inclusive: 23:59:59 passes, while 24:00:00 or a negative span
            // throws.
            if (timeSpan < TimeOfDayMin || TimeOfDayMax < timeSpan) {
                throw new ArgumentException("Time of day values must be between 00:00:00 and 23:59:59.");
            }
        }

        private static readonly TimeSpan TimeOfDayMax = new TimeSpan(0, 23, 59, 59);

        private static readonly TimeSpan TimeOfDayMin = TimeSpan.Zero;

        /// <summary>
        /// Inside this class the field name hides the type name, so every ValueConverter.Convert
        /// call goes through this one shared instance.
        /// </summary>
        private static IValueConverter ValueConverter = new ValueConverter();
    }
}

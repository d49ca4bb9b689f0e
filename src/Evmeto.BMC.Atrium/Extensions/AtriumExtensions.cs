/*
 * Maps Remedy attribute data types to the CLR type used for design-time parameters, filters and
 * outputs, and to the set of filter operators an attribute allows. Both mappings use switch
 * statements with defaults, so a data type not listed still gets a result.
 */
using System;
using Evmeto.IntegrationLibrary.BMC.Atrium.Interface;
using Evmeto.IntegrationModule.Common;
using Evmeto.IntegrationModule.Discovery;

namespace Evmeto.BMC.Atrium.Extensions
{
    /// <summary>
    /// Extensions for remedy types as serialized by the trigger.
    /// </summary>
    public static class AtriumExtensions
    {
        /// <summary>
        /// An unlisted data type falls back to string. Enum maps to string, which matches
        /// ListAllowedValues returning enum item names.
        /// </summary>
        public static Type ToClrType(this RemedyDataType source)
        {
            switch (source)
            {
                case RemedyDataType.Integer:
                    return typeof(int);

                case RemedyDataType.Real:
                    return typeof(double);

                case RemedyDataType.Char:
                    return typeof(string);

                case RemedyDataType.Diary:
                    return typeof(string);

                case RemedyDataType.Enum:
                    return typeof(string);

                case RemedyDataType.Time:
                    return typeof(DateTime);

                // Bitmask values are treated as plain integers, not as flags.
                case RemedyDataType.Bitmask:
                    return typeof(int);

                case RemedyDataType.Decimal:
                    return typeof(decimal);

                case RemedyDataType.TextBlock:
                    return typeof(string);

                case RemedyDataType.Date:
                    return typeof(DateTime);

                // A time of day without a date maps to TimeSpan, while Time and Date both map to
                // DateTime.
                case RemedyDataType.TimeOfDay:
                    return typeof(TimeSpan);

                default:
                    return typeof(string);
            }
        }

        /// <summary>
        /// Forwards only the attribute's DataType, so two attributes of the same type always get
        /// the same operators.
        /// </summary>
        public static FilterOperator ListFilterOperators(this AttributeInfo attributeInfo)
        {
            return ListFilterOperators(attributeInfo.DataType);
        }

        /// <summary>
        /// Diary gets the text operators and Char the full text set. Enum and unknown types get
        /// only equality. The other listed types, TextBlock included, get every operator.
        /// </summary>
        public static FilterOperator ListFilterOperators(this RemedyDataType source)
        {
            switch (source)
            {
                case RemedyDataType.Diary:
                    return FilterOperator.TextFilterOperators;

                case RemedyDataType.Char:
                    return FilterOperator.AllTextFilterOperators;

                case RemedyDataType.Enum:
                    return FilterOperator.EqualityFilterOperator;

                case RemedyDataType.Integer:
                case RemedyDataType.Real:
                case RemedyDataType.Time:
                case RemedyDataType.Bitmask:
                case RemedyDataType.Decimal:
                case RemedyDataType.TextBlock:
                case RemedyDataType.Date:
                case RemedyDataType.TimeOfDay:
                    return FilterOperator.AllFilterOperators;

                default:
                    return FilterOperator.EqualityFilterOperator;
            }
        }
    }
}

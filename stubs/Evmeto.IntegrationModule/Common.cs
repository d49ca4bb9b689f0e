// Stand-in for the maker's common library (Evmeto.IntegrationModule.Common, not served): filters, value
// conversion and the extensions that AtriumService.exe and Evmeto.BMC.Atrium call.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Management.Automation;
using System.Text;

namespace Evmeto.IntegrationModule.Common
{
    [Flags]
    public enum FilterOperator
    {
        None = 0,
        Equality = 1,
        Inequality = 2,
        LessThan = 4,
        LessThanOrEqual = 8,
        GreaterThan = 16,
        GreaterThanOrEqual = 32,
        Contains = 64,
        DoesNotContain = 128,
        StartsWith = 256,
        EndsWith = 512,
        Like = 1024,
        NotLike = 2048,

        EqualityFilterOperator = Equality | Inequality,
        TextFilterOperators = Contains | DoesNotContain | StartsWith | EndsWith | Like | NotLike,
        AllTextFilterOperators = EqualityFilterOperator | TextFilterOperators,
        AllFilterOperators = EqualityFilterOperator | LessThan | LessThanOrEqual | GreaterThan | GreaterThanOrEqual
    }

    public class FilterDescriptor
    {
        public string Name { get; set; }
        public FilterOperator Operator { get; set; }
        public object Value { get; set; }
    }

    public interface IValueConverter
    {
        object Convert(object value, Type type);

        T Convert<T>(object value);
    }

    /// <summary>
    /// Converts numbers, strings, dates and times of day into each other, culture-invariant.
    /// </summary>
    public class ValueConverter : IValueConverter
    {
        public object Convert(object value, Type type)
        {
            if (value == null || type.IsInstanceOfType(value))
            {
                return value;
            }
            var text = value is IFormattable formattable ? formattable.ToString(null, CultureInfo.InvariantCulture) : value.ToString();
            if (type == typeof(string))
            {
                return text;
            }
            if (type == typeof(DateTime))
            {
                return value is DateTimeOffset offset ? offset.UtcDateTime : DateTime.Parse(text, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
            }
            if (type == typeof(TimeSpan))
            {
                return TimeSpan.Parse(text, CultureInfo.InvariantCulture);
            }
            return System.Convert.ChangeType(value is IConvertible ? value : text, type, CultureInfo.InvariantCulture);
        }

        public T Convert<T>(object value)
        {
            return value == null ? default : (T)Convert(value, typeof(T));
        }
    }

    /// <summary>
    /// Reads PowerShell filters, hashtables or objects with Name, Operator and Value, into filter descriptors.
    /// </summary>
    public class FilterDescriptorParser
    {
        public IList<FilterDescriptor> ParseFilters(PSObject[] filters)
        {
            return (filters ?? new PSObject[0]).Select(ParseFilter).ToList();
        }

        private static FilterDescriptor ParseFilter(PSObject filter)
        {
            object Read(string name)
            {
                var value = filter.BaseObject is IDictionary dictionary ? dictionary[name] : filter.Properties[name]?.Value;
                return value is PSObject ps ? ps.BaseObject : value;
            }

            var name = Read(nameof(FilterDescriptor.Name))?.ToString();
            var op = Read(nameof(FilterDescriptor.Operator));
            if (string.IsNullOrEmpty(name) || op == null)
            {
                throw new ArgumentException("A filter needs a Name, an Operator and a Value.");
            }
            return new FilterDescriptor
            {
                Name = name,
                Operator = op as FilterOperator? ?? Enum.Parse<FilterOperator>(op.ToString(), true),
                Value = Read(nameof(FilterDescriptor.Value))
            };
        }
    }

    /// <summary>
    /// Writes a value as a PowerShell literal: $null, 'quoted' strings, $true and $false, culture-invariant numbers,
    /// [datetime] and [timespan] values, @{...} hashtables and @(...) arrays.
    /// </summary>
    public class PowerShellFormatProvider : IFormatProvider, ICustomFormatter
    {
        public object GetFormat(Type formatType) => formatType == typeof(ICustomFormatter) ? this : null;

        public string Format(string format, object arg, IFormatProvider formatProvider)
        {
            switch (arg)
            {
                case null:
                    return "$null";
                case bool value:
                    return value ? "$true" : "$false";
                case DateTime value:
                    return "[datetime]" + Quote(value.ToString("o", CultureInfo.InvariantCulture));
                case TimeSpan value:
                    return "[timespan]" + Quote(value.ToString("c", CultureInfo.InvariantCulture));
                case string or char or Enum:
                    return Quote(arg.ToString());
                case IFormattable value:
                    return value.ToString(null, CultureInfo.InvariantCulture);
                case IDictionary value:
                    return "@{" + string.Join("; ", value.Keys.Cast<object>().Select(x => Format(null, x, this) + "=" + Format(null, value[x], this))) + "}";
                case IEnumerable value:
                    return "@(" + string.Join(", ", value.Cast<object>().Select(x => Format(null, x, this))) + ")";
                default:
                    return Quote(arg.ToString());
            }
        }

        private static string Quote(string value) => "'" + value.Replace("'", "''") + "'";
    }
}

namespace Evmeto.IntegrationModule.Common.Extensions
{
    public static class CommonExtensions
    {
        public static bool IsNullOrEmpty(this string value) => string.IsNullOrEmpty(value);

        public static bool IsNotNullOrEmpty(this string value) => !string.IsNullOrEmpty(value);

        public static string ToBase64String(this string value) => Convert.ToBase64String(Encoding.UTF8.GetBytes(value ?? string.Empty));

        public static string FromBase64String(this string value) => Encoding.UTF8.GetString(Convert.FromBase64String(value));

        public static TValue GetValueOrDefault<TKey, TValue>(this IDictionary<TKey, TValue> source, TKey key)
        {
            return source.TryGetValue(key, out var value) ? value : default;
        }
    }
}

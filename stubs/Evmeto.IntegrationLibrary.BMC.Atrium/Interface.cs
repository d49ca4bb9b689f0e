// Stand-in for the maker's Atrium client library (Evmeto.IntegrationLibrary.BMC.Atrium.Interface, not served):
// the types and members that AtriumService.exe and Evmeto.BMC.Atrium use. They round-trip through JSON.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Evmeto.IntegrationLibrary.BMC.Atrium.Interface
{
    public enum RemedyDataType
    {
        Null,
        Integer,
        Real,
        Char,
        Diary,
        Enum,
        Time,
        Bitmask,
        Decimal,
        TextBlock,
        Currency,
        Date,
        TimeOfDay
    }

    public enum EntryMode
    {
        Required,
        Editable,
        /// <summary>The server sets the value.</summary>
        System
    }

    public class AttributeInfo
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public RemedyDataType DataType { get; set; }
        public EntryMode EntryMode { get; set; } = EntryMode.Editable;
        [Newtonsoft.Json.JsonProperty(ObjectCreationHandling = Newtonsoft.Json.ObjectCreationHandling.Replace)]
        public RemedyValue DefaultValue { get; set; } = RemedyValue.Null;
        public AttributeLimit Limits { get; set; }
    }

    public abstract class AttributeLimit
    {
    }

    public class EnumLimit : AttributeLimit
    {
        public List<EnumItem> Items { get; set; } = new List<EnumItem>();
    }

    public class EnumItem
    {
        public string Name { get; set; }
        public uint Number { get; set; }
    }

    public class RemedyValue
    {
        public static readonly RemedyValue Null = new RemedyValue(null, RemedyDataType.Null);

        public RemedyValue(object value, RemedyDataType dataType)
        {
            Value = value;
            DataType = dataType;
        }

        public object Value { get; }
        public RemedyDataType DataType { get; }

        public override bool Equals(object obj) => obj is RemedyValue other && other.DataType == DataType && Equals(other.Value, Value);

        public override int GetHashCode() => HashCode.Combine(DataType, Value);

        public static bool operator ==(RemedyValue left, RemedyValue right) => Equals(left, right);

        public static bool operator !=(RemedyValue left, RemedyValue right) => !Equals(left, right);

        /// <summary>
        /// The value as a qualification writes it: numbers culture-invariant, nothing for a null value.
        /// </summary>
        public override string ToString() => Value is IFormattable formattable
            ? formattable.ToString(null, CultureInfo.InvariantCulture)
            : Value?.ToString() ?? string.Empty;
    }

    public class CurrencyValue
    {
        public decimal Value { get; set; }
        public string CurrencyCode { get; set; }

        /// <summary>
        /// Reads an amount followed by an optional currency code, such as "12.50 USD".
        /// </summary>
        public static CurrencyValue Parse(string value)
        {
            var parts = value.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 0 || parts.Length > 2)
            {
                throw new FormatException($"'{value}' is not a currency value.");
            }
            return new CurrencyValue
            {
                Value = decimal.Parse(parts[0], NumberStyles.Number, CultureInfo.InvariantCulture),
                CurrencyCode = parts.Length == 2 ? parts[1] : null
            };
        }

        public override string ToString() => $"{Value.ToString(CultureInfo.InvariantCulture)} {CurrencyCode}".TrimEnd();
    }

    public class DiaryEntry
    {
        public const char EntrySeparator = '\u0003';
        public const char FieldSeparator = '\u0004';

        public DateTime? Time { get; set; }
        public string User { get; set; }
        public string Text { get; set; }

        /// <summary>
        /// Reads the server's diary text: entries closed by U+0003, each of Unix time, user and text parted by U+0004.
        /// </summary>
        public static IEnumerable<DiaryEntry> Parse(string value)
        {
            foreach (var entry in value.Split(EntrySeparator, StringSplitOptions.RemoveEmptyEntries))
            {
                var fields = entry.Split(FieldSeparator);
                yield return fields.Length == 3
                    ? new DiaryEntry { Time = DateTime.UnixEpoch.AddSeconds(long.Parse(fields[0], CultureInfo.InvariantCulture)), User = fields[1], Text = fields[2] }
                    : new DiaryEntry { Text = entry };
            }
        }
    }

    public class ClassInfo
    {
        public ClassInfo(string namespaceName, string className)
        {
            NamespaceName = namespaceName;
            ClassName = className;
        }

        public string NamespaceName { get; }
        public string ClassName { get; }
    }

    public class AttributeValue
    {
        public AttributeValue(string name, RemedyValue value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; }
        public RemedyValue Value { get; }
    }

    /// <summary>
    /// An instance, or any record of the server, as attribute names and values.
    /// </summary>
    public class Instance
    {
        public IDictionary<string, RemedyValue> Values { get; } = new Dictionary<string, RemedyValue>(StringComparer.OrdinalIgnoreCase);

        public bool TryGetValue(string name, out RemedyValue value) => Values.TryGetValue(name, out value);

        public RemedyValue GetValue(string name) => Values.TryGetValue(name, out var value) ? value : RemedyValue.Null;
    }

    public abstract class InstanceRequest
    {
        public string Namespace { get; set; }
        public string ClassId { get; set; }
        public string DatasetId { get; set; }
    }

    public class GetInstanceRequest : InstanceRequest
    {
        public string Qualifier { get; set; }
        public string SortBy { get; set; }
        public bool Ascending { get; set; }
        public uint FirstRetrieve { get; set; }
        public uint MaxRetrieve { get; set; }
    }

    public class CreateInstanceRequest : InstanceRequest
    {
        public List<AttributeValue> AttributeValues { get; set; } = new List<AttributeValue>();
    }

    public class UpdateInstanceRequest : CreateInstanceRequest
    {
        public string InstanceId { get; set; }
    }

    public class DeleteInstanceRequest : InstanceRequest
    {
        public string InstanceId { get; set; }
    }

    public interface IAtriumClient : IDisposable
    {
        IEnumerable<AttributeInfo> GetAttributeList(ClassInfo classInfo);
    }

    public class AtriumException : Exception
    {
        public AtriumException(string message)
            : base(message)
        {
        }
    }
}

namespace Evmeto.IntegrationLibrary.BMC.Atrium.Interface.Extensions
{
    public static class AttributeInfoExtensions
    {
        public static AttributeInfo FindByNameOrId(this IEnumerable<AttributeInfo> attributes, string nameOrId)
        {
            return attributes.FirstOrDefault(x => string.Equals(x.Id, nameOrId, StringComparison.OrdinalIgnoreCase))
                ?? attributes.FirstOrDefault(x => string.Equals(x.Name, nameOrId, StringComparison.OrdinalIgnoreCase));
        }
    }
}

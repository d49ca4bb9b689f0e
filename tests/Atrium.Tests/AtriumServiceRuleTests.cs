/*
 * Checks the helpers behind the program's commands, working from AttributeInfo descriptions held
 * in memory. QualificationBuilder turns filters into query text, AtriumValueConverter moves values
 * between .NET types and Remedy values in both directions, and AttributeValueBuilder resolves keys
 * to typed attribute values. Name, Count and Status stand for a text, an integer and an
 * enumeration attribute; Of builds a bare attribute named X of any data type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Evmeto.AtriumService.Domain;
using Evmeto.IntegrationLibrary.BMC.Atrium.Interface;
using Evmeto.IntegrationModule.Common;
using Xunit;

namespace AtriumTests
{
    /// <summary>
    /// The rules AtriumService.exe's commands rest on: qualifications, value conversion, attribute lookup.
    /// </summary>
    public class AtriumServiceRuleTests
    {
        private static readonly AttributeInfo Name = new AttributeInfo { Id = "CS_NAME", Name = "Name", DataType = RemedyDataType.Char };
        private static readonly AttributeInfo Count = new AttributeInfo { Id = "CS_COUNT", Name = "Count", DataType = RemedyDataType.Integer };
        /// <summary>
        /// Status numbers its items 0 and 2, leaving a gap, so a lookup by name can't be mistaken
        /// for a position in the list.
        /// </summary>
        private static readonly AttributeInfo Status = new AttributeInfo
        {
            Id = "CS_STATUS",
            Name = "Status",
            DataType = RemedyDataType.Enum,
            Limits = new EnumLimit { Items = { new EnumItem { Name = "Deployed", Number = 0 }, new EnumItem { Name = "Down", Number = 2 } } }
        };

        private static AttributeInfo Of(RemedyDataType dataType) => new AttributeInfo { Id = "X", Name = "X", DataType = dataType };

        /// <summary>
        /// Worked cases: quotes inside a value are doubled, so say "hi" becomes "say ""hi""".
        /// Contains and StartsWith put the LIKE wildcards %, _ and [ in brackets, so 5%_[ becomes
        /// %5[%][_][[]%, while Like and NotLike pass the pattern as given. The negative forms put
        /// NOT in front. Numbers stay unquoted, the id CS_COUNT is written as the name Count, and
        /// the enum name Down is written as its number 2.
        /// </summary>
        [Theory]
        [InlineData("Name", FilterOperator.Equality, "web", "'Name' = \"web\"")]
        [InlineData("Name", FilterOperator.Inequality, "say \"hi\"", "'Name' != \"say \"\"hi\"\"\"")]
        [InlineData("Name", FilterOperator.Contains, "5%_[", "'Name' LIKE \"%5[%][_][[]%\"")]
        [InlineData("Name", FilterOperator.DoesNotContain, "x", "NOT 'Name' LIKE \"%x%\"")]
        [InlineData("Name", FilterOperator.StartsWith, "w_", "'Name' LIKE \"w[_]%\"")]
        [InlineData("Name", FilterOperator.EndsWith, "1", "'Name' LIKE \"%1\"")]
        [InlineData("Name", FilterOperator.Like, "w_b%", "'Name' LIKE \"w_b%\"")]
        [InlineData("Name", FilterOperator.NotLike, "w%", "NOT 'Name' LIKE \"w%\"")]
        [InlineData("Name", FilterOperator.LessThan, "m", "'Name' < \"m\"")]
        [InlineData("CS_COUNT", FilterOperator.Equality, "4", "'Count' = 4")]
        [InlineData("Count", FilterOperator.LessThanOrEqual, 4, "'Count' <= 4")]
        [InlineData("Count", FilterOperator.GreaterThan, 4, "'Count' > 4")]
        [InlineData("Count", FilterOperator.GreaterThanOrEqual, 4, "'Count' >= 4")]
        [InlineData("Status", FilterOperator.Equality, "Down", "'Status' = 2")]
        public void QualificationBuilderWritesEachOperator(string name, FilterOperator op, object value, string expected)
        {
            var builder = new QualificationBuilder(new[] { Name, Count, Status });
            Assert.Equal(expected, builder.BuildQualifier(new FilterDescriptor { Name = name, Operator = op, Value = value }));
        }

        [Fact]
        public void QualificationBuilderJoinsFiltersAndRefusesWhatItCannotWrite()
        {
            // Filters are joined with AND in the given order. The lower-case name is refused here
            // even though AttributeValueBuilder accepts it below, and the operator None is refused
            // as well.
            var builder = new QualificationBuilder(new[] { Name, Count });
            var filters = new[]
            {
                new FilterDescriptor { Name = "Name", Operator = FilterOperator.Equality, Value = "a" },
                new FilterDescriptor { Name = "Count", Operator = FilterOperator.GreaterThan, Value = 1 }
            };
            Assert.Equal("'Name' = \"a\" AND 'Count' > 1", builder.BuildQualifier(filters));
            Assert.Throws<ArgumentException>(() => builder.BuildQualifier(new FilterDescriptor { Name = "name", Operator = FilterOperator.Equality, Value = "a" }));
            Assert.Throws<ArgumentException>(() => builder.BuildQualifier(new FilterDescriptor { Name = "Name", Operator = FilterOperator.None, Value = "a" }));
        }

        /// <summary>
        /// Each row gives the data type, the input, the stored Remedy value and what reading it
        /// back returns. Time is stored as Unix seconds: 2024-03-01 08:00 UTC is 1709280000. Date
        /// is stored as the Julian day number, 2460325 for 2024-01-15. Time of day is stored as
        /// seconds since midnight: 23*3600 + 59*60 + 59 = 86399.
        /// </summary>
        public static IEnumerable<object[]> DataTypes()
        {
            var time = new DateTime(2024, 3, 1, 8, 0, 0, DateTimeKind.Utc);
            yield return new object[] { RemedyDataType.Char, 12, "12", "12" };
            yield return new object[] { RemedyDataType.Integer, "42", 42, 42 };
            yield return new object[] { RemedyDataType.Real, "0.25", 0.25, 0.25 };
            yield return new object[] { RemedyDataType.Decimal, 12.5, "12.5", 12.5m };
            yield return new object[] { RemedyDataType.Bitmask, 3L, 3u, 3u };
            yield return new object[] { RemedyDataType.Time, time, 1709280000, time };
            yield return new object[] { RemedyDataType.Date, "2024-01-15", 2460325, new DateTime(2024, 1, 15, 0, 0, 0, DateTimeKind.Utc) };
            yield return new object[] { RemedyDataType.TimeOfDay, "23:59:59", 86399, new TimeSpan(23, 59, 59) };
        }

        [Theory]
        [MemberData(nameof(DataTypes))]
        public void AtriumValueConverterConvertsEachDataTypeBothWays(RemedyDataType dataType, object input, object remedy, object output)
        {
            var value = AtriumValueConverter.ToRemedyValue(Of(dataType), input);
            Assert.Equal((remedy, dataType), (value.Value, value.DataType));
            Assert.Equal(output, AtriumValueConverter.FromRemedyValue(Of(dataType), value));
        }

        [Fact]
        public void AtriumValueConverterReadsCurrencyDiaryAndEnumByNameOrNumber()
        {
            var price = AtriumValueConverter.ToRemedyValue(Of(RemedyDataType.Currency), "10.50 EUR");
            Assert.Equal("10.50 EUR", AtriumValueConverter.FromRemedyValue(Of(RemedyDataType.Currency), price));

            var diary = new RemedyValue("1709280000\u0004Demo\u0004one\u0003", RemedyDataType.Diary);
            var entry = Assert.IsType<DiaryEntry>(Assert.Single((IEnumerable<DiaryEntry>)AtriumValueConverter.FromRemedyValue(Of(RemedyDataType.Diary), diary)));
            // The expected DateTime has no kind, and DateTime equality compares only ticks, so
            // this also matches a UTC result.
            Assert.Equal(("Demo", "one", new DateTime(2024, 3, 1, 8, 0, 0)), (entry.User, entry.Text, entry.Time));

            // Enum names match regardless of case (down gives 2), and a number that names no item
            // is kept as it is (7). Reading back returns the item's name when one exists and the
            // raw number otherwise.
            Assert.Equal(2u, AtriumValueConverter.ToRemedyValue(Status, "down").Value);
            Assert.Equal(7u, AtriumValueConverter.ToRemedyValue(Status, "7").Value);
            Assert.Equal("Down", AtriumValueConverter.FromRemedyValue(Status, new RemedyValue(2u, RemedyDataType.Enum)));
            Assert.Equal(7u, AtriumValueConverter.FromRemedyValue(Status, new RemedyValue(7u, RemedyDataType.Enum)));
            // Null input yields the shared RemedyValue.Null instance itself, not a new empty
            // value.
            Assert.Same(RemedyValue.Null, AtriumValueConverter.ToRemedyValue(Status, null));
        }

        /// <summary>
        /// 1.02:00:00 parses as one day and two hours, which is above 23:59:59, and the negative
        /// value falls below 00:00:00; each row expects a FormatException whose message contains
        /// the given text.
        /// </summary>
        [Theory]
        [InlineData(RemedyDataType.TimeOfDay, "1.02:00:00", "Time of day values must be between 00:00:00 and 23:59:59.")]
        [InlineData(RemedyDataType.TimeOfDay, "-00:00:01", "Time of day values must be between")]
        [InlineData(RemedyDataType.Integer, "many", "The value 'many' is not a valid entry for field 'X'.")]
        [InlineData(RemedyDataType.Enum, "Up", "is not a valid enumeration")]
        [InlineData(RemedyDataType.TextBlock, "text", "The attribute 'X' is not supported.")]
        public void AtriumValueConverterRefusesInvalidValues(RemedyDataType dataType, string input, string message)
        {
            // The Enum row needs Status, whose items give Up something to miss; the other rows use
            // the bare attribute X that the messages name.
            var attribute = dataType == RemedyDataType.Enum ? Status : Of(dataType);
            Assert.Contains(message, Assert.Throws<FormatException>(() => AtriumValueConverter.ToRemedyValue(attribute, input)).Message);
        }

        [Fact]
        public void AttributeValueBuilderFindsAttributesByIdOrName()
        {
            var builder = new AttributeValueBuilder(new[] { Name, Count });
            // Keys match either the attribute id (CS_COUNT) or the name regardless of case (name),
            // and the string "5" becomes the integer 5 through Count's type.
            var values = builder.GetAttributeValues(new Dictionary<string, object> { ["CS_COUNT"] = "5", ["name"] = "web" }).ToList();
            // Each result carries the attribute's name rather than the key given, in the order of
            // the input keys.
            Assert.Equal(new[] { ("Count", (object)5), ("Name", "web") }, values.Select(x => (x.Name, x.Value.Value)));
            var error = Assert.Throws<ArgumentException>(() => builder.GetAttributeValue("Nothing", 1));
            Assert.Equal("The attribute 'Nothing' was not found.", error.Message);
        }
    }
}

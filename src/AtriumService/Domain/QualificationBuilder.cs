/*
 * Builds a qualification string from filter descriptors, joining one clause per filter with AND.
 * Each filter's attribute is found by exact id or name. Its value is converted with
 * AtriumValueConverter.ToRemedyValue and rendered from the resulting RemedyValue rather than from
 * the caller's raw input. IsNumeric decides whether that rendered value is written bare or inside
 * double quotes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Evmeto.IntegrationModule.Common;
using Evmeto.IntegrationLibrary.BMC.Atrium.Interface;
using Evmeto.IntegrationModule.Common.Extensions;

namespace Evmeto.AtriumService.Domain {

    public class QualificationBuilder {
        private readonly List<AttributeInfo> _attributes;

        public QualificationBuilder(IEnumerable<AttributeInfo> attributes) {
            _attributes = attributes.ToList();
        }

        public string BuildQualifier(IEnumerable<FilterDescriptor> filters) {
            // An empty filter list yields an empty string.
            return string.Join(" AND ", filters.Select(BuildQualifier));
        }

        public string BuildQualifier(FilterDescriptor filterDescriptor) {
            var info = GetAttributeInfo(filterDescriptor.Name);
            var value = AtriumValueConverter.ToRemedyValue(info, filterDescriptor.Value).ToString();
            var isNumeric = info.DataType.IsNumeric();
            if (!isNumeric) {
                // Embedded double quotes are doubled so a text value cannot close its surrounding
                // quotes early; numeric values are left as rendered.
                value = value?.Replace("\"", "\"\"");
            }

            switch (filterDescriptor.Operator) {
                case FilterOperator.Equality:
                    value = isNumeric ? value : $"\"{value}\"";
                    return $"'{info.Name}' = {value}";
                case FilterOperator.Inequality:
                    value = isNumeric ? value : $"\"{value}\"";
                    return $"'{info.Name}' != {value}";
                case FilterOperator.Contains:
                    // The wildcard operators escape [, % and _ in the value so that they match
                    // literally; Contains with "50%_off" gives 'Name' LIKE "%50[%][_]off%".
                    return $"'{info.Name}' LIKE \"%{value.EscapeWildcards()}%\"";
                case FilterOperator.DoesNotContain:
                    return $"NOT '{info.Name}' LIKE \"%{value.EscapeWildcards()}%\"";
                case FilterOperator.StartsWith:
                    return $"'{info.Name}' LIKE \"{value.EscapeWildcards()}%\"";
                case FilterOperator.EndsWith:
                    return $"'{info.Name}' LIKE \"%{value.EscapeWildcards()}\"";
                case FilterOperator.Like:
                    // Like and NotLike keep the caller's wildcards, so the value acts as a
                    // pattern.
                    return $"'{info.Name}' LIKE \"{value}\"";
                case FilterOperator.NotLike:
                    return $"NOT '{info.Name}' LIKE \"{value}\"";
                case FilterOperator.LessThan:
                    value = isNumeric ? value : $"\"{value}\"";
                    return $"'{info.Name}' < {value}";
                case FilterOperator.LessThanOrEqual:
                    value = isNumeric ? value : $"\"{value}\"";
                    return $"'{info.Name}' <= {value}";
                case FilterOperator.GreaterThan:
                    value = isNumeric ? value : $"\"{value}\"";
                    return $"'{info.Name}' > {value}";
                case FilterOperator.GreaterThanOrEqual:
                    value = isNumeric ? value : $"\"{value}\"";
                    return $"'{info.Name}' >= {value}";
                default:
                    throw new ArgumentException("Unsupported filter operation requested.");
            }
        }

        private bool TryGetAttributeInfo(string key, out AttributeInfo attributeInfo){
            // The id or the name must match exactly and case-sensitively; the first attribute in
            // list order that matches either one wins.
            attributeInfo = _attributes.FirstOrDefault(x => x.Id.Equals(key, StringComparison.Ordinal)
                || x.Name.Equals(key, StringComparison.Ordinal));
            return attributeInfo != null;
        }

        private AttributeInfo GetAttributeInfo(string id) {
            if (TryGetAttributeInfo(id, out var attributeInfo)) {
                return attributeInfo;
            }
            throw new ArgumentException($"The attribute {id} was not found.");
        }
    }
}

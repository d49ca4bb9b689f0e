/*
 * Resolves caller-supplied keys, either attribute ids or names, to the class's AttributeInfo, and
 * turns a dictionary of raw values into AttributeValue pairs keyed by the attribute's real name.
 * Each value is converted by AtriumValueConverter.ToRemedyValue, so a bad value surfaces as a
 * FormatException and an unknown key as an ArgumentException.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Evmeto.IntegrationLibrary.BMC.Atrium.Interface;

namespace Evmeto.AtriumService.Domain {

    public class AttributeValueBuilder {
        private readonly IDictionary<string, AttributeInfo> _attributesById;

        public AttributeValueBuilder(IEnumerable<AttributeInfo> attributes) {
            // Two attributes with the same Id make ToDictionary throw here.
            _attributesById = attributes.ToDictionary(x => x.Id, x => x);
        }

        public IEnumerable<AttributeValue> GetAttributeValues(IDictionary<string, object> values) {
            // Select is deferred, so the lookups and conversions run, and can throw, only when the
            // result is enumerated.
            return values.Select(x => GetAttributeValue(x.Key, x.Value));
        }

        public AttributeValue GetAttributeValue(string key, object value) {
            var attribute = GetAttribute(key);
            var atriumValue = AtriumValueConverter.ToRemedyValue(attribute, value);
            return new AttributeValue(attribute.Name, atriumValue);
        }

        public AttributeInfo GetAttribute(string key) {
            if (TryGetAttributeInfo(key, out var attribute)) {
                return attribute;
            }
            throw AttributeNotFoundException(key);
        }

        /// <summary>
        /// Attempts to identify an attribute using a name or id and returns the <see cref="AttributeInfo"/>.
        /// </summary>
        public bool TryGetAttributeInfo(string key, out AttributeInfo attribute) {
            // An exact, case-sensitive id match wins; otherwise the first attribute whose name
            // matches while ignoring case is used.
            if (_attributesById.TryGetValue(key, out attribute)) {
                return true;
            }
            attribute = _attributesById.Values.FirstOrDefault(x => x.Name.Equals(key, StringComparison.OrdinalIgnoreCase));
            return attribute != null;
        }

        private static Exception AttributeNotFoundException(string name) {
            return new ArgumentException(string.Format(CultureInfo.InvariantCulture, "The attribute '" + name + "' was not found."));
        }
    }
}

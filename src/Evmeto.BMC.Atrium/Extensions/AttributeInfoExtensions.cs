/*
 * Derives design-time facts from an attribute's metadata: the values it may take and whether it
 * can be written.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EnsureThat;
using Evmeto.IntegrationLibrary.BMC.Atrium.Interface;

namespace Evmeto.BMC.Atrium.Extensions
{
    public static class AttributeInfoExtensions
    {
        public static IEnumerable<string> ListAllowedValues(
            this AttributeInfo attributeInfo)
        {
            if (attributeInfo == null)
            {
                throw new ArgumentNullException("attributeInfo");
            }

            // Only Enum attributes whose Limits is an EnumLimit produce values; every other case
            // returns an empty array, so callers never receive null.
            if (attributeInfo.DataType == RemedyDataType.Enum)
            {
                var limit = attributeInfo.Limits as EnumLimit;
                if (limit != null)
                {
                    // Select is lazy, so the names are read from Items when enumerated, not when
                    // returned.
                    return limit.Items.Select(x => x.Name);
                }
            }

            return new string[0];
        }

        public static bool IsMutable(this AttributeInfo attributeInfo)
        {
            EnsureArg.IsNotNull(attributeInfo, "attributeInfo");

            // Only Editable and Required entry modes count as mutable; every other mode is
            // read-only.
            return attributeInfo.EntryMode == EntryMode.Editable ||
                   attributeInfo.EntryMode == EntryMode.Required;
        }
    }
}

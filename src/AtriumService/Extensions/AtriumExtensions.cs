/*
 * Lists the attributes of an Atrium class through IAtriumClient, keeping only the data types this
 * service can convert.
 */
using System.Collections.Generic;
using System.Linq;
using Evmeto.IntegrationLibrary.BMC.Atrium.Interface;

namespace Evmeto.AtriumService.Extensions {
    
    public static class AtriumExtensions {

        /// <summary>
        /// Attempts to lists the attributes of the specified class
        /// </summary>
        public static IEnumerable<AttributeInfo> ListAttributes(this IAtriumClient atriumClient, string namespaceName, string className) {
            // A null or empty namespace or class name returns an empty array without calling the
            // client.
            if (string.IsNullOrEmpty(namespaceName) || string.IsNullOrEmpty(className)) {
                return new AttributeInfo[0];
            }
            var classInfo = new ClassInfo(namespaceName, className);
            // The filter is deferred and runs as the caller enumerates; IsSupported here resolves
            // to this class's copy, which accepts the same eleven types as
            // RemedyDataTypeExtensions.IsSupported.
            return atriumClient.GetAttributeList(classInfo).Where(x => x.DataType.IsSupported());
        }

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
    }
}

/*
 * Creates AtriumException instances with fixed message texts for invalid attribute values,
 * unsupported data types, missing datasets and failed publishes; each method returns the exception
 * for the caller to throw.
 */
using System;
using Evmeto.IntegrationLibrary.BMC.Atrium.Interface;

namespace Evmeto.AtriumService.Exceptions {

    public static class ExceptionFactory {

        public static Exception InvalidAttributeValueException(AttributeInfo attributeInfo, object value, string details) {
            return new AtriumException($"The value '{value}' is not a valid input for the '{attributeInfo.Name}' attribute. {details}");
        }

        public static Exception DataTypeIsNotSupported() {
            return new AtriumException($"Data type is not supported.");
        }

        public static Exception DatasetNotFoundException(string name) {
            return new AtriumException($"The dataset '{name}' does not exist.");
        }

        /// <summary>
        /// Only the message of e is kept; e is not attached as an inner exception.
        /// </summary>
        public static Exception PublishInstanceException(string instanceId, Exception e) {
            return new AtriumException($"Failed to publish instance {instanceId}. {e.Message}");
        }
    }
}

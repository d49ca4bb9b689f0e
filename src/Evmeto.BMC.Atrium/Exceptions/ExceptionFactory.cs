/*
 * Builds the module's exceptions with their user-facing messages but does not throw them; callers
 * throw the returned object. Problems with data and attributes become AtriumException, while
 * missing discovery or connection inputs become DiscoveryException, and the declared return type
 * shows which one a caller gets.
 */
using Evmeto.BMC.Atrium.Extensions;
using Evmeto.IntegrationLibrary.BMC.Atrium.Interface;
using Evmeto.IntegrationModule.Discovery;
using System;

namespace Evmeto.BMC.Atrium.Exceptions
{
    public static class ExceptionFactory
    {
        /// <summary>
        /// The value is formatted with its ToString, and details is appended after a space, so an
        /// empty details ends the message with that space.
        /// </summary>
        public static Exception InvalidAttributeValueException(AttributeInfo attributeInfo, object value, string details)
        {
            return new AtriumException($"The value '{value}' is not a valid input for the '{attributeInfo.Name}' attribute. {details}");
        }
        public static Exception InvalidAttributeException(string key, string namespaceId, string classId)
        {
            return new AtriumException($"The attribute '{key} is not a valid attribute for {namespaceId}:{classId}");
        }

        public static Exception DataTypeIsNotSupported()
        {
            return new AtriumException("Data type is not supported.");
        }

        public static Exception DatasetNotFoundException(string name)
        {
            return new AtriumException($"The dataset '{name}' does not exist.");
        }

        /// <summary>
        /// DiscoveryGateway uses this when a required connection property is null.
        /// </summary>
        public static DiscoveryException MissingDiscoveryParameter(string inputName)
        {
            return new DiscoveryException($"You must provide a value for the parameter '{inputName}'");
        }

        public static DiscoveryException MissingConnectionFieldException(string inputName)
        {
            return new DiscoveryException($"You must provide a value for the connection field '{inputName}'");
        }

        /// <summary>
        /// Only the inner exception's Message is copied into the text; its type and stack trace are
        /// not attached.
        /// </summary>
        public static Exception PublishInstanceException(string instanceId, Exception e)
        {
            return new AtriumException($"Failed to publish instance {instanceId}. {e.Message}");
        }

        public static DiscoveryException RequiredParameterException(string parameterName)
        {
            return new DiscoveryException($"You must provide a value for the required parameter '{parameterName}'");
        }
    }
}

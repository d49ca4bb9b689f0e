/*
 * Adds Atrium attributes to a design context as filters, outputs or parameters. Each attribute's
 * Name serves as both the key and the display name, and its data type goes through ToClrType, so
 * the Remedy type decides the CLR type shown.
 */
using System.Collections.Generic;
using Evmeto.IntegrationLibrary.BMC.Atrium.Interface;
using Evmeto.IntegrationModule.Discovery;

namespace Evmeto.BMC.Atrium.Extensions
{
    public static class DesignContextExtensions
    {
        /// <summary>
        /// Adds one filter per attribute in sequence order; a duplicate name is passed to the
        /// context again, and what happens then is up to the context.
        /// </summary>
        public static void AddFilterRange(this IDesignContext context,
            IEnumerable<AttributeInfo> attributes)
        {
            foreach (var attribute in attributes)
            {
                AddFilter(context, attribute);
            }
        }

        /// <summary>
        /// A filter also carries the operator set from ListFilterOperators and, for enums, the
        /// allowed item names.
        /// </summary>
        public static IActivityFilterBuilder AddFilter(this IDesignContext context,
            AttributeInfo attribute)
        {
            return context.AddFilter(attribute.Name)
                .WithDisplayName(attribute.Name)
                .WithDataType(attribute.DataType.ToClrType())
                .WithOperators(attribute.ListFilterOperators())
                .WithValues(attribute.ListAllowedValues());
        }

        public static void AddOutputRange(this IDesignContext context,
            IEnumerable<AttributeInfo> attributes)
        {
            foreach (var attribute in attributes)
            {
                AddOutput(context, attribute);
            }
        }

        /// <summary>
        /// Outputs get only a name and a type, with no allowed values.
        /// </summary>
        public static IActivityOutputBuilder AddOutput(this IDesignContext context,
            AttributeInfo attribute)
        {
            return context.AddOutput(attribute.Name)
                .WithDisplayName(attribute.Name)
                .WithDataType(attribute.DataType.ToClrType());
        }

        /// <summary>
        /// Parameters get the enum names as allowed values but are not marked mandatory; the caller
        /// sets that on the returned builder.
        /// </summary>
        public static IActivityParameterBuilder AddParameter(
            this IDesignContext context, AttributeInfo attributeInfo)
        {
            var allowedValues = attributeInfo.ListAllowedValues();

            return context.AddParameter(attributeInfo.Name)
                .WithDisplayName(attributeInfo.Name)
                .WithDataType(attributeInfo.DataType.ToClrType())
                .WithValues(allowedValues);
        }
    }
}

// Stand-in for the interfaces of the maker's integration module (Evmeto.IntegrationModule.Discovery, not served):
// what the orchestrator's integration module hands a discovery plug-in, with the members the plug-in calls.
using System;
using System.Collections.Generic;
using Evmeto.IntegrationModule.Common;

namespace Evmeto.IntegrationModule.Discovery
{
    public interface IDiscoveryGateway
    {
        void DesignActivity(IDesignContext context);

        void FinalizeActivity(IFinalizeContext context);
    }

    public interface IDesignContext
    {
        string ActivityName { get; }
        IDictionary<string, string> Properties { get; }

        bool HasPropertyChanged(string propertyName);

        IActivityDiscoveryBuilder AddDiscovery(string name);

        IActivityParameterBuilder AddParameter(string name);

        IActivityFilterBuilder AddFilter(string name);

        IActivityOutputBuilder AddOutput(string name);
    }

    public interface IActivityDiscoveryBuilder
    {
        IActivityDiscoveryBuilder WithValue(string value);

        IActivityDiscoveryBuilder WithValues(params IEnumerable<string> values);
    }

    public interface IActivityParameterBuilder
    {
        IActivityParameterBuilder WithDisplayName(string displayName);

        IActivityParameterBuilder WithDataType(Type dataType);

        IActivityParameterBuilder WithValues(IEnumerable<string> values);

        IActivityParameterBuilder WithDefaultValue(object value);

        IActivityParameterBuilder IsMandatory(bool mandatory = true);

        IActivityParameterBuilder IsDynamic();

        IActivityParameterBuilder AllowEmptyString(bool allow);
    }

    public interface IActivityFilterBuilder
    {
        IActivityFilterBuilder WithDisplayName(string displayName);

        IActivityFilterBuilder WithDataType(Type dataType);

        IActivityFilterBuilder WithOperators(FilterOperator operators);

        IActivityFilterBuilder WithValues(IEnumerable<string> values);
    }

    public interface IActivityOutputBuilder
    {
        IActivityOutputBuilder WithDisplayName(string displayName);

        IActivityOutputBuilder WithDataType(Type dataType);
    }

    public interface IFinalizeContext
    {
        string ActivityName { get; }
        IDictionary<string, string> Properties { get; }

        IParameterSetBuilder UseParameterSet(string parameterSetName);
    }

    public interface IParameterSetBuilder
    {
        IParameterMappingBuilder SetParameter(string cmdletParameterName);
    }

    public interface IParameterMappingBuilder
    {
        IParameterSetBuilder ToConstantValue(object value);

        IParameterSetBuilder ToParameter(string activityParameterName);

        IParameterSetBuilder ToFilterExpression(IFormatProvider formatProvider);

        IParameterSetBuilder ToHashTableExpression(IFormatProvider formatProvider);
    }

    public class DiscoveryException : Exception
    {
        public DiscoveryException(string message)
            : base(message)
        {
        }
    }
}

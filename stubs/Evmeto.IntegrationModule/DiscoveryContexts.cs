// Plain stand-in of the host's part, the orchestrator's integration module, which can't be had: a design context
// that records what a discovery plug-in designs, and a finalize context that renders the cmdlet call an activity runs.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using Evmeto.IntegrationModule.Common;

namespace Evmeto.IntegrationModule.Discovery
{
    public class DesignContext : IDesignContext
    {
        public DesignContext(string activityName, IDictionary<string, string> properties, params string[] changedProperties)
        {
            ActivityName = activityName;
            Properties = properties;
            ChangedProperties = new HashSet<string>(changedProperties);
        }

        public string ActivityName { get; }
        public IDictionary<string, string> Properties { get; }
        public ISet<string> ChangedProperties { get; }
        public List<DesignItem> Items { get; } = new List<DesignItem>();

        public IEnumerable<DesignItem> Of(string kind) => Items.Where(x => x.Kind == kind);

        public bool HasPropertyChanged(string propertyName) => ChangedProperties.Contains(propertyName);

        public IActivityDiscoveryBuilder AddDiscovery(string name) => Add("Discovery", name);

        public IActivityParameterBuilder AddParameter(string name) => Add("Parameter", name);

        public IActivityFilterBuilder AddFilter(string name) => Add("Filter", name);

        public IActivityOutputBuilder AddOutput(string name) => Add("Output", name);

        private DesignItem Add(string kind, string name)
        {
            var item = new DesignItem(kind, name);
            Items.Add(item);
            return item;
        }
    }

    /// <summary>
    /// A discovery, parameter, filter or output, with what the builders set on it.
    /// </summary>
    public class DesignItem : IActivityDiscoveryBuilder, IActivityParameterBuilder, IActivityFilterBuilder, IActivityOutputBuilder
    {
        public DesignItem(string kind, string name)
        {
            Kind = kind;
            Name = name;
        }

        public string Kind { get; }
        public string Name { get; }
        public List<string> Values { get; } = new List<string>();
        public string Value { get; private set; }
        public Type DataType { get; private set; }
        public string DisplayName { get; private set; }
        public FilterOperator Operators { get; private set; }
        public bool Mandatory { get; private set; }
        public bool Dynamic { get; private set; }
        public object DefaultValue { get; private set; }
        public bool AllowsEmptyString { get; private set; }

        public override string ToString()
        {
            return $"{Kind} '{Name}'"
                + (DataType != null ? $" [{DataType.Name}]" : "")
                + (Value != null ? $" = '{Value}'" : "")
                + (Values.Count > 0 ? $" of ({string.Join(", ", Values)})" : "")
                + (Operators != FilterOperator.None ? $" by {Operators}" : "")
                + (Mandatory ? " mandatory" : "") + (Dynamic ? " dynamic" : "")
                + (DefaultValue != null ? $" default {DefaultValue}" : "") + (AllowsEmptyString ? " may be empty" : "");
        }

        private DesignItem Set(Action set)
        {
            set();
            return this;
        }

        IActivityDiscoveryBuilder IActivityDiscoveryBuilder.WithValue(string value) => Set(() => Value = value);
        IActivityDiscoveryBuilder IActivityDiscoveryBuilder.WithValues(params IEnumerable<string> values) => Set(() => Values.AddRange(values));
        IActivityParameterBuilder IActivityParameterBuilder.WithDisplayName(string displayName) => Set(() => DisplayName = displayName);
        IActivityParameterBuilder IActivityParameterBuilder.WithDataType(Type dataType) => Set(() => DataType = dataType);
        IActivityParameterBuilder IActivityParameterBuilder.WithValues(IEnumerable<string> values) => Set(() => Values.AddRange(values));
        IActivityParameterBuilder IActivityParameterBuilder.WithDefaultValue(object value) => Set(() => DefaultValue = value);
        IActivityParameterBuilder IActivityParameterBuilder.IsMandatory(bool mandatory) => Set(() => Mandatory = mandatory);
        IActivityParameterBuilder IActivityParameterBuilder.IsDynamic() => Set(() => Dynamic = true);
        IActivityParameterBuilder IActivityParameterBuilder.AllowEmptyString(bool allow) => Set(() => AllowsEmptyString = allow);
        IActivityFilterBuilder IActivityFilterBuilder.WithDisplayName(string displayName) => Set(() => DisplayName = displayName);
        IActivityFilterBuilder IActivityFilterBuilder.WithDataType(Type dataType) => Set(() => DataType = dataType);
        IActivityFilterBuilder IActivityFilterBuilder.WithOperators(FilterOperator operators) => Set(() => Operators = operators);
        IActivityFilterBuilder IActivityFilterBuilder.WithValues(IEnumerable<string> values) => Set(() => Values.AddRange(values));
        IActivityOutputBuilder IActivityOutputBuilder.WithDisplayName(string displayName) => Set(() => DisplayName = displayName);
        IActivityOutputBuilder IActivityOutputBuilder.WithDataType(Type dataType) => Set(() => DataType = dataType);
    }

    /// <summary>
    /// Holds what the user gave at run time and renders the cmdlet call from what the finalizer maps.
    /// </summary>
    public class FinalizeContext : IFinalizeContext, IParameterSetBuilder, IParameterMappingBuilder
    {
        private readonly IFormatProvider _formatProvider = new PowerShellFormatProvider();
        private string _parameter;

        public FinalizeContext(string activityName, IDictionary<string, string> properties)
        {
            ActivityName = activityName;
            Properties = properties;
        }

        public string ActivityName { get; }
        public IDictionary<string, string> Properties { get; }
        public IDictionary<string, object> ParameterValues { get; } = new Dictionary<string, object>();
        public IDictionary<string, object> DynamicValues { get; } = new Dictionary<string, object>();
        public IList<FilterDescriptor> Filters { get; } = new List<FilterDescriptor>();

        public string ParameterSetName { get; private set; }
        public List<KeyValuePair<string, string>> Parameters { get; } = new List<KeyValuePair<string, string>>();

        public string CommandLine => ActivityName + string.Concat(Parameters.Select(x => $" -{x.Key}:{x.Value}"));

        public IParameterSetBuilder UseParameterSet(string parameterSetName)
        {
            ParameterSetName = parameterSetName;
            return this;
        }

        public IParameterMappingBuilder SetParameter(string cmdletParameterName)
        {
            _parameter = cmdletParameterName;
            return this;
        }

        public IParameterSetBuilder ToConstantValue(object value) => Render(_formatProvider, value);

        public IParameterSetBuilder ToParameter(string activityParameterName)
        {
            return ParameterValues.TryGetValue(activityParameterName, out var value) ? Render(_formatProvider, value) : this;
        }

        public IParameterSetBuilder ToFilterExpression(IFormatProvider formatProvider)
        {
            var filters = Filters.Select(x => new OrderedDictionary { ["Name"] = x.Name, ["Operator"] = x.Operator, ["Value"] = x.Value });
            return Render(formatProvider, filters.ToArray());
        }

        public IParameterSetBuilder ToHashTableExpression(IFormatProvider formatProvider) => Render(formatProvider, DynamicValues);

        private IParameterSetBuilder Render(IFormatProvider formatProvider, object value)
        {
            Parameters.Add(new KeyValuePair<string, string>(_parameter, string.Format(formatProvider, "{0}", value)));
            return this;
        }
    }
}

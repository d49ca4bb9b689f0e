/*
 * Queries the instances of one class in a dataset and prints them as a JSON array of objects keyed
 * by attribute name. The class's attribute list is fetched first and drives three steps: resolving
 * orderBy to an attribute id, building a qualifier from the filter descriptors through
 * QualificationBuilder, and converting each returned value through AtriumValueConverter. When
 * filters are given, they replace any query passed directly. Offset and limit are sent as the
 * request's first and maximum retrieve values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Client = Evmeto.IntegrationLibrary.BMC.Atrium.Client;
using Interface = Evmeto.IntegrationLibrary.BMC.Atrium.Interface;
using Evmeto.AtriumService.Extensions;
using Evmeto.IntegrationModule.Common;
using Evmeto.IntegrationModule.Common.Extensions;
using Evmeto.AtriumService.Domain;
using Evmeto.IntegrationLibrary.BMC.Atrium.Interface.Extensions;

namespace Evmeto.AtriumService.Commands {
    public class GetInstanceCommand : AtriumCommandBase {
        /// <summary>
        /// Backing field for Filters, whose getter creates an empty list when this is null, so
        /// Filters never returns null.
        /// </summary>
        private IList<FilterDescriptor> _filters;

        public GetInstanceCommand() {
            IsCommand("get-instances", "");
            HasRequiredOption("n|namespace=", "The Atrium namespace", x => Namespace = x);
            HasRequiredOption("c|class=", "The Atrium class", x => Class = x);
            HasRequiredOption("d|dataset=", "The Atrium dataset id", x => Dataset = x);
            HasOption("query=", "The Atrium query as a Base64 string", x => Query = x.FromBase64String());
            HasOption("filters=", "The Atrium query as a Base64 string", x => Filters = DeserializeFilters(x));
            HasOption("orderBy=", "Indicates the field used to sort the results", x => OrderBy = x);
            // A flag with no value; without it, AscendingOrder stays false.
            HasOption("ascending", "Indicates whether to sort the result in ascending order", _ => AscendingOrder = true);
            // Offset and limit stay 0 when omitted, and that 0 is sent to the server as it is.
            HasOption<uint>("offset=", "The index of the record to retrn", x => Offset = x);
            HasOption<uint>("limit=", "The maximum number of records to return", x => Limit = x);
        }

        public IList<FilterDescriptor> Filters { get => _filters ?? (_filters = new List<FilterDescriptor>()); set => _filters = value; }
        public string OrderBy { get; set; }
        public bool AscendingOrder { get; set; }
        public uint Offset { get; set; }
        public uint Limit { get; set; }
        public string Query { get; set; }

        protected override void DoRun(string[] remainingArguments) {
            using (var atriumClient = CreateClient()) {
                var attributes = atriumClient.ListAttributes(Namespace, Class);
                string sortBy = null;
                // The name or id the caller gives is translated to the attribute's id for SortBy;
                // a value that matches no attribute stops the command with an error rather than
                // returning unsorted results.
                if (OrderBy.IsNotNullOrEmpty()) {
                    var attribute = attributes.FindByNameOrId(OrderBy);
                    if (attribute == null) {
                        throw new InvalidOperationException("Unable to sort the results by the '" + OrderBy + "' attribute.");
                    } else {
                        sortBy = attribute.Id;
                    }
                }

                // With at least one filter, the qualifier built from the filters overwrites any
                // value given through --query.
                if(Filters?.Count > 0) {
                    var queryBuilder = new QualificationBuilder(attributes);
                    Query = queryBuilder.BuildQualifier(Filters);
                }
                
                var request = new Interface.GetInstanceRequest {
                    Namespace = Namespace,
                    ClassId = Class,
                    DatasetId = Dataset,
                    Qualifier = Query,
                    SortBy = sortBy,
                    Ascending = AscendingOrder,
                    FirstRetrieve = Offset,
                    MaxRetrieve = Limit
                };
                var instances = atriumClient.GetInstanceList(request);

                // One dictionary per instance; attributes are visited in name order, and
                // attributes missing from an instance are left out rather than written as null.
                var rawValue = new List<Dictionary<string, object>>();
                foreach (var instance in instances) {
                    var values = new Dictionary<string, object>();
                    foreach (var attribute in attributes.OrderBy(x => x.Name)) {
                        if (instance.TryGetValue(attribute.Name, out var value)) {
                            values[attribute.Name] = AtriumValueConverter.FromRemedyValue(attribute, value);
                        }
                    }
                    rawValue.Add(values);
                }
                var result = SerializeObject(rawValue);
                WriteLine(result);
            }
        }

        /// <summary>
        /// Null or empty input returns null, which the Filters getter then replaces with an empty
        /// list, so no qualifier is built.
        /// </summary>
        protected static IList<FilterDescriptor> DeserializeFilters(string value) {
            if (value.IsNullOrEmpty()) {
                return null;
            } else {
                return DeserializeBase64String<IList<FilterDescriptor>>(value);                
            }
        }
    }
}

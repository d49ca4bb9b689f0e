/*
 * Get-AtriumInstance cmdlet, which reads instances in one of three ways chosen by the parameter
 * set: a raw query string, filter descriptors parsed into `FilterDescriptor` objects, or one
 * generated query per instance id. Ordering, offset and limit are passed unchanged to the service
 * in each mode. Results are written as individual `PSObject` items.
 */
using System.Collections.Generic;
using System.Linq;
using System.Management.Automation;
using Evmeto.IntegrationModule.Common;

namespace Evmeto.BMC.Atrium.Commands
{
    /// <summary>
    /// With no set-specific parameter given, PowerShell picks the Filters set, where `Filters` may
    /// be null or empty.
    /// </summary>
    [Cmdlet(VerbsCommon.Get, "AtriumInstance", DefaultParameterSetName = "Filters")]
    public class GetInstanceCommand : AtriumCommandBase
    {
        [Parameter(ParameterSetName = "Query", Mandatory = true)]
        [ValidateNotNull]
        [AllowEmptyString]
        public string Query { get; set; } = string.Empty;

        /// <summary>
        /// The set name "Instance ID" must match the value the discovery designer offers for Search
        /// By.
        /// </summary>
        [Parameter(ParameterSetName = "Instance ID", Mandatory = true, ValueFromPipeline = true, ValueFromPipelineByPropertyName = true)]
        public string[] InstanceId { get; set; }

        [Parameter(ParameterSetName = "Filters", Mandatory = false)]
        [AllowEmptyCollection]
        public PSObject[] Filters { get; set; }

        [Parameter(Mandatory = false)]
        public string OrderBy { get; set; }

        [Parameter(Mandatory = false)]
        public SwitchParameter Ascending { get; set; }

        [Parameter(Mandatory = false)]
        public uint Offset { get; set; }

        [Parameter(Mandatory = false)]
        public uint Limit { get; set; }

        /// <summary>
        /// Runs once per pipeline input, so the license is checked and a service is built for every
        /// record.
        /// </summary>
        protected override void ProcessRecord()
        {
            ValidateLicense();

            var result = ListInstances();
            WriteObject(result, true);
        }

        private IEnumerable<PSObject> ListInstances()
        {
            // The Instance ID set has no case of its own and falls to `default`.
            switch (ParameterSetName)
            {
                case "Query":
                    return ListInstancesByQuery();
                case "Filters":
                    return ListInstancesByFilter();
                default:
                    return ListInstanceByInstanceId();
            }
        }

        private IEnumerable<PSObject> ListInstancesByQuery()
        {
            var atriumService = GetAtriumService();

            return atriumService.GetInstances(Namespace, Class, Dataset, OrderBy, Ascending, Offset, Limit, Query);
        }

        private IEnumerable<PSObject> ListInstancesByFilter()
        {
            var parser = new FilterDescriptorParser();
            var filters = parser.ParseFilters(Filters);

            var atriumService = GetAtriumService();

            return atriumService.GetInstances(Namespace, Class, Dataset, OrderBy, Ascending, Offset, Limit, filters);
        }

        /// <summary>
        /// Each id is wrapped in a query with embedded quotes doubled: `a"b` becomes
        /// `'InstanceId'="a""b"`, and null becomes `""`. `SelectMany` is lazy, so the queries run
        /// while `WriteObject` enumerates the result. Offset and limit apply to each id's query
        /// separately.
        /// </summary>
        private IEnumerable<PSObject> ListInstanceByInstanceId()
        {
            var atriumService = GetAtriumService();

            return InstanceId.SelectMany(x =>
            {
                var query = "'InstanceId'=\"" + (x ?? string.Empty).Replace("\"", "\"\"") + "\"";

                return atriumService.GetInstances(Namespace, Class, Dataset, OrderBy, Ascending, Offset, Limit, query);
            });

        }
    }
}

/*
 * Set-AtriumInstance cmdlet: checks the license, then applies one value hashtable to each given
 * instance id and writes each id after it is updated.
 */
using System.Collections;
using System.Management.Automation;
using Evmeto.IntegrationModule.Common.Extensions;

namespace Evmeto.BMC.Atrium.Commands
{
    [Cmdlet(VerbsCommon.Set, "AtriumInstance")]
    [OutputType(typeof(string))]
    public class SetInstanceCommand : AtriumCommandBase
    {
        [Parameter(Mandatory = true, Position = 0, ValueFromPipeline = true, ValueFromPipelineByPropertyName = true)]
        [ValidateNotNull]
        public string[] InstanceId { get; set; }

        [Parameter(Mandatory = true, Position = 1)]
        [ValidateNotNull]
        public Hashtable Values { get; set; }

        protected override void ProcessRecord() {

            ValidateLicense();

            var atriumService = GetAtriumService();
            // Values are converted once, and the same dictionary is sent for every id in this
            // record.
            var converted = CleanValues(Values);

            // If an update throws, the ids after it are neither updated nor written.
            foreach (var instanceId in InstanceId)
            {
                atriumService.SetInstance(Namespace, Class, Dataset, instanceId, converted);
                WriteObject(instanceId);
            }
        }
    }
}

/*
 * Remove-AtriumInstance cmdlet: checks the license, then removes each given instance id and writes
 * each id back to the pipeline after its removal.
 */
using System.Management.Automation;
using Evmeto.IntegrationModule.Common.Extensions;

namespace Evmeto.BMC.Atrium.Commands
{
    [Cmdlet(VerbsCommon.Remove, "AtriumInstance")]
    [OutputType(typeof(string))]
    public class RemoveInstanceCommand : AtriumCommandBase
    {
        [Parameter(Mandatory = true, Position = 0, ValueFromPipeline = true, ValueFromPipelineByPropertyName = true)]
        [ValidateNotNull]
        public string[] InstanceId { get; set; }

        protected override void ProcessRecord()
        {
            ValidateLicense();

            var atriumService = GetAtriumService();

            // An id is written only after its removal returns. If a removal throws, later ids in
            // the same record are not attempted.
            foreach (var instanceId in InstanceId)
            {
                atriumService.RemoveInstance(Namespace, Class, Dataset, instanceId);
                WriteObject(instanceId);
            }
        }
    }
}

/*
 * New-AtriumInstance cmdlet: checks the license, builds the service from `Connection`, unwraps the
 * value hashtable and creates one instance, writing the string that `NewInstance` returns.
 */
using System.Collections;
using System.Management.Automation;
using Evmeto.IntegrationModule.Common.Extensions;

namespace Evmeto.BMC.Atrium.Commands
{
    [Cmdlet(VerbsCommon.New, "AtriumInstance")]
    [OutputType(typeof(string))]
    public class NewInstanceCommand : AtriumCommandBase
    {
        [Parameter(Mandatory = true, Position = 0)]
        [ValidateNotNull]
        public Hashtable Values { get; set; }

        protected override void ProcessRecord() {

            ValidateLicense();

            var atriumService = GetAtriumService();
            // Unwraps `PSObject` values so the service receives base objects.
            var converted = CleanValues(Values);

            var result = atriumService.NewInstance(Namespace, Class, Dataset, converted);
            WriteObject(result);
        }
    }
}

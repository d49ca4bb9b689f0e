/*
 * Prints, as JSON, the attributes of the given namespace and class, keeping only those whose data
 * type IsSupported accepts, so attributes of other types never appear in the output.
 */
using System.Linq;
using Client = Evmeto.IntegrationLibrary.BMC.Atrium.Client;
using Evmeto.AtriumService.Extensions;

namespace Evmeto.AtriumService.Commands {
    public class GetAttributesCommand : AtriumCommandBase {
        public GetAttributesCommand() {
            IsCommand("get-attributes", "");
            HasRequiredOption("n|namespace=", "The atrium namespace", x => Namespace = x);
            HasRequiredOption("c|class=", "The atrium class", x => Class = x);
        }

        protected override void DoRun(string[] remainingArguments) {
            // The using block disposes the client after printing, and also when an exception
            // propagates to Run.
            using (var atriumClient = CreateClient()) {
                var attributes = atriumClient.ListAttributes(Namespace, Class).Where(x => x.DataType.IsSupported());
                var result = SerializeObject(attributes);
                WriteLine(result);
            }
        }
    }
}

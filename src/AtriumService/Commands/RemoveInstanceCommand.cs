/*
 * Deletes one instance, identified by namespace, class, dataset and instance id, and prints
 * nothing on success; success shows only as exit code 0 from Run. Unlike the create and update
 * commands, it does not load the class attributes first.
 */
using Client = Evmeto.IntegrationLibrary.BMC.Atrium.Client;
using Interface = Evmeto.IntegrationLibrary.BMC.Atrium.Interface;
using Evmeto.AtriumService.Extensions;

namespace Evmeto.AtriumService.Commands {
    public class RemoveInstanceCommand : AtriumCommandBase {
        public RemoveInstanceCommand() {
            IsCommand("remove-instance", "");
            HasRequiredOption("n|namespace=", "The Atrium namespace", x => Namespace = x);
            HasRequiredOption("c|class=", "The Atrium class", x => Class = x);
            HasRequiredOption("d|dataset=", "The Atrium dataset id", x => Dataset = x);
            // The id is passed to the server as given, with no local check.
            HasRequiredOption("id=", "The id of the request to delete", x => InstanceId = x);
        }

        public string InstanceId { get; set; }

        protected override void DoRun(string[] remainingArguments) {
            using (var atriumClient = CreateClient()) {
                var request = new Interface.DeleteInstanceRequest {
                    Namespace = Namespace,
                    ClassId = Class,
                    DatasetId = Dataset,
                    InstanceId = InstanceId
                };
                // Any exception thrown by the delete reaches Run, which prints its message and
                // returns -1.
                atriumClient.DeleteInstance(request);
            }
        }
    }
}

/*
 * Prints the sorted ids of the server's datasets as a JSON array of strings; it needs only the
 * connection options.
 */
using System.Linq;
using Client = Evmeto.IntegrationLibrary.BMC.Atrium.Client;

namespace Evmeto.AtriumService.Commands {
    public class GetDataSetsCommand : AtriumCommandBase {
        public GetDataSetsCommand() {
            IsCommand("get-datasets", "");
        }

        protected override void DoRun(string[] remainingArguments) {
            using (var atriumClient = CreateClient()) {
                // Each id is read from the dataset's CoreDatasetId value and turned into text
                // before sorting with the default string comparer.
                var datasets = atriumClient.GetDatasetList().Select(x => x.GetValue("CoreDatasetId").Value.ToString()).OrderBy(x => x);
                var result = SerializeObject(datasets);
                WriteLine(result);
            }
        }
    }
}

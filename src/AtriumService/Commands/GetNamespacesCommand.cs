/*
 * Prints every namespace that has at least one class, deduplicated and sorted, as a JSON array;
 * the names are derived from the server's class list.
 */
using System.Linq;
using Client = Evmeto.IntegrationLibrary.BMC.Atrium.Client;

namespace Evmeto.AtriumService.Commands {
    public class GetNamespacesCommand : AtriumCommandBase {
        public GetNamespacesCommand() {
            IsCommand("get-namespaces", "");
        }

        protected override void DoRun(string[] remainingArguments) {
            using (var atriumClient = CreateClient()) {
                // Distinct uses exact string equality, so names that differ only by case stay
                // separate.
                var namespaces = atriumClient.GetClassList().Select(x => x.NamespaceName).Distinct().OrderBy(x => x);
                var result = SerializeObject(namespaces);
                WriteLine(result);
            }
        }
    }
}

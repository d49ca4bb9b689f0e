/*
 * Lists the class names in one namespace as a sorted JSON array by filtering the server's full
 * class list on the client side.
 */
using System.Linq;
using Client = Evmeto.IntegrationLibrary.BMC.Atrium.Client;

namespace Evmeto.AtriumService.Commands {
    public class GetClassNamesCommand : AtriumCommandBase {
        public GetClassNamesCommand() {
            IsCommand("get-classnames", "");
            HasRequiredOption("n|namespace=", "The atrium namespace", x => Namespace = x);
        }

        protected override void DoRun(string[] remainingArguments) {
            using (var atriumClient = CreateClient()) {
                // The namespace match is exact and case-sensitive; an unknown namespace yields an
                // empty array rather than an error.
                var classNames = atriumClient.GetClassList().Where(x => x.NamespaceName == Namespace).Select(x => x.ClassName).OrderBy(x => x);
                var result = SerializeObject(classNames);
                WriteLine(result);
            }
        }
    }
}

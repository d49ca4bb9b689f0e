/*
 * Creates one instance of a class in a dataset from a Base64 JSON object of values and prints the
 * returned instance id as JSON. The class's attribute list is loaded first so that
 * AttributeValueBuilder can map the supplied names and values onto attributes before the create
 * request is sent.
 */
using System.Collections.Generic;
using System.Linq;
using Client = Evmeto.IntegrationLibrary.BMC.Atrium.Client;
using Interface = Evmeto.IntegrationLibrary.BMC.Atrium.Interface;
using Evmeto.AtriumService.Extensions;
using Evmeto.IntegrationModule.Common;
using Evmeto.IntegrationModule.Common.Extensions;
using Evmeto.AtriumService.Domain;

namespace Evmeto.AtriumService.Commands {
    public class NewInstanceCommand : AtriumCommandBase {
        public NewInstanceCommand() {
            IsCommand("new-instance", "");
            HasRequiredOption("n|namespace=", "The Atrium namespace", x => Namespace = x);
            HasRequiredOption("c|class=", "The Atrium class", x => Class = x);
            HasRequiredOption("d|dataset=", "The Atrium dataset id", x => Dataset = x);
            // The value must be Base64 of a UTF-8 JSON object such as {"Name":"srv01"}; it is
            // decoded while options are parsed, before DoRun runs.
            HasRequiredOption("values=", "The values for the new Atrium request", x => Values = DeserializeValues(x));
        }

        public IDictionary<string, object> Values { get; set; }
        
        protected override void DoRun(string[] remainingArguments) {
            using (var atriumClient = CreateClient()) {
                var attributes = atriumClient.ListAttributes(Namespace, Class);
                var builder = new AttributeValueBuilder(attributes);
                // The mapping is done against the attribute list just fetched, so it follows the
                // class definition currently on the server.
                var attributeValues = builder.GetAttributeValues(Values);

                var request = new Interface.CreateInstanceRequest {
                    Namespace = Namespace,
                    ClassId = Class,
                    DatasetId = Dataset,
                    AttributeValues = attributeValues.ToList()
                };

                var instanceId = atriumClient.CreateInstance(request);

                // The id is serialized as JSON, so a string id prints as a quoted string.
                var result = SerializeObject(instanceId);
                WriteLine(result);
            }
        }
    }
}

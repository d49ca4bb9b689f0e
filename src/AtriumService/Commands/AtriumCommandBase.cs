/*
 * Shared base for the Atrium console commands: it registers the connection options, and Run calls
 * the subclass's DoRun, returning exit code 0 on success or printing the exception message and
 * returning -1. Subclasses open a connection through CreateClient, using the parsed server, user,
 * password and optional authentication, then print their results as JSON through SerializeObject
 * and WriteLine. Option values that carry data arrive as Base64 text holding UTF-8 JSON, and the
 * DeserializeBase64String helpers decode them.
 */
using ManyConsole;
using System;
using System.Collections.Generic;
using System.Linq;
using Client = Evmeto.IntegrationLibrary.BMC.Atrium.Client;
using Interface = Evmeto.IntegrationLibrary.BMC.Atrium.Interface;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Evmeto.AtriumService.Extensions;
using System.Text;

namespace Evmeto.AtriumService.Commands {
    public abstract class AtriumCommandBase : ConsoleCommand {
        protected AtriumCommandBase() {
            // ManyConsole would otherwise print a summary of the command before running it, which
            // would mix with the JSON the command writes to the console.
            SkipsCommandSummaryBeforeRunning();
            HasRequiredOption("s|server=", "Atrium server", x => AtriumServer = x);
            HasRequiredOption("u|username=", "User name", x => UserName = x);
            HasRequiredOption("p|password=", "Password", x => Password = x);
            // Optional; when it is absent, CreateClient passes an empty string instead of null.
            HasOption("authentication=", "Authentication string", x => Authentication = x);
        }

        public string AtriumServer { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
        public string Authentication { get; set; }
        /// <summary>
        /// Namespace, Class and Dataset are not registered as options here; each subclass registers
        /// only the ones it needs.
        /// </summary>
        public string Namespace { get; set; }
        public string Class { get; set; }
        public string Dataset { get; set; }

        public override int Run(string[] remainingArguments) {
            int result;
            try {
                DoRun(remainingArguments);
                result = 0;
            } catch (Exception ex) {
                System.Console.WriteLine(ex.Message);
                result = -1;
            }
            return result;
        }

        protected void WriteLine(string value) {
            System.Console.WriteLine(value);
        }

        protected Client.AtriumClient CreateClient() {
            var result = new Client.AtriumClient();
            result.Open(AtriumServer, UserName, Password, Authentication ?? string.Empty);
            return result;
        }

        /// <summary>
        /// Incoming JSON is read without honouring type names, and non-integer numbers become
        /// decimal rather than double, so a value such as 0.1 keeps its exact digits.
        /// </summary>
        protected static T DeserializeObject<T>(string value) {
            var settings = new JsonSerializerSettings {
                TypeNameHandling = TypeNameHandling.None,
                DateTimeZoneHandling = DateTimeZoneHandling.RoundtripKind,
                FloatParseHandling = FloatParseHandling.Decimal
            };
            return JsonConvert.DeserializeObject<T>(value, settings);
        }

        /// <summary>
        /// TypeNameHandling.Auto makes Json.NET add $type metadata when a value's runtime type
        /// differs from its declared type, for example objects held in a Dictionary&lt;string,
        /// object&gt;.
        /// </summary>
        protected static string SerializeObject(object value) {
            var settings = new JsonSerializerSettings {
                TypeNameHandling = TypeNameHandling.Auto,
                DateTimeZoneHandling = DateTimeZoneHandling.RoundtripKind,
                FloatParseHandling = FloatParseHandling.Decimal
            };
            return JsonConvert.SerializeObject(value, settings);
        }

        /// <summary>
        /// Invalid Base64 makes FromBase64String throw a FormatException before any JSON parsing
        /// takes place.
        /// </summary>
        protected static T DeserializeBase64String<T>(string value) {
            var bytes = System.Convert.FromBase64String(value);
            return DeserializeObject<T>(Encoding.UTF8.GetString(bytes));
        }

        protected static string DeserializeBase64String(string value) {
            var bytes = System.Convert.FromBase64String(value);
            return Encoding.UTF8.GetString(bytes);
        }

        /// <summary>
        /// Decodes a Base64 JSON object into a dictionary keyed by property name; under the
        /// settings above, 12 becomes a long and 1.5 becomes a decimal.
        /// </summary>
        protected static IDictionary<string, object> DeserializeValues(string value) {
            return DeserializeBase64String<Dictionary<string, object>>(value);
        }

        /// <summary>
        /// Builds a class descriptor from the namespace and class names and copies the server's
        /// attribute list into a list.
        /// </summary>
        protected IList<Interface.AttributeInfo> GetAttributes(Client.AtriumClient atriumClient, string namespaceName, string className) {
            var classInfo = new Interface.ClassInfo(namespaceName, className);
            var attributes = atriumClient.GetAttributeList(classInfo);
            return attributes.ToList();
        }

        /// <summary>
        /// Implementations report failure by throwing; Run turns any exception into exit code -1.
        /// </summary>
        protected abstract void DoRun(string[] remainingArguments);
    }
}

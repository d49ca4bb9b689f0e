/*
 * Runs each Atrium operation as a separate AtriumService.exe process beside this assembly: every
 * public method builds a verb plus quoted options, FormatArguments appends the connection options,
 * and the process's standard output is read back as JSON. Structured inputs such as instance
 * values and filters travel as Base64 of JSON written with embedded type names, and JSON results
 * are read through CustomSerializationBinder. The four connection properties must be set before
 * any call, since every invocation reads them. A nonzero exit code turns the captured output into
 * an InvalidOperationException.
 */
using Evmeto.BMC.Atrium.Extensions;
using Evmeto.IntegrationLibrary.BMC.Atrium.Interface;
using Evmeto.IntegrationModule.Common;
using Evmeto.IntegrationModule.Common.Extensions;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Management.Automation;
using System.Reflection;
using System.Text;

namespace Evmeto.BMC.Atrium.Domain
{
    public class AtriumService : IAtriumService
    {
        /// <summary>
        /// The path to the runbook service which communicates with AR System
        /// </summary>
        private readonly Lazy<string> _atriumServicePath;

        public AtriumService()
        {
            // The executable path is worked out on the first launch rather than at construction,
            // then reused for the life of this instance.
            _atriumServicePath = new Lazy<string>(GetAtriumServicePath);
        }

        public string AtriumServer { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
        public string Authentication { get; set; }

        private static string GetAtriumServicePath()
        {
            // This dll is referenced by the command line utility and design-time dlls,
            // and therefore cannot have a dependency on Evmeto.IntegrationModule.Foundation.Common
            return Path.Combine(
                Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location),
                "AtriumService.exe");
        }

        public string NewInstance(string strNamespace, string strClass, string dataset, IDictionary<string, object> values)
        {
            // Values are serialized to JSON with type names where needed, then Base64-encoded and
            // passed without quoting.
            var valuesBase64 = SerializeToBase64String(values);
            var arguments = "new-instance" +
                            $" --namespace={QuoteArgument(strNamespace)}" +
                            $" --class={QuoteArgument(strClass)}" +
                            $" --dataset={QuoteArgument(dataset)}" +
                            $" --values={valuesBase64}";

            // The output is parsed as a JSON string; empty output returns null instead.
            return InvokeRunbookService<string>(arguments);
        }

        public void RemoveInstance(string strNamespace, string strClass, string dataset, string instanceId)
        {
            var arguments = "remove-instance" +
                            $" --namespace={QuoteArgument(strNamespace)}" +
                            $" --class={QuoteArgument(strClass)}" +
                            $" --dataset={QuoteArgument(dataset)}" +
                            $" --id={QuoteArgument(instanceId)}";

            // Only a nonzero exit code matters here; any output from a successful run is
            // discarded.
            InvokeRunbookService(arguments);
        }

        public void SetInstance(string strNamespace, string strClass, string dataset, string instanceId, IDictionary<string, object> values)
        {
            var valuesBase64 = SerializeToBase64String(values);
            var arguments = "set-instance" +
                            $" --namespace={QuoteArgument(strNamespace)}" +
                            $" --class={QuoteArgument(strClass)}" +
                            $" --dataset={QuoteArgument(dataset)}" +
                            $" --id={QuoteArgument(instanceId)}" +
                            $" --values={valuesBase64}";

            InvokeRunbookService(arguments);
        }

        /// <summary>
        /// As an iterator, none of this body runs, not even the serialization or the process
        /// launch, until the caller starts enumerating, and each new enumeration launches the
        /// process again.
        /// </summary>
        public IEnumerable<PSObject> GetInstances(string strNamespace, string strClass, string dataset, string orderBy,
            bool ascendingOrder, uint offset, uint limit, IEnumerable<FilterDescriptor> filters)
        {
            var filterBase64 = SerializeToBase64String(filters);

            var argumentBuilder = new StringBuilder("get-instances")
                .Append($" --namespace={QuoteArgument(strNamespace)}")
                .Append($" --class={QuoteArgument(strClass)}")
                .Append($" --dataset={QuoteArgument(dataset)}")
                .Append($" --orderBy={QuoteArgument(orderBy)}")
                .Append($" --offset={offset}")
                .Append($" --limit={limit}")
                .Append($" --filters={filterBase64}");

            // --ascending is a bare flag, present only for ascending order; its absence means
            // descending.
            if (ascendingOrder)
            {
                argumentBuilder.Append(" --ascending");
            }

            var resultSet = InvokeRunbookService<IEnumerable<IDictionary<string, object>>>(argumentBuilder.ToString());

            // Each row is a JSON object of attribute name to value and becomes a PSObject with one
            // note property per key.
            foreach (var collection in resultSet)
            {
                var result = new PSObject();

                foreach (var kvp in collection)
                {
                    var property = new PSNoteProperty(kvp.Key, kvp.Value);
                    result.Properties.Add(property);
                }

                yield return result;
            }
        }

        /// <summary>
        /// Behaves like the filter overload, except that the raw query text is sent Base64-encoded
        /// as --query in place of serialized filters.
        /// </summary>
        public IEnumerable<PSObject> GetInstances(string strNamespace, string strClass, string dataset, string orderBy,
            bool ascendingOrder, uint offset, uint limit, string query)
        {
            var queryBase64 = query.ToBase64String();

            var argumentBuilder = new StringBuilder("get-instances")
                .Append($" --namespace={QuoteArgument(strNamespace)}")
                .Append($" --class={QuoteArgument(strClass)}")
                .Append($" --dataset={QuoteArgument(dataset)}")
                .Append($" --orderBy={QuoteArgument(orderBy)}")
                .Append($" --offset={offset}")
                .Append($" --limit={limit}")
                .Append($" --query={queryBase64}");

            if (ascendingOrder)
            {
                argumentBuilder.Append(" --ascending");
            }

            var resultSet = InvokeRunbookService<IEnumerable<IDictionary<string, object>>>(argumentBuilder.ToString());

            foreach (var collection in resultSet)
            {
                var result = new PSObject();

                foreach (var kvp in collection)
                {
                    var property = new PSNoteProperty(kvp.Key, kvp.Value);
                    result.Properties.Add(property);
                }

                yield return result;
            }
        }

        public IEnumerable<string> ListNamespaces()
        {
            return InvokeRunbookService<IList<string>>("get-namespaces");
        }

        public IEnumerable<string> ListClassNames(string strNamespace)
        {
            var arguments = "get-classnames" +
                            $" --namespace={QuoteArgument(strNamespace)}";

            return InvokeRunbookService<IList<string>>(arguments);
        }

        public IEnumerable<string> ListDatasets()
        {
            return InvokeRunbookService<IList<string>>("get-datasets");
        }

        public IEnumerable<AttributeInfo> ListAttributes(string strNamespace, string strClass)
        {
            var arguments = "get-attributes" +
                            $" --namespace={QuoteArgument(strNamespace)}" +
                            $" --class={QuoteArgument(strClass)}";

            return InvokeRunbookService<IList<AttributeInfo>>(arguments);
        }

        /// <summary>
        /// Empty or null output yields default(T), which is null for the list types the List
        /// methods ask for, so those callers receive null rather than an empty sequence.
        /// </summary>
        private T InvokeRunbookService<T>(string arguments)
        {
            var result = InvokeRunbookService(arguments);
            if (result.IsNullOrEmpty())
            {
                return default(T);
            }

            return DeserializeObject<T>(result);
        }

        private string InvokeRunbookService(string arguments)
        {
            // The using declaration disposes the process when the method returns, whether it
            // returns normally or throws.
            using var process = new Process
            {
                StartInfo =
                {
                    FileName = _atriumServicePath.Value,
                    Arguments = FormatArguments(arguments),
                    UseShellExecute = false,
                    CreateNoWindow = true,

                    RedirectStandardOutput = true,
                    WindowStyle = ProcessWindowStyle.Hidden
                }
            };

            process.Start();
            // Standard output is read to the end before WaitForExit, because waiting first could
            // block forever once the child fills the redirected pipe. Standard error is not
            // redirected, so only stdout is captured.
            var result = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            if (process.ExitCode != 0) // error occurred
            {
                // On failure the service's stdout text becomes the exception message.
                throw new InvalidOperationException(result);
            }

            return result;
        }

        private string FormatArguments(string value)
        {
            // Connection options always follow the operation's own options; a null property
            // becomes an empty quoted argument.
            return new StringBuilder(value)
                .Append($" --server={QuoteArgument(AtriumServer)}")
                .Append($" --username={QuoteArgument(UserName)}")
                .Append($" --password={QuoteArgument(Password)}")
                .Append($" --authentication={QuoteArgument(Authentication)}")
                .ToString();
        }

        /// <summary>
        /// Wraps a value in quotes so that it is read back as a single command line argument.
        /// </summary>
        private static string QuoteArgument(string value)
        {
            var builder = new StringBuilder("\"");
            var backslashes = 0;

            // Backslashes are counted and held back until the next character is known, since their
            // meaning depends on whether a double quote follows; a null value gives just "".
            foreach (var c in value ?? string.Empty)
            {
                if (c == '\\')
                {
                    backslashes++;
                    continue;
                }

                // Before a double quote, n held backslashes become 2n+1 so the quote is taken
                // literally; elsewhere they are emitted unchanged. For example, a"b gives a\"b,
                // and C:\x stays C:\x.
                builder.Append('\\', c == '"' ? backslashes * 2 + 1 : backslashes);
                builder.Append(c);
                backslashes = 0;
            }

            // Trailing backslashes are doubled so that the closing quote is not escaped: a value
            // ending in b\ is written as "...b\\".
            return builder.Append('\\', backslashes * 2).Append('"').ToString();
        }

        /// <summary>
        /// Reading honors $type names through a new CustomSerializationBinder on each call, parses
        /// floating-point numbers as decimal, and keeps each date's kind (UTC, local or
        /// unspecified) as written.
        /// </summary>
        protected static T DeserializeObject<T>(string value)
        {
            var settings = new JsonSerializerSettings
            {
                TypeNameHandling = TypeNameHandling.Auto,
                DateTimeZoneHandling = DateTimeZoneHandling.RoundtripKind,
                FloatParseHandling = FloatParseHandling.Decimal,
                Binder = new CustomSerializationBinder()
            };

            return JsonConvert.DeserializeObject<T>(value, settings);
        }

        protected static string SerializeObject(object value)
        {
            // Writes a $type name only where the runtime type differs from the declared type; no
            // custom binder is set here.
            var settings = new JsonSerializerSettings
            {
                TypeNameHandling = TypeNameHandling.Auto,
                DateTimeZoneHandling = DateTimeZoneHandling.RoundtripKind,
                FloatParseHandling = FloatParseHandling.Decimal
            };

            return JsonConvert.SerializeObject(value, settings);
        }

        protected static string SerializeToBase64String(object value)
        {
            return SerializeObject(value).ToBase64String();
        }
    }

    /// <summary>
    /// Resolves a $type name by loading the named assembly and looking the type up in it. The cache
    /// is keyed by type name alone and lives in one binder instance; because DeserializeObject
    /// builds a new binder for each call, reuse spans only a single deserialization.
    /// </summary>
    public class CustomSerializationBinder : DefaultSerializationBinder
    {
        private readonly IDictionary<string, Type> _types = new Dictionary<string, Type>();

        public override Type BindToType(string assemblyName, string typeName)
        {
            Type resolvedType;
            if (_types.TryGetValue(typeName, out resolvedType))
            {
                return resolvedType;
            }

            // A name missing from the assembly yields null, and that null is cached and returned
            // for later lookups of the same name.
            resolvedType = Assembly.Load(assemblyName).GetType(typeName);

            // Add to dictionary for cache purposes
            _types[typeName] = resolvedType;

            return resolvedType;
        }
    }
}

/*
 * Gives each test a private copy of sample-store.json in a GUID-named temp file, deleted on
 * Dispose, and runs the service program's Main in-process against it, capturing its console
 * output. Parallel test runs are disabled for the assembly because Console.SetOut swaps a
 * process-wide writer.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AtriumTests
{
    /// <summary>
    /// A copy of the sample store for one test, and AtriumService.exe's Program.Main run against it.
    /// </summary>
    public sealed class Sample : IDisposable
    {
        public const string User = "Demo";
        public const string Password = "demo";

        public string Path { get; } = System.IO.Path.Combine(System.IO.Path.GetTempPath(), $"atrium-{Guid.NewGuid():N}.json");

        public Sample()
        {
            File.Copy(System.IO.Path.Combine(AppContext.BaseDirectory, "sample-store.json"), Path);
        }

        public (int ExitCode, string Output) Run(params string[] arguments)
        {
            var output = new StringWriter();
            var console = Console.Out;
            Console.SetOut(output);
            try
            {
                // The server, user and password switches come after the caller's arguments; the
                // finally block restores the console even if Main throws.
                var exitCode = Evmeto.AtriumService.Program.Main(arguments.Concat(new[] { "--server=" + Path, "--username=" + User, "--password=" + Password }).ToArray());
                return (exitCode, output.ToString().Trim());
            }
            finally
            {
                Console.SetOut(console);
            }
        }

        public JToken RunJson(params string[] arguments)
        {
            var (exitCode, output) = Run(arguments);
            // On a nonzero exit code the captured output becomes the failure message.
            Assert.True(exitCode == 0, output);
            return JToken.Parse(output);
        }

        /// <summary>
        /// A string is encoded as-is and any other value is first serialized to JSON, so "x" and
        /// new[] { "x" } give different results.
        /// </summary>
        public static string Base64(object value) => Convert.ToBase64String(Encoding.UTF8.GetBytes(value as string ?? JsonConvert.SerializeObject(value)));

        public void Dispose() => File.Delete(Path);
    }
}

/*
 * Runs the console program's commands against a fresh copy of the sample store and checks what
 * they print. Most tests read parsed output through RunJson; the failure tests call Run and check
 * the exit code and the plain message. Each test opens its own Sample in a using declaration, so
 * the copy is disposed when the method ends, and a change is seen only by later commands in the
 * same test. Options are passed as --name=value, and filters, queries and values are
 * Base64-encoded through Sample.Base64.
 */
using System.Globalization;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace AtriumTests
{
    /// <summary>
    /// AtriumService.exe's eight commands, through Program.Main, on a copy of the sample store.
    /// </summary>
    public class AtriumServiceProgramTests
    {
        private const string Computers = "--class=BMC_ComputerSystem";
        private const string Core = "--namespace=BMC.CORE";
        private const string Asset = "--dataset=BMC.ASSET";

        /// <summary>
        /// Reads the Name of each returned instance in the program's order, so the tests can check
        /// sorting and paging.
        /// </summary>
        private static string[] Names(JToken instances) => instances.Select(x => (string)x["Name"]).ToArray();

        [Fact]
        public void GetNamespacesListsTheNamespacesSorted()
        {
            using var sample = new Sample();
            Assert.Equal(new[] { "BMC.CORE", "SAMPLE" }, sample.RunJson("get-namespaces").ToObject<string[]>());
        }

        [Fact]
        public void GetClassNamesListsTheClassesOfOneNamespace()
        {
            using var sample = new Sample();
            Assert.Equal(new[] { "BMC_ComputerSystem", "BMC_Person" }, sample.RunJson("get-classnames", Core).ToObject<string[]>());
        }

        [Fact]
        public void GetDatasetsListsTheDatasetIdsSorted()
        {
            using var sample = new Sample();
            Assert.Equal(new[] { "BMC.ASSET", "BMC.SAMPLE" }, sample.RunJson("get-datasets").ToObject<string[]>());
        }

        [Fact]
        public void GetAttributesLeavesOutUnsupportedDataTypes()
        {
            using var sample = new Sample();
            // Notes must be missing from the listed attributes, while Status must be present with
            // four enumeration items, the same count the class test names.
            var attributes = sample.RunJson("get-attributes", Core, Computers);
            Assert.Contains("Status", attributes.Select(x => (string)x["Name"]));
            Assert.DoesNotContain("Notes", attributes.Select(x => (string)x["Name"]));
            Assert.Equal(4, attributes.Single(x => (string)x["Name"] == "Status")["Limits"]["Items"].Count());
        }

        [Fact]
        public void GetInstancesFiltersSortsAndPages()
        {
            using var sample = new Sample();
            var filters = Sample.Base64(new[] { new { Name = "CPUCount", Operator = 32, Value = 8 } });
            // Without --ascending, sorting by CPUCount must put db_01 before web-01, and the
            // filter must leave exactly these two instances.
            var all = sample.RunJson("get-instances", Core, Computers, Asset, "--filters=" + filters, "--orderBy=CPUCount");
            Assert.Equal(new[] { "db_01", "web-01" }, Names(all));
            // Offset 1 and limit 1 skip the first instance of the ascending list and return only
            // the second.
            var page = sample.RunJson("get-instances", Core, Computers, Asset, "--orderBy=CS_NAME", "--ascending", "--offset=1", "--limit=1");
            Assert.Equal(new[] { "db_01" }, Names(page));
        }

        [Fact]
        public void GetInstancesByQueryConvertsEachDataType()
        {
            using var sample = new Sample();
            var query = Sample.Base64("'Name' = \"web-01\"");
            var instance = sample.RunJson("get-instances", Core, Computers, Asset, "--query=" + query).Single();
            Assert.Equal("Deployed", (string)instance["Status"]);
            // Formatting.None renders the date token as JSON text, quotes included, so after Trim
            // the check sees the exact written form, including the UTC Z suffix.
            Assert.Equal("2024-01-15T00:00:00Z", instance["PurchaseDate"].ToString(Newtonsoft.Json.Formatting.None).Trim('"'));
            // Time of day comes back as the text hh:mm:ss, and currency as the amount followed by
            // its code.
            Assert.Equal("02:00:00", (string)instance["BackupTime"]);
            Assert.Equal("1200.50 USD", (string)instance["Price"]);
            // The diary arrives as an object whose $values array holds the entries in order, each
            // entry with its own Text.
            Assert.Equal("Installed in rack 4", (string)instance["WorkLog"]["$values"][0]["Text"]);
        }

        [Fact]
        public void GetInstancesRefusesAnOrderByNamingNoAttribute()
        {
            using var sample = new Sample();
            var (exitCode, output) = sample.Run("get-instances", Core, Computers, Asset, "--orderBy=Nothing");
            // A failure gives exit code -1 and the bare message, with no JSON around it.
            Assert.Equal(-1, exitCode);
            Assert.Equal("Unable to sort the results by the 'Nothing' attribute.", output);
        }

        [Fact]
        public void NewInstanceCreatesAnInstanceThatGetInstancesShows()
        {
            using var sample = new Sample();
            // Every value is a string here: CPUCount "3" must become the integer 3 through the
            // attribute's type, and the plain WorkLog text must become a diary entry.
            var values = Sample.Base64(new { Name = "new-01", Status = "Down", CPUCount = "3", WorkLog = "racked" });
            var id = (string)sample.RunJson("new-instance", Core, Computers, Asset, "--values=" + values);
            var query = Sample.Base64($"'InstanceId' = \"{id}\"");
            var instance = sample.RunJson("get-instances", Core, Computers, Asset, "--query=" + query).Single();
            // DatasetId comes from the --dataset option, since the values don't contain it.
            Assert.Equal(("new-01", "Down", 3, "BMC.ASSET"), ((string)instance["Name"], (string)instance["Status"], (int)instance["CPUCount"], (string)instance["DatasetId"]));
            // The diary entry's user comes from the program, because the values name none.
            Assert.Equal("Demo", (string)instance["WorkLog"]["$values"][0]["User"]);
        }

        [Fact]
        public void DecimalValuesAreWrittenAndFilteredAlikeUnderACommaCulture()
        {
            using var sample = new Sample();
            var culture = CultureInfo.CurrentCulture;
            // Under de-DE, 12.5 formats as 12,5, so writing and filtering must agree on one number
            // format for the filter to find the instance again; Single also requires new-02 to be
            // the only match.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                sample.RunJson("new-instance", Core, Computers, Asset, "--values=" + Sample.Base64(new { Name = "new-02", Capacity = 12.5m }));
                var filters = Sample.Base64(new[] { new { Name = "Capacity", Operator = 1, Value = 12.5m } });
                var instance = sample.RunJson("get-instances", Core, Computers, Asset, "--filters=" + filters).Single();
                Assert.Equal(("new-02", 12.5m), ((string)instance["Name"], (decimal)instance["Capacity"]));
            }
            finally
            {
                // Restoring the culture in finally keeps the change from reaching later tests on
                // the same thread.
                CultureInfo.CurrentCulture = culture;
            }
        }

        [Fact]
        public void SetInstanceUpdatesValuesAndAppendsToTheDiary()
        {
            using var sample = new Sample();
            // Status is given as the number 1 and must be read back as the item name In Repair;
            // the WorkLog text must be added after the existing entry, not replace it.
            var values = Sample.Base64(new { Status = 1, WorkLog = "moved" });
            Assert.Equal(0, sample.Run("set-instance", Core, Computers, Asset, "--id=OI-0001", "--values=" + values).ExitCode);
            var instance = sample.RunJson("get-instances", Core, Computers, Asset, "--query=" + Sample.Base64("'InstanceId' = \"OI-0001\"")).Single();
            Assert.Equal("In Repair", (string)instance["Status"]);
            Assert.Equal(new[] { "Installed in rack 4", "moved" }, instance["WorkLog"]["$values"].Select(x => (string)x["Text"]));
        }

        [Fact]
        public void RemoveInstanceDeletesTheInstanceOnce()
        {
            using var sample = new Sample();
            Assert.Equal(0, sample.Run("remove-instance", Core, Computers, Asset, "--id=OI-0002").ExitCode);
            Assert.DoesNotContain("db_01", Names(sample.RunJson("get-instances", Core, Computers, Asset)));
            // Removing the same id a second time must fail with -1 and a message that names the
            // id.
            var (exitCode, output) = sample.Run("remove-instance", Core, Computers, Asset, "--id=OI-0002");
            Assert.Equal(-1, exitCode);
            Assert.Contains("OI-0002", output);
        }

        [Fact]
        public void AMissingRequiredOptionIsNamed()
        {
            using var sample = new Sample();
            // With --dataset left out, ConsoleCommand.ParseOptions reports the last alias of the
            // option prototype with its = dropped, so a prototype such as dataset= is reported as
            // dataset; StartsWith allows for more text after it.
            var (exitCode, output) = sample.Run("get-instances", Core, Computers);
            Assert.Equal(-1, exitCode);
            Assert.StartsWith("Missing option: dataset", output);
        }
    }
}

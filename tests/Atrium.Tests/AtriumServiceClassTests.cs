/*
 * Drives the Atrium service class end to end. Each test gets its own sample store from the Sample
 * field and a service logged in to it, then lists or changes the store through that service and
 * checks what it reads back. xUnit builds a new instance of the class for every test and calls
 * Dispose after it, so a test that sets or removes an instance leaves the other tests an unchanged
 * store.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Management.Automation;
using Evmeto.BMC.Atrium.Domain;
using Evmeto.IntegrationLibrary.BMC.Atrium.Interface;
using Evmeto.IntegrationModule.Common;
using Newtonsoft.Json.Linq;
using Xunit;

namespace AtriumTests
{
    /// <summary>
    /// Evmeto.BMC.Atrium's AtriumService, through the real AtriumService.exe beside it, on a copy of the sample store.
    /// </summary>
    public class AtriumServiceClassTests : IDisposable
    {
        private const string Core = "BMC.CORE";
        private const string Computers = "BMC_ComputerSystem";
        private const string Asset = "BMC.ASSET";

        private readonly Sample _sample = new Sample();
        private readonly AtriumService _service;

        public AtriumServiceClassTests()
        {
            _service = new AtriumService { AtriumServer = _sample.Path, UserName = Sample.User, Password = Sample.Password };
        }

        public void Dispose() => _sample.Dispose();

        /// <summary>
        /// Shared lookup by query string: it passes no sort attribute, false for the flag and zero
        /// for both numeric arguments, so only the query narrows the result.
        /// </summary>
        private IEnumerable<PSObject> Query(string query) => _service.GetInstances(Core, Computers, Asset, null, false, 0, 0, query);

        [Fact]
        public void ListsNamespacesClassNamesAndDatasets()
        {
            // Assert.Equal compares sequences item by item, so each list must come back in exactly
            // this order.
            Assert.Equal(new[] { "BMC.CORE", "SAMPLE" }, _service.ListNamespaces());
            Assert.Equal(new[] { "BMC_ComputerSystem", "BMC_Person" }, _service.ListClassNames(Core));
            Assert.Equal(new[] { "BMC.ASSET", "BMC.SAMPLE" }, _service.ListDatasets());
        }

        [Fact]
        public void ListAttributesReadsBackLimitsAndDefaultValues()
        {
            var attributes = _service.ListAttributes(Core, Computers).ToList();
            var status = attributes.Single(x => x.Name == "Status");
            // Status carries an enumeration limit whose four items keep their declared order, and
            // it also has a default value; Name has no default and reports the shared Null value.
            Assert.Equal(new[] { "Deployed", "In Repair", "Down", "End of Life" }, Assert.IsType<EnumLimit>(status.Limits).Items.Select(x => x.Name));
            Assert.NotEqual(RemedyValue.Null, status.DefaultValue);
            Assert.True(attributes.Single(x => x.Name == "Name").DefaultValue == RemedyValue.Null);
        }

        [Fact]
        public void NewInstanceIsFoundByFiltersAndByQuery()
        {
            // CPUCount goes in as an int, but the check below unboxes it as long, which passes
            // only if the service hands integer values back as boxed longs.
            var id = _service.NewInstance(Core, Computers, Asset, new Dictionary<string, object> { ["Name"] = "web_02", ["CPUCount"] = 12 });
            var filters = new[]
            {
                new FilterDescriptor { Name = "Name", Operator = FilterOperator.StartsWith, Value = "web_" },
                new FilterDescriptor { Name = "CPUCount", Operator = FilterOperator.GreaterThan, Value = 10 }
            };
            // Single fails if any other instance in the store also passes both filters, so this
            // line also rules out extra matches such as a prefix match where the underscore acted
            // as a wildcard.
            var found = _service.GetInstances(Core, Computers, Asset, "Name", true, 0, 0, filters).Single();
            Assert.Equal((id, 12L), ((string)found.Properties["InstanceId"].Value, (long)found.Properties["CPUCount"].Value));
            // The query uses the syntax the qualification builder writes: the attribute in single
            // quotes and the value in double quotes.
            Assert.Equal("web_02", Query($"'InstanceId' = \"{id}\"").Single().Properties["Name"].Value);
        }

        [Fact]
        public void SetInstanceAndRemoveInstanceChangeTheStore()
        {
            _service.SetInstance(Core, Computers, Asset, "OI-0001", new Dictionary<string, object> { ["Status"] = "Down" });
            Assert.Equal("Down", Query("'InstanceId' = \"OI-0001\"").Single().Properties["Status"].Value);
            _service.RemoveInstance(Core, Computers, Asset, "OI-0001");
            Assert.Empty(Query("'InstanceId' = \"OI-0001\""));
        }

        [Fact]
        public void AFailingRunRaisesTheProgramsMessage()
        {
            // ToList forces the results to be read, so the error surfaces whether the program runs
            // on the call or on enumeration; Trim allows for whitespace around the program's
            // message.
            var error = Assert.Throws<InvalidOperationException>(() => _service.GetInstances(Core, Computers, Asset, "Nothing", false, 0, 0, "").ToList());
            Assert.Equal("Unable to sort the results by the 'Nothing' attribute.", error.Message.Trim());
        }

        [Fact]
        public void ArgumentsWithQuotesBackslashesAndSpacesReachTheProgramIntact()
        {
            // Double quotes, backslashes and spaces all change how a command line is split; the
            // GUID keeps the folder name unique.
            var folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), $"a \"b\" c\\ {Guid.NewGuid():N}"));
            var store = JObject.Parse(File.ReadAllText(_sample.Path));
            ((JArray)store["Users"]).Add(JObject.FromObject(new { Name = "O'Neil \"Q\"", Password = "p \\\"w\\\" \\" }));
            var path = Path.Combine(folder.FullName, "store \\ file.json");
            File.WriteAllText(path, store.ToString());
            try
            {
                var service = new AtriumService { AtriumServer = path, UserName = "O'Neil \"Q\"", Password = "p \\\"w\\\" \\" };
                // The dataset list comes back only if the path, user and password reached the
                // program unchanged and the login succeeded.
                Assert.Equal(new[] { "BMC.ASSET", "BMC.SAMPLE" }, service.ListDatasets());
            }
            finally
            {
                // Because the recursive delete sits in finally, it removes the folder and the
                // store file even when an assertion fails.
                folder.Delete(true);
            }
        }
    }
}

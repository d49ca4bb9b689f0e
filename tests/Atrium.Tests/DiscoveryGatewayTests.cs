/*
 * Drives DiscoveryGateway through its two phases, DesignActivity and FinalizeActivity, against a
 * copy of the sample store made for each test. Properties builds the connection and target
 * properties the gateway reads. Design runs the design phase and returns the context holding the
 * items it produced. Finalize presets the Connection and Dataset ID values, plus any extras,
 * before rendering the cmdlet call. The tests check the discoveries, parameters, filters and
 * outputs each activity designs, the command line and parameter set each one finalizes to, and the
 * errors for a missing property or an unknown activity. xUnit builds a new instance per test, so
 * each test gets its own Sample, deleted in Dispose.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using Evmeto.BMC.Atrium.Discovery;
using Evmeto.IntegrationModule.Common;
using Evmeto.IntegrationModule.Discovery;
using Xunit;

namespace AtriumTests
{
    /// <summary>
    /// DiscoveryGateway, as the integration module calls it, with the stand-in contexts on a copy of the sample store.
    /// </summary>
    public class DiscoveryGatewayTests : IDisposable
    {
        /// <summary>
        /// Expected command-line fragment for the OrderedDictionary that Finalize puts into the
        /// Connection parameter value, rendered as a PowerShell hashtable literal.
        /// </summary>
        private const string Connection = "-Connection:@{'AtriumServer'='s'}";
        /// <summary>
        /// Expected fragment for the Namespace and Class ID properties that Properties supplies.
        /// </summary>
        private const string Target = "-Namespace:'BMC.CORE' -Class:'BMC_ComputerSystem'";

        private readonly Sample _sample = new Sample();

        public void Dispose() => _sample.Dispose();

        private Dictionary<string, string> Properties(string searchBy = null)
        {
            var properties = new Dictionary<string, string>
            {
                ["AtriumServer"] = _sample.Path, ["UserName"] = Sample.User, ["Password"] = Sample.Password, ["Namespace"] = "BMC.CORE", ["Class ID"] = "BMC_ComputerSystem"
            };
            // Search By is left out unless given; the Get tests show that a design without it
            // falls back to the Filters branch.
            if (searchBy != null)
            {
                properties["Search By"] = searchBy;
            }
            return properties;
        }

        private DesignContext Design(string activity, string searchBy = null)
        {
            var context = new DesignContext(activity, Properties(searchBy));
            new DiscoveryGateway().DesignActivity(context);
            return context;
        }

        /// <summary>
        /// ToDictionary throws on a repeated name, so looking parameters up through this also fails
        /// if the gateway designs one twice.
        /// </summary>
        private static Dictionary<string, DesignItem> Parameters(DesignContext context) => context.Of("Parameter").ToDictionary(x => x.Name);

        private FinalizeContext Finalize(string activity, string searchBy = null, params (string Name, object Value)[] values)
        {
            var context = new FinalizeContext(activity, Properties(searchBy));
            // Connection and Dataset ID are set before the extra values, so a caller-supplied pair
            // with the same name overwrites them.
            context.ParameterValues["Connection"] = new OrderedDictionary { ["AtriumServer"] = "s" };
            context.ParameterValues["Dataset ID"] = "BMC.ASSET";
            foreach (var (name, value) in values)
            {
                context.ParameterValues[name] = value;
            }
            new DiscoveryGateway().FinalizeActivity(context);
            return context;
        }

        [Fact]
        public void DesignOffersNamespacesAndClassesThenConnectionAndDataset()
        {
            var context = Design("Remove-AtriumInstance");
            var discoveries = context.Of("Discovery").ToList();
            // Each discovery renders as its property, current value and offered choices; the
            // choices are read from the sample store, so these strings depend on that file.
            Assert.Equal(new[] { "Discovery 'Namespace' = 'BMC.CORE' of (BMC.CORE, SAMPLE)", "Discovery 'Class ID' = 'BMC_ComputerSystem' of (BMC_ComputerSystem, BMC_Person)" },
                discoveries.Select(x => x.ToString()));
            var parameters = Parameters(context);
            // Remove needs only connection, dataset and instance, all mandatory; Connection is
            // typed as a Hashtable and the dataset choices also come from the store.
            Assert.Equal(new[] { "Connection", "Dataset ID", "Instance ID" }, parameters.Keys);
            Assert.True(parameters.Values.All(x => x.Mandatory));
            Assert.Equal(typeof(Hashtable), parameters["Connection"].DataType);
            Assert.Equal(new[] { "BMC.ASSET", "BMC.SAMPLE" }, parameters["Dataset ID"].Values);
        }

        [Fact]
        public void DesignStopsUntilANamespaceAndAClassAreChosen()
        {
            // The third argument names the property that just changed; after a Namespace change
            // only the two discoveries come back and Class ID is emptied, so nothing else is
            // designed until a class is chosen again.
            var changed = new DesignContext("New-AtriumInstance", Properties(), "Namespace");
            new DiscoveryGateway().DesignActivity(changed);
            Assert.Equal(new[] { "Namespace", "Class ID" }, changed.Items.Select(x => x.Name));
            Assert.Equal("", changed.Items[1].Value);
        }

        [Fact]
        public void NewDesignsTheMutableAttributesAsDynamicParameters()
        {
            var parameters = Parameters(Design("New-AtriumInstance"));
            // New leaves InstanceId and Notes out of the dynamic parameters; Name is dynamic and
            // mandatory, Status is optional with a fixed value list, and BackupTime is typed as
            // TimeSpan.
            Assert.DoesNotContain("InstanceId", parameters.Keys);
            Assert.DoesNotContain("Notes", parameters.Keys);
            Assert.True(parameters["Name"].Dynamic && parameters["Name"].Mandatory);
            Assert.False(parameters["Status"].Mandatory);
            Assert.Equal(new[] { "Deployed", "In Repair", "Down", "End of Life" }, parameters["Status"].Values);
            Assert.Equal(typeof(TimeSpan), parameters["BackupTime"].DataType);
        }

        [Fact]
        public void SetDesignsTheInstanceIdAndOptionalDynamicParameters()
        {
            var parameters = Parameters(Design("Set-AtriumInstance"));
            Assert.True(parameters["Instance ID"].Mandatory);
            // Set requires the instance ID but makes every dynamic attribute optional, so a call
            // can change just some of them.
            Assert.All(parameters.Values.Where(x => x.Dynamic), x => Assert.False(x.Mandatory));
            Assert.Contains("Name", parameters.Keys);
        }

        [Fact]
        public void GetDesignsEachSearchByBranch()
        {
            var byFilters = Design("Get-AtriumInstance");
            // With no Search By the last discovery defaults to Filters; the Order By choices equal
            // the output names sorted by ordinal-free default string order, and each output also
            // appears as a filter.
            Assert.Equal("Filters", byFilters.Of("Discovery").Last().Value);
            Assert.Equal(Parameters(byFilters)["Order By"].Values, byFilters.Of("Output").Select(x => x.Name).OrderBy(x => x));
            var filters = byFilters.Of("Filter").ToDictionary(x => x.Name);
            Assert.Equal(byFilters.Of("Output").Select(x => x.Name), filters.Keys);
            // Operator sets differ per attribute: text operators plus others for Name, equality
            // only for Status, all operators for CPUCount, text only for WorkLog.
            Assert.Equal(FilterOperator.AllTextFilterOperators, filters["Name"].Operators);
            Assert.Equal(FilterOperator.EqualityFilterOperator, filters["Status"].Operators);
            Assert.Equal(FilterOperator.AllFilterOperators, filters["CPUCount"].Operators);
            Assert.Equal(FilterOperator.TextFilterOperators, filters["WorkLog"].Operators);

            var byQuery = Design("Get-AtriumInstance", "Query");
            Assert.Empty(byQuery.Of("Filter"));
            // The Query branch designs no filters and a mandatory Query that may be empty; the
            // Instance ID branch adds an Instance ID parameter instead.
            Assert.True(Parameters(byQuery)["Query"].Mandatory && Parameters(byQuery)["Query"].AllowsEmptyString);
            Assert.Contains("Instance ID", Parameters(Design("Get-AtriumInstance", "Instance ID")).Keys);
        }

        [Fact]
        public void FinalizeRendersTheCmdletCallOfEachActivity()
        {
            // New is finalized without a Connection value, so its command line has no -Connection.
            // In -Values the quote in it's is doubled to 'it''s' inside single quotes, and the
            // number 2 is written unquoted.
            var created = new FinalizeContext("New-AtriumInstance", Properties());
            created.DynamicValues["Name"] = "it's";
            created.DynamicValues["CPUCount"] = 2;
            created.ParameterValues["Dataset ID"] = "BMC.ASSET";
            new DiscoveryGateway().FinalizeActivity(created);
            Assert.Equal($"New-AtriumInstance {Target} -Dataset:'BMC.ASSET' -Values:@{{'Name'='it''s'; 'CPUCount'=2}}", created.CommandLine);

            // Set with no dynamic values still passes an empty -Values hashtable, while Remove
            // takes no -Values at all.
            Assert.Equal($"Set-AtriumInstance {Target} {Connection} -Dataset:'BMC.ASSET' -InstanceId:'OI-1' -Values:@{{}}", Finalize("Set-AtriumInstance", null, ("Instance ID", "OI-1")).CommandLine);
            Assert.Equal($"Remove-AtriumInstance {Target} {Connection} -Dataset:'BMC.ASSET' -InstanceId:'OI-1'", Finalize("Remove-AtriumInstance", null, ("Instance ID", "OI-1")).CommandLine);
        }

        [Fact]
        public void FinalizeOfGetUsesTheSearchByParameterSet()
        {
            var get = $"Get-AtriumInstance {Target} -Dataset:'BMC.ASSET' {Connection}";
            // ParameterSetName equals the Search By value. Parameters appear in the gateway's
            // order (Limit, then Ascending as $true, then Query), not the order given. In Query,
            // single quotes are doubled and double quotes are kept.
            var byQuery = Finalize("Get-AtriumInstance", "Query", ("Query", "'Name' = \"x\""), ("Ascending", true), ("Limit", 5));
            Assert.Equal(("Query", $"{get} -Limit:5 -Ascending:$true -Query:'''Name'' = \"x\"'"), (byQuery.ParameterSetName, byQuery.CommandLine));
            var byId = Finalize("Get-AtriumInstance", "Instance ID", ("Instance ID", "OI-1"));
            Assert.Equal(("Instance ID", $"{get} -InstanceId:'OI-1'"), (byId.ParameterSetName, byId.CommandLine));

            // Built directly rather than through Finalize, so no Connection or Dataset is set and
            // neither appears. The filter list renders as an array of hashtables carrying the
            // operator's name.
            var byFilters = new FinalizeContext("Get-AtriumInstance", Properties("Filters"));
            byFilters.Filters.Add(new FilterDescriptor { Name = "Name", Operator = FilterOperator.StartsWith, Value = "web" });
            new DiscoveryGateway().FinalizeActivity(byFilters);
            Assert.Equal($"Get-AtriumInstance {Target} -Filters:@(@{{'Name'='Name'; 'Operator'='StartsWith'; 'Value'='web'}})", byFilters.CommandLine);
        }

        [Theory]
        [InlineData("Get-AtriumInstance", "Namespace", "You must provide a value for the required parameter 'Namespace'")]
        [InlineData("New-AtriumInstance", "Class ID", "You must provide a value for the required parameter 'Class ID'")]
        [InlineData("Set-AtriumInstance", "Namespace", "You must provide a value for the required parameter 'Namespace'")]
        [InlineData("Remove-AtriumInstance", "Class ID", "You must provide a value for the required parameter 'Class ID'")]
        [InlineData("Get-AtriumInstance", "Search By", "You must provide a value for the required parameter 'Search By'")]
        [InlineData("New-AtriumInstance", "AtriumServer", "You must provide a value for the parameter 'AtriumServer'")]
        [InlineData("New-AtriumInstance", "UserName", "You must provide a value for the parameter 'UserName'")]
        [InlineData("New-AtriumInstance", "Password", "You must provide a value for the parameter 'Password'")]
        public void FinalizeRefusesAMissingProperty(string activity, string missing, string message)
        {
            // Properties("Filters") gives Get a Search By value, so only the removed property is
            // missing. Namespace, Class ID and Search By produce 'required parameter', while the
            // connection fields produce 'parameter'.
            var context = new FinalizeContext(activity, Properties("Filters"));
            context.Properties.Remove(missing);
            Assert.Equal(message, Assert.Throws<DiscoveryException>(() => new DiscoveryGateway().FinalizeActivity(context)).Message);
        }

        [Fact]
        public void AnActivityThatIsNotSupportedIsRefused()
        {
            // An unknown activity fails with InvalidOperationException in both phases, not with
            // DiscoveryException.
            var error = Assert.Throws<InvalidOperationException>(() => Design("Copy-AtriumInstance"));
            Assert.Equal("The activity Copy-AtriumInstance is not supported.", error.Message);
            Assert.Throws<InvalidOperationException>(() => new DiscoveryGateway().FinalizeActivity(new FinalizeContext("Copy-AtriumInstance", Properties())));
        }
    }
}

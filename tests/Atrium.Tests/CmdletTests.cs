/*
 * Runs each cmdlet in a fresh PowerShell session that imports the built module from the test
 * output folder, with a connection hashtable pointing at a temporary copy of the sample store.
 * Each command is run twice: without a LicenseKey entry it must fail with the missing-field
 * message, and with any key it must fail with UnauthorizedAccessException and leave the store file
 * identical to sample-store.json.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using Xunit;

namespace AtriumTests
{
    /// <summary>
    /// The four cmdlets, imported into PowerShell from the built module: each checks its licence first.
    /// </summary>
    public class CmdletTests
    {
        private static object Invoke(string command, Hashtable connection)
        {
            using var powerShell = PowerShell.Create(InitialSessionState.CreateDefault2());
            var module = Path.Combine(AppContext.BaseDirectory, "Evmeto.BMC.Atrium.dll");
            // The try/catch inside the script turns a terminating error into the exception object
            // as output, so Invoke returns it instead of throwing. Single then requires exactly
            // one output object. The named parameters are appended after any positional arguments
            // already in the command text.
            powerShell.AddScript($"param($c) Import-Module '{module}'; try {{ {command} -Connection $c -Class BMC_ComputerSystem -Dataset BMC.ASSET }} catch {{ $_.Exception }}")
                .AddArgument(connection);
            return powerShell.Invoke().Single().BaseObject;
        }

        [Theory]
        [InlineData("New-AtriumInstance -Values @{ Name = 'x' }")]
        [InlineData("Set-AtriumInstance OI-0001 @{ Name = 'x' }")]
        [InlineData("Get-AtriumInstance -Query \"'Name' = \"\"web-01\"\"\"")]
        [InlineData("Get-AtriumInstance -InstanceId OI-0001")]
        [InlineData("Get-AtriumInstance -Filters @{ Name = 'Name'; Operator = 'Equality'; Value = 'web-01' }")]
        [InlineData("Remove-AtriumInstance OI-0001")]
        public void EachCmdletStopsAtItsLicenceCheck(string command)
        {
            using var sample = new Sample();
            var connection = new Hashtable { ["AtriumServer"] = sample.Path, ["UserName"] = Sample.User, ["Password"] = Sample.Password };
            var missing = Assert.IsAssignableFrom<Exception>(Invoke(command, connection));
            Assert.Equal("You must provide a value for the connection field 'LicenseKey'", missing.Message);

            connection["LicenseKey"] = "ANY-KEY";
            Assert.IsType<UnauthorizedAccessException>(Invoke(command, connection));
            Assert.Equal(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "sample-store.json")), File.ReadAllText(sample.Path));
        }
    }
}

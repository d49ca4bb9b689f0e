// Does the host's part for the discovery plug-in, and no more: designs an activity from the store, then finalizes it
// with the values given, and prints both.
// Usage: <activity> <store> <user> <password> <namespace> <class> [name=value ...]
//   name=value: "Search By" (Get-AtriumInstance), an activity parameter ("Dataset ID", "Instance ID", "Query", ...),
//   an attribute for New-/Set-AtriumInstance, or a filter for Get-AtriumInstance ("Name:StartsWith=web").
using System;
using System.Collections.Specialized;
using System.Collections.Generic;
using System.Linq;
using Evmeto.BMC.Atrium.Discovery;
using Evmeto.IntegrationModule.Common;
using Evmeto.IntegrationModule.Discovery;

if (args.Length < 6)
{
    Console.Error.WriteLine("Usage: <activity> <store> <user> <password> <namespace> <class> [name=value ...]");
    return 1;
}

var properties = new Dictionary<string, string>
{
    ["AtriumServer"] = args[1],
    ["UserName"] = args[2],
    ["Password"] = args[3],
    ["Namespace"] = args[4],
    ["Class ID"] = args[5]
};
var given = args.Skip(6).Select(x => x.Split('=', 2)).ToList();
foreach (var searchBy in given.Where(x => x[0] == "Search By"))
{
    properties["Search By"] = searchBy[1];
}

var gateway = new DiscoveryGateway();
var design = new DesignContext(args[0], properties);
try
{
    gateway.DesignActivity(design);
    Console.WriteLine($"Designed {args[0]}:");
    design.Items.ForEach(x => Console.WriteLine("  " + x));
    foreach (var discovery in design.Of("Discovery"))
    {
        properties[discovery.Name] = discovery.Value;
    }

    var finalize = new FinalizeContext(args[0], properties);
    finalize.ParameterValues["Connection"] = new OrderedDictionary { ["AtriumServer"] = args[1], ["UserName"] = args[2], ["Password"] = args[3] };
    var converter = new ValueConverter();
    foreach (var pair in given.Where(x => x[0] != "Search By"))
    {
        var name = pair[0].Split(':');
        var item = design.Items.FirstOrDefault(x => x.Name == name[0] && x.Kind != "Output");
        var value = item?.DataType == null ? pair[1] : converter.Convert(pair[1], item.DataType);
        if (item?.Kind == "Filter")
        {
            var op = name.Length > 1 ? Enum.Parse<FilterOperator>(name[1], true) : FilterOperator.Equality;
            finalize.Filters.Add(new FilterDescriptor { Name = name[0], Operator = op, Value = value });
        }
        else if (item?.Dynamic == true)
        {
            finalize.DynamicValues[name[0]] = value;
        }
        else
        {
            finalize.ParameterValues[name[0]] = value;
        }
    }
    gateway.FinalizeActivity(finalize);
    Console.WriteLine($"Parameter set: {finalize.ParameterSetName}");
    Console.WriteLine(finalize.CommandLine);
    return 0;
}
catch (Exception e)
{
    Console.Error.WriteLine(e.Message);
    return 1;
}

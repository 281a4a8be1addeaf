// Stands in for Opera 3 SE's server: it loads the DIPs through MEF and executes one by its command name.
using System.ComponentModel.Composition.Hosting;
using System.Reflection;
using Pegasus.Opera3SE.Commands;
using Pegasus.Opera3SE.Data.OperaORM.Company.Context;
using Pegasus.Opera3SE.Data.OperaORM.Company.Models;
using Pegasus.Opera3SE.IMS.Messages;

var core = new CoreObjects();
var company = new CompanyContext();
core.Companies["Z"] = company;
// Each argument after the command name and company id is parsed as an int and adds one record with
// that RecordStatus to both tables; for example "0 2 1" seeds three of each.
foreach (var status in args.Skip(2).Select(int.Parse))
{
    company.Set<InterCoSetting>().Add(new InterCoSetting { RecordStatus = status });
    company.Set<PirInterCoDetail>().Add(new PirInterCoDetail { RecordStatus = status });
}

// DirectoryCatalog composes exports from the assemblies in the executable's folder, so DIP
// assemblies must sit there.
using var container = new CompositionContainer(new DirectoryCatalog(AppContext.BaseDirectory));
// Single demands exactly one exported command whose ServerCommandAttribute Name equals args[0];
// zero or several matches throw.
var command = container.GetExportedValues<IServerCommand>().Single(c => c.GetType().GetCustomAttribute<ServerCommandAttribute>().Name == args[0]);
var result = (SimpleMessage)command.Execute(new CommonRequestHeader { CompanyId = args[1] }, new NamedStringsMessage(), core);

Console.WriteLine(string.Join("\n", core.Log));
Console.WriteLine("Success: " + result.Success);
Console.WriteLine("InterCoSettings: " + string.Join(" ", company.Set<InterCoSetting>().Select(r => r.RecordStatus)));
Console.WriteLine("PirInterCoDetails: " + string.Join(" ", company.Set<PirInterCoDetail>().Select(r => r.RecordStatus)));

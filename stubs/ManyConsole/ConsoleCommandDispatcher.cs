// Stand-in for ManyConsole (not served): picks a command by its name, parses its options and runs it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Mono.Options;

namespace ManyConsole
{
    public static class ConsoleCommandDispatcher
    {
        public static int DispatchCommand(IEnumerable<ConsoleCommand> commands, string[] arguments, TextWriter consoleOut)
        {
            var available = commands.ToList();
            var command = arguments.Length == 0
                ? null
                : available.FirstOrDefault(x => string.Equals(x.Command, arguments[0], StringComparison.OrdinalIgnoreCase));
            if (command == null)
            {
                consoleOut.WriteLine(arguments.Length == 0 ? "No command was given." : $"Unknown command '{arguments[0]}'.");
                consoleOut.WriteLine("Available commands:");
                foreach (var x in available.OrderBy(x => x.Command))
                {
                    consoleOut.WriteLine($"    {x.Command} {x.OneLineDescription}".TrimEnd());
                }
                return -1;
            }

            List<string> remaining;
            try
            {
                remaining = command.ParseOptions(arguments.Skip(1).ToArray());
            }
            catch (OptionException e)
            {
                consoleOut.WriteLine(e.Message);
                command.Options.WriteOptionDescriptions(consoleOut);
                return -1;
            }
            if (!command.SkipsSummary)
            {
                consoleOut.WriteLine($"Executing {command.Command}:");
            }
            // Unlike ManyConsole, which checks required options and the count of leftover
            // arguments before running a command, this stub passes all leftover arguments to Run
            // unchecked.
            return command.Run(remaining.ToArray());
        }

        public static IEnumerable<ConsoleCommand> FindCommandsInSameAssemblyAs(Type typeInSameAssembly)
        {
            return typeInSameAssembly.Assembly.GetTypes()
                .Where(x => typeof(ConsoleCommand).IsAssignableFrom(x) && !x.IsAbstract && x.GetConstructor(Type.EmptyTypes) != null)
                .Select(x => (ConsoleCommand)Activator.CreateInstance(x));
        }
    }
}

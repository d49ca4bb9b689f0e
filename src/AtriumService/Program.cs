/*
 * Console entry point that dispatches the arguments to one of the ManyConsole commands defined in
 * this assembly and returns its exit code.
 */
using System;
using System.Collections.Generic;
using ManyConsole;

namespace Evmeto.AtriumService {
    public class Program {

        public static int Main(string[] args) {
            return ConsoleCommandDispatcher.DispatchCommand(GetCommands(), args, Console.Out);
        }

        public static IEnumerable<ConsoleCommand> GetCommands() {
            return ConsoleCommandDispatcher.FindCommandsInSameAssemblyAs(typeof(Program));
        }
    }
}

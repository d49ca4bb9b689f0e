// Stand-in for ManyConsole (not served): a command with a name and options; option parsing is handed on to Mono.Options.
using System;
using System.Collections.Generic;
using Mono.Options;

namespace ManyConsole
{
    public abstract class ConsoleCommand
    {
        private readonly List<string> _requiredOptions = new List<string>();
        private readonly HashSet<string> _givenOptions = new HashSet<string>();

        public string Command { get; private set; }
        public string OneLineDescription { get; private set; }
        public OptionSet Options { get; } = new OptionSet();
        public bool SkipsSummary { get; private set; }

        public abstract int Run(string[] remainingArguments);

        public ConsoleCommand IsCommand(string command, string oneLineDescription = "")
        {
            Command = command;
            OneLineDescription = oneLineDescription;
            return this;
        }

        public ConsoleCommand SkipsCommandSummaryBeforeRunning()
        {
            SkipsSummary = true;
            return this;
        }

        public ConsoleCommand HasOption(string prototype, string description, Action<string> action)
        {
            Options.Add(prototype, description, action);
            return this;
        }

        public ConsoleCommand HasOption<T>(string prototype, string description, Action<T> action)
        {
            Options.Add(prototype, description, action);
            return this;
        }

        public ConsoleCommand HasRequiredOption(string prototype, string description, Action<string> action)
        {
            _requiredOptions.Add(prototype);
            Options.Add(prototype, description, x =>
            {
                _givenOptions.Add(prototype);
                action(x);
            });
            return this;
        }

        /// <summary>
        /// Parses the options of the command and returns the arguments that are not options.
        /// </summary>
        public List<string> ParseOptions(string[] args)
        {
            _givenOptions.Clear();
            var remaining = Options.Parse(args);
            foreach (var prototype in _requiredOptions)
            {
                if (!_givenOptions.Contains(prototype))
                {
                    throw new OptionException("Missing option: " + prototype.Split('|')[^1].TrimEnd('='), prototype);
                }
            }
            return remaining;
        }
    }
}

// Stand-in for the ValheimRcon mod: its command base class, the registration of an assembly's commands and the
// dispatch of a received command line. The RCON network side is not here.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace ValheimRcon
{
    public static class Plugin
    {
        public const string Guid = "ValheimRcon";
    }
}

namespace ValheimRcon.Commands
{
    public sealed class CommandArgs
    {
        public IReadOnlyList<string> Arguments { get; set; }
    }

    public abstract class RconCommand
    {
        public abstract string Command { get; }
        public abstract string Description { get; }

        protected abstract string OnHandle(CommandArgs args);

        internal string Run(CommandArgs args) => OnHandle(args);
    }

    public static class RconCommandsUtil
    {
        private static readonly Dictionary<string, RconCommand> Commands = new Dictionary<string, RconCommand>(StringComparer.OrdinalIgnoreCase);

        public static void RegisterAllCommands(Assembly assembly)
        {
            foreach (var type in assembly.GetTypes().Where(t => !t.IsAbstract && typeof(RconCommand).IsAssignableFrom(t)))
            {
                var command = (RconCommand)Activator.CreateInstance(type);
                Commands[command.Command] = command;
            }
        }

        // What the mod does with a received line: the first word names the command, the others are its arguments.
        public static string Execute(string line)
        {
            var words = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0 || !Commands.TryGetValue(words[0], out var command)) return "Unknown command " + words.FirstOrDefault();
            return command.Run(new CommandArgs { Arguments = words.Skip(1).ToList() });
        }
    }
}

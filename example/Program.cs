/*
 * Collects every part's commands in one list and runs the one named by the first argument, handing
 * it the remaining arguments; the command's return value is the exit code. With no argument or an
 * unknown name, all usages are listed and 1 is returned.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Example
{
    /// <summary>
    /// The start of the program: picks a command by its first argument. Each part adds its
    /// commands from its own file.
    /// </summary>
    internal static partial class Program
    {
        private static readonly List<(string Name, string Usage, Func<string[], int> Run)> Commands =
            new List<(string, string, Func<string[], int>)>();

        private static void Add(string name, string usage, Func<string[], int> run) => Commands.Add((name, usage, run));

        private static int Main(string[] args)
        {
            AddPdf();
            AddXero();
            AddEncryption();
            AddLog();
            AddLorviTor();
            AddContextManager();
            AddGP2GP();
            AddQuariria();
            AddQuaririaSms();
            AddQuaririaFin();
            AddQuaririaFhirAcc();

            // Names are compared exactly, and if two parts registered the same name, the one added
            // first wins. With no arguments, the default tuple has a null Run.
            var command = args.Length > 0 ? Commands.FirstOrDefault(c => c.Name == args[0]) : default;
            if (command.Run == null)
            {
                Console.WriteLine("usage: Example.exe <command> [arguments]");
                foreach (var c in Commands) Console.WriteLine("  " + c.Name + " " + c.Usage);
                return 1;
            }
            try
            {
                return command.Run(args.Skip(1).ToArray());
            }
            catch (IndexOutOfRangeException)
            {
                // An index past the end of the arguments means one was missing, so this command's
                // usage is shown and the exit code is 1.
                Console.WriteLine("usage: Example.exe " + command.Name + " " + command.Usage);
                return 1;
            }
        }
    }
}

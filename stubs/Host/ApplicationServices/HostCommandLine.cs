// Stand-in for the CAD host's command line: where the stand-in's prompts read their answers (the host's
// command input) and write the command line's messages, and the queue of commands sent to the host for the
// runner (stubs/HostRunner) to execute.
using System;
using System.Collections.Generic;
using System.IO;

namespace EvnoTec.ZaldeLix.Host
{
    public static class HostCommandLine
    {
        /// <summary>The host's command input; prompts read the next line from it.</summary>
        public static TextReader Input { get; set; } = Console.In;

        /// <summary>The command line's messages.</summary>
        public static TextWriter Output { get; set; } = Console.Out;

        /// <summary>Commands queued by SendStringToExecute, in order.</summary>
        public static Queue<string> PendingCommands { get; } = new Queue<string>();

        /// <summary>Input sent to the command line (commands and their answers); it is read before the command input.</summary>
        public static List<string> PendingInput { get; } = new List<string>();

        /// <summary>The next sent input, else the next line of the command input; null at its end.</summary>
        public static string ReadLine()
        {
            if (PendingInput.Count == 0) return Input.ReadLine();
            string line = PendingInput[0];
            PendingInput.RemoveAt(0);
            return line;
        }

        /// <summary>Writes the prompt, reads the answer and echoes it; null at the end of the input.</summary>
        public static string Prompt(string message)
        {
            Output.Write(message);
            string line = ReadLine();
            Output.WriteLine(line == null ? "" : line);
            return line?.Trim();
        }

        public static void Write(string message) => Output.Write(message);
    }
}

// The host's part of a plug-in's start, standing in for the CAD host program: loads the plug-in's assembly,
// creates its IExtensionApplication and calls Initialize, opens a drawing (a stand-in JSON drawing file; a new
// empty one when none is given), then runs each command given after the drawing on the command line and then
// each line of standard input. Commands are found by their [CommandMethod] global name, or as a public static
// method of a class named Commands; the lines after a command answer its prompts. The host's own commands
// NEW, OPEN file, SAVEAS file, SETVAR name value, ZOOM, REGEN and QUIT are known too; a line starting with ';'
// is a comment. Standard input is read on a thread of its own: while the runner waits for a line, the windows
// a command left open stay usable, and text they send to the command line runs as the next command.
// Usage: HostRunner.exe plugin.dll [drawing] [command ...] < input.txt
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using EvnoTec.ZaldeLix.ApplicationServices;
using EvnoTec.ZaldeLix.DatabaseServices;
using EvnoTec.ZaldeLix.Host;
using EvnoTec.ZaldeLix.Runtime;
using Exception = System.Exception;
using CoreApplication = EvnoTec.ZaldeLix.ApplicationServices.Core.Application;

namespace HostRunner
{
    internal static class Program
    {
        private static readonly Dictionary<string, MethodInfo> s_commands = new Dictionary<string, MethodInfo>(StringComparer.OrdinalIgnoreCase);
        private static readonly Dictionary<Type, object> s_instances = new Dictionary<Type, object>();

        [STAThread]
        private static int Main(string[] args)
        {
            if (args.Length == 0)
            {
                Console.Error.WriteLine("Usage: HostRunner.exe plugin.dll [drawing] [command ...] < input.txt");
                return 2;
            }
            var output = new StreamWriter(Console.OpenStandardOutput(), new System.Text.UTF8Encoding(false)) { AutoFlush = true };
            Console.SetOut(output);
            HostCommandLine.Output = output;
            var input = new WindowInput(Console.In);
            HostCommandLine.Input = input;
            string pluginPath = Path.GetFullPath(args[0]);
            // As the host does, a plug-in's own libraries are taken from its folder, whatever version it names.
            AppDomain.CurrentDomain.AssemblyResolve += (sender, e) =>
            {
                string file = Path.Combine(Path.GetDirectoryName(pluginPath), new AssemblyName(e.Name).Name + ".dll");
                return File.Exists(file) ? Assembly.LoadFrom(file) : null;
            };
            IExtensionApplication application;
            try
            {
                Assembly plugin = Assembly.LoadFrom(pluginPath);
                FindCommands(plugin);
                application = CreateApplication(plugin);
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("Cannot load " + pluginPath + ": " + Describe(e));
                return 1;
            }

            // A drawing that names a file is opened (it must exist); otherwise the host starts with a new one.
            int next = 1;
            if (args.Length > 1 && (File.Exists(args[1]) || !s_commands.ContainsKey(args[1]) && Path.HasExtension(args[1])))
            {
                if (!Run(() => CoreApplication.DocumentManager.Open(args[1]))) return 1;
                next = 2;
            }
            else
                CoreApplication.DocumentManager.Add((string)null);

            if (application != null)
            {
                HostCommandLine.Output.WriteLine("Loading " + Path.GetFileName(pluginPath));
                if (!Run(application.Initialize)) return 1;
            }

            var lines = new Queue<string>(args.Skip(next));
            while (true)
            {
                // Between commands the host runs its UI thread's messages and is idle.
                WindowInput.PumpMessages();
                RunPending();
                if (HostCommandLine.PendingInput.Count == 0) Run(CoreApplication.RaiseIdle);
                if (HostCommandLine.PendingInput.Count == 0 && lines.Count == 0 && input.Wait(() => HostCommandLine.PendingCommands.Count > 0)) continue;
                string line = HostCommandLine.PendingInput.Count == 0 && lines.Count > 0 ? lines.Dequeue() : HostCommandLine.ReadLine();
                if (line == null) break;
                line = line.Trim();
                if (line.Length == 0 || line.StartsWith(";", StringComparison.Ordinal)) continue;
                if (!Execute(line)) break;
            }
            if (application != null) Run(application.Terminate);
            return 0;
        }

        /// <summary>
        /// The classes named by [CommandClass] when the assembly has any (as the host does), else every type
        /// that loads here (types that name WPF do not load under Mono).
        /// </summary>
        private static Type[] CommandTypes(Assembly plugin)
        {
            Type[] named = plugin.GetCustomAttributes<CommandClassAttribute>().Select(a => a.Type).ToArray();
            return named.Length > 0 ? named : LoadableTypes(plugin);
        }

        private static Type[] LoadableTypes(Assembly plugin)
        {
            try { return plugin.GetTypes(); }
            catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null).ToArray(); }
        }

        /// <summary>[CommandMethod] methods, then the public static methods of a class named Commands.</summary>
        private static void FindCommands(Assembly plugin)
        {
            // Types and methods that name what cannot load here offer no command.
            Type[] types = CommandTypes(plugin).Where(t => { try { t.GetMethods(); return true; } catch (Exception) { return false; } }).ToArray();
            foreach (Type type in types)
                foreach (MethodInfo method in type.GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance))
                {
                    IEnumerable<CommandMethodAttribute> commands;
                    try { commands = method.GetCustomAttributes<CommandMethodAttribute>(); }
                    catch (Exception) { continue; }
                    foreach (CommandMethodAttribute command in commands)
                        s_commands[command.GlobalName] = method;
                }
            foreach (Type type in types.Where(t => t.Name == "Commands"))
                foreach (MethodInfo method in type.GetMethods(BindingFlags.Public | BindingFlags.Static).Where(m => m.GetParameters().Length == 0))
                    if (!s_commands.ContainsKey(method.Name)) s_commands[method.Name] = method;
        }

        /// <summary>The type the assembly names with [ExtensionApplication], else its one IExtensionApplication class.</summary>
        private static IExtensionApplication CreateApplication(Assembly plugin)
        {
            Type type = plugin.GetCustomAttribute<ExtensionApplicationAttribute>()?.Type
                        ?? LoadableTypes(plugin).FirstOrDefault(t => typeof(IExtensionApplication).IsAssignableFrom(t) && !t.IsAbstract && !t.IsInterface);
            return type == null ? null : (IExtensionApplication)Activator.CreateInstance(type, true);
        }

        /// <summary>
        /// Text sent to the host while a command ran goes to the command line: a space or a new line ends each
        /// command or answer in it (an unended last word is dropped); escape and ^C cancel and are skipped.
        /// </summary>
        private static void RunPending()
        {
            while (HostCommandLine.PendingCommands.Count > 0)
            {
                string[] words = HostCommandLine.PendingCommands.Dequeue().Replace("^C", "").Replace("\x1B", "")
                    .Split(new[] { ' ', '\n', '\r' }, StringSplitOptions.None);
                HostCommandLine.PendingInput.AddRange(words.Take(words.Length - 1).Where(w => w.Length > 0));
            }
        }

        /// <summary>Runs one command line; false when the host is asked to quit.</summary>
        private static bool Execute(string line)
        {
            string[] words = line.Split(new[] { ' ' }, 2);
            string name = words[0].TrimStart('_', '.', '\'');
            string argument = words.Length > 1 ? words[1].Trim() : null;
            HostCommandLine.Output.WriteLine("Command: " + line);
            Document document = CoreApplication.DocumentManager.MdiActiveDocument;
            switch (name.ToUpperInvariant())
            {
                case "QUIT":
                case "EXIT":
                    return false;
                case "NEW":
                    Run(() => CoreApplication.DocumentManager.Add((string)null));
                    return true;
                case "OPEN":
                    Run(() => CoreApplication.DocumentManager.Open(argument ?? HostCommandLine.Prompt("File to open: ")));
                    return true;
                case "SAVEAS":
                case "SAVE":
                    Run(() => document.Database.SaveAs(argument ?? HostCommandLine.Prompt("File name: "), DwgVersion.Current));
                    return true;
                case "ZOOM":
                    string option = argument ?? HostCommandLine.Prompt("[All/Extents]: ") ?? "";
                    if (option.StartsWith("E", StringComparison.OrdinalIgnoreCase) || option.StartsWith("A", StringComparison.OrdinalIgnoreCase))
                        Run(ComApplication.Instance.ZoomExtents);
                    return true;
                case "REGEN":
                    return true;
                case "SETVAR":
                    // SETVAR name value: whole numbers are set as the host keeps them (short).
                    string variable = argument?.Split(' ')[0] ?? HostCommandLine.Prompt("Variable name: ");
                    string text = argument?.Contains(" ") == true ? argument.Substring(argument.IndexOf(' ') + 1) : HostCommandLine.Prompt("New value: ");
                    Run(() => CoreApplication.SetSystemVariable(variable, short.TryParse(text, out short number) ? (object)number : text));
                    return true;
            }
            if (!s_commands.TryGetValue(name, out MethodInfo method))
            {
                HostCommandLine.Output.WriteLine("Unknown command \"" + name.ToUpperInvariant() + "\".");
                return true;
            }
            if (argument != null) HostCommandLine.PendingInput.Insert(0, argument);
            document?.RaiseCommandWillStart(name.ToUpperInvariant());
            bool ok = Run(() =>
            {
                object target = method.IsStatic ? null : Instance(method.DeclaringType);
                object result = method.Invoke(target, new object[method.GetParameters().Length]);
                if (result != null && method.ReturnType != typeof(void)) HostCommandLine.Output.WriteLine("\n" + Convert.ToString(result));
            });
            document = CoreApplication.DocumentManager.MdiActiveDocument ?? document;
            if (ok) document?.RaiseCommandEnded(name.ToUpperInvariant());
            else document?.RaiseCommandFailed(name.ToUpperInvariant());
            return true;
        }

        /// <summary>The host keeps one object of a command class for its instance commands.</summary>
        private static object Instance(Type type)
        {
            if (!s_instances.TryGetValue(type, out object instance)) s_instances[type] = instance = Activator.CreateInstance(type, true);
            return instance;
        }

        private static bool Run(Action action)
        {
            try
            {
                action();
                return true;
            }
            catch (Exception e)
            {
                HostCommandLine.Output.WriteLine("; error: " + Describe(e));
                return false;
            }
        }

        /// <summary>
        /// The command input, read on a thread of its own; while a line is awaited, the open windows' messages
        /// run on the waiting (UI) thread.
        /// </summary>
        private sealed class WindowInput : TextReader
        {
            private readonly BlockingCollection<string> m_lines = new BlockingCollection<string>();

            public WindowInput(TextReader input)
            {
                new Thread(() =>
                {
                    for (string line; (line = input.ReadLine()) != null;) m_lines.Add(line);
                    m_lines.CompleteAdding();
                }) { IsBackground = true }.Start();
            }

            /// <summary>Runs the windows' messages until a line or the end of the input is there; true when <paramref name="stop"/> held first.</summary>
            public bool Wait(Func<bool> stop)
            {
                while (m_lines.Count == 0 && !m_lines.IsAddingCompleted)
                {
                    if (stop()) return true;
                    PumpMessages();
                    Thread.Sleep(10);
                }
                return false;
            }

            /// <summary>Runs the messages posted to the host's UI thread (windows, plug-ins' UI invokers) where a display is there.</summary>
            public static void PumpMessages()
            {
                if (System.Windows.Forms.Application.OpenForms.Count > 0 || Environment.GetEnvironmentVariable("DISPLAY") != null)
                    System.Windows.Forms.Application.DoEvents();
            }

            public override string ReadLine()
            {
                Wait(() => false);
                return m_lines.TryTake(out string line) ? line : null;
            }
        }

        private static string Describe(Exception e)
        {
            while (e is TargetInvocationException && e.InnerException != null) e = e.InnerException;
            return e.GetType().Name + ": " + e.Message;
        }
    }
}

/*
 * Runs a host as a child process driven by a line protocol. It loads two JSON configurations from
 * the argument paths, starts the host, writes "ready", blocks until a line trims to "stop" or
 * input ends, then stops the host. Each step runs inside a wrapper that exits on error, and the
 * locals declared first carry results between steps, so the order matters.
 */
using System;
using System.IO;
using System.IO.Pipes;
using Wtf.Net.Api.Configuration.Loader;
using Wtf.Net.Api.Configuration.Plugin;
using Wtf.Net.Api.Configuration.Wtf;
using Wtf.Net.Api.Host;

namespace WtfBox.Net
{
    internal class Program
    {
        const string ReadyIndicator = "ready";
        const string StopIndicator = "stop";

        /// <summary>
        /// WtfBox.Net &lt;wtf-config.json&gt; &lt;plugins-config.json&gt; [pipe-name]: starts the host,
        /// says ready, waits for stop (from the named pipe when given, else from standard input;
        /// the end of input counts as stop), then stops the host.
        /// </summary>
        static void Main(string[] args)
        {
            WtfFileConfiguration wtfFileConfiguration = null;
            WtfPluginConfiguration pluginConfiguration = null;
            IWtfHost wtfHost = null;
            NamedPipeClientStream pipe = null;

            ExecuteSafeAndExitOnError(() =>
            {
                if (args.Length < 2)
                {
                    throw new ArgumentException("Usage: WtfBox.Net <wtf-config.json> <plugins-config.json> [pipe-name]");
                }

                // Only the wtf configuration path is made absolute and stored; the plugins path is
                // passed as given, relative to the current directory.
                var configFilePath = Path.GetFullPath(args[0]);
                wtfFileConfiguration = new WtfFileConfiguration
                {
                    ConfigFilePath = configFilePath,
                    WtfConfiguration = WtfConfigurationLoader<WtfConfiguration>.CreateNew().GetConfigurationFromJson(configFilePath)
                                       ?? throw new InvalidDataException($"Invalid wtf configuration {args[0]}.")
                };
                pluginConfiguration = WtfConfigurationLoader<WtfPluginConfiguration>.CreateNew().GetConfigurationFromJson(args[1])
                                      ?? throw new InvalidDataException($"Invalid plugins configuration {args[1]}.");
            });

            ExecuteSafeAndExitOnError(() =>
            {
                wtfHost = WtfHost.CreateNew(wtfFileConfiguration, pluginConfiguration);
                wtfHost.Start();
            });

            ExecuteSafeAndExitOnError(() =>
            {
                TextReader input = Console.In;
                TextWriter output = Console.Out;
                if (args.Length > 2)
                {
                    // A third argument moves both directions onto a local-machine client pipe;
                    // Connect has no timeout and waits for the server.
                    pipe = new NamedPipeClientStream(".", args[2], PipeDirection.InOut);
                    pipe.Connect();
                    input = new StreamReader(pipe);
                    // AutoFlush sends "ready" at once instead of leaving it in the writer's
                    // buffer.
                    output = new StreamWriter(pipe) { AutoFlush = true };
                }

                output.WriteLine(ReadyIndicator);

                string line;
                // " stop " ends the wait, but "STOP" does not, since the comparison is
                // case-sensitive; null from ReadLine means input has ended.
                while ((line = input.ReadLine()) != null && line.Trim() != StopIndicator)
                {
                }
            });

            ExecuteSafeAndExitOnError(() =>
            {
                wtfHost.Stop();
                // The pipe stays null when standard input is used.
                pipe?.Dispose();
            });
        }

        /// <summary>
        /// Any exception is printed with its stack trace, then the whole process ends with code 1.
        /// </summary>
        static void ExecuteSafeAndExitOnError(Action action)
        {
            try
            {
                action();
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());

                // Exiting here means later steps never run with unset locals.
                Environment.Exit(exitCode: 1);
            }
        }
    }
}

// Test helpers: the server stand-in on a loopback port, and the app started as the launcher starts it,
// driven by text-screen commands, each run with its own copy of the device file and app data.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;
using Xunit;

namespace EvleVik.Tests
{
    public sealed class ServerFixture : IDisposable
    {
        readonly Process _process;
        readonly StringBuilder _log = new StringBuilder();

        public string Url { get; }

        public ServerFixture()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            Url = $"http://127.0.0.1:{port}";
            _process = Paths.Start(Paths.Built("Server", "EvleVik.Server.dll"), $"--urls {Url}", null);
            var ready = new ManualResetEventSlim();
            _process.OutputDataReceived += (s, e) =>
            {
                lock (_log) _log.AppendLine(e.Data);
                if (e.Data?.Contains("Now listening") == true) ready.Set();
            };
            _process.BeginOutputReadLine();
            _process.BeginErrorReadLine();
            if (!ready.Wait(TimeSpan.FromSeconds(60)))
                throw new InvalidOperationException("the server stand-in did not start: " + Log);
        }

        /// <summary>What the server printed so far (requests it logged, hub relays ...).</summary>
        public string Log { get { lock (_log) return _log.ToString(); } }

        public void Dispose()
        {
            try { _process.Kill(true); } catch (InvalidOperationException) { }
        }
    }

    [CollectionDefinition("app")]
    public class AppCollection : ICollectionFixture<ServerFixture> { }

    public static class Paths
    {
        public static readonly string Root = FindRoot();

        static string FindRoot()
        {
            for (var dir = new DirectoryInfo(AppContext.BaseDirectory); dir != null; dir = dir.Parent)
                if (File.Exists(Path.Combine(dir.FullName, "EvleVik.sln")))
                    return dir.FullName;
            throw new InvalidOperationException("EvleVik.sln not found");
        }

        /// <summary>A stand-in's built program, in the configuration these tests were built in.</summary>
        public static string Built(string stub, string dll)
        {
            var configuration = new DirectoryInfo(Path.TrimEndingDirectorySeparator(AppContext.BaseDirectory)).Parent.Name;
            return Path.Combine(Root, "stubs", stub, "bin", configuration, "net10.0", dll);
        }

        public static Process Start(string dll, string arguments, Action<ProcessStartInfo> configure)
        {
            var info = new ProcessStartInfo("dotnet", $"\"{dll}\" {arguments}")
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false,
                WorkingDirectory = Path.GetDirectoryName(dll)
            };
            configure?.Invoke(info);
            return Process.Start(info);
        }
    }

    /// <summary>What a run printed: the first screen, then for each command its echo, the host-log
    /// lines printed meanwhile and the screen after it.</summary>
    public sealed class Transcript
    {
        public string Text { get; }
        public string[] Blocks { get; }

        public Transcript(string text)
        {
            Text = text;
            Blocks = ("\n" + text).Split("\n> ");
        }

        /// <summary>The output after the command at this index (0 = the first command).</summary>
        public string After(int command) => command + 1 < Blocks.Length ? Blocks[command + 1] : "";

        /// <summary>The output after the last command that starts with these words.</summary>
        public string After(string command) => Blocks.LastOrDefault(b => b.StartsWith(command)) ?? "";

        public override string ToString() => Text;
    }

    public static class Phone
    {
        /// <summary>From HomePage: developer options (8 taps on Information's logo), then this account of the
        /// server's admin list with its password, typed as a user types them.</summary>
        public static string[] BecomeAdmin(string user) => new[] { "tool 1", "tap 4" }.Concat(Enumerable.Repeat("tap 1", 8))
            .Concat(new[] { "type 1 " + user, "type 2 1234", "back" }).ToArray();

        /// <summary>Starts the app against the server, runs the commands, quits and returns what it printed.</summary>
        public static Transcript Run(ServerFixture server, params string[] commands) => Run(server, null, commands);

        public static Transcript Run(ServerFixture server, Action<JObject> device, params string[] commands) =>
            Run(server, device, null, commands);

        /// <summary>As above; env changes the app's environment, e.g. EVLEVIK_DATA to keep the app data between runs.</summary>
        public static Transcript Run(ServerFixture server, Action<JObject> device, Action<IDictionary<string, string>> env, params string[] commands)
        {
            var folder = Directory.CreateTempSubdirectory("evlevik-").FullName;
            var file = JObject.Parse(File.ReadAllText(Path.Combine(Paths.Root, "stubs", "device.json")));
            device?.Invoke(file);
            var devicePath = Path.Combine(folder, "device.json");
            File.WriteAllText(devicePath, file.ToString());
            var process = Paths.Start(Paths.Built("Launcher", "EvleVik.Launcher.dll"), "", info =>
            {
                info.Environment["EVLEVIK_DEVICE"] = devicePath;
                info.Environment["EVLEVIK_DATA"] = Path.Combine(folder, "appdata");
                info.Environment["EVLEVIK_BASE_URL"] = server.Url;
                info.Environment["EVLEVIK_PROXY"] = server.Url;
                env?.Invoke(info.Environment);
            });
            var output = new StringBuilder();
            process.OutputDataReceived += (s, e) => { lock (output) output.Append(e.Data).Append('\n'); };
            process.ErrorDataReceived += (s, e) => { };
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
            // "edit <path>=<json>" (not the app's) changes the phone's senses once the commands before it
            // are done (a "screen" stands in its place): the device file's token at path takes the
            // value, or an array item goes with none.
            var sent = 0;
            foreach (var command in commands.Append("quit"))
            {
                var edit = command.StartsWith("edit ") ? command.Substring(5).Split('=', 2) : null;
                process.StandardInput.WriteLine(edit == null ? command : "screen");
                process.StandardInput.Flush();
                sent++;
                if (edit == null) continue;
                while (!process.HasExited && Echoes() < sent) Thread.Sleep(50);
                var changed = JObject.Parse(File.ReadAllText(devicePath));
                var token = changed.SelectToken(edit[0]);
                if (edit[1] == "") token.Remove();
                else try { token.Replace(JToken.Parse(edit[1])); } catch (Newtonsoft.Json.JsonReaderException) { token.Replace(edit[1]); }
                File.WriteAllText(devicePath, changed.ToString());
            }
            int Echoes() { lock (output) return ("\n" + output).Split("\n> ").Length - 1; }
            process.StandardInput.Close();
            if (!process.WaitForExit(120_000))
                process.Kill(true);
            process.WaitForExit();
            try { Directory.Delete(folder, true); } catch (IOException) { }
            lock (output) return new Transcript(output.ToString());
        }
    }
}

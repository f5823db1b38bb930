/*
 * Runs the device program under dotnet with the API address and a data folder, then drives it
 * through redirected standard input and output. Each command is one input line, and the reply is
 * every output line up to a "====" line, which is kept in Screen. A new Device given the same data
 * folder resumes the stored phone state, and Dispose ends the process tree.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading.Tasks;

namespace Footprints.Tests
{
    /// <summary>
    /// Runs the stand-in device (stubs/Device) with the app in its own process, as a person would
    /// from a terminal: each command returns the screen the device prints after it.
    /// </summary>
    sealed class Device : IDisposable
    {
        readonly Process _process;
        readonly string _data;

        public string Screen { get; private set; }

        public Device(string api, string data = null)
        {
            var output = new DirectoryInfo(AppContext.BaseDirectory);
            var root = output;
            while (!File.Exists(Path.Combine(root.FullName, "Footprints.sln")))
                root = root.Parent;
            // Reuses the last two folder names of the test output, so a test built in
            // bin/Debug/net8.0 runs the device built under stubs/Device/bin/Debug/net8.0.
            var dll = Path.Combine(root.FullName, "stubs", "Device", "bin", output.Parent.Name, output.Name, "Footprints.Device.dll");
            _data = data ?? Path.Combine(Path.GetTempPath(), "footprints-device-" + Guid.NewGuid().ToString("N"));
            var start = new ProcessStartInfo("dotnet")
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                UseShellExecute = false
            };
            foreach (var arg in new[] { dll, "--api", api, "--data", _data })
                start.ArgumentList.Add(arg);
            _process = Process.Start(start);
            // Takes the start-up screen off the stream, so each later Do reads only its own reply.
            Screen = Read();
        }

        public string Do(string command)
        {
            _process.StandardInput.WriteLine(command);
            return Screen = Read();
        }

        string Read()
        {
            var screen = new StringBuilder();
            while (true)
            {
                var line = _process.StandardOutput.ReadLineAsync();
                // A null line means the output has closed, and each line is waited on for at most
                // 90 seconds.
                if (!line.Wait(TimeSpan.FromSeconds(90)) || line.Result == null)
                    throw new InvalidOperationException("the device stopped answering after:\n" + screen);
                if (line.Result == "====")
                    return screen.ToString();
                screen.AppendLine(line.Result);
            }
        }

        public void Dispose()
        {
            if (!_process.HasExited)
                _process.Kill(true);
            _process.WaitForExit();
        }
    }
}

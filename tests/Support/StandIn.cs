/*
 * Starts the GatewayStandIn program with dotnet for one address and collects each line it prints
 * to standard output. The constructor blocks until both DISCOVERY and LISTENING lines appear or 20
 * seconds pass. Output arrives on an event thread, so the list is locked on write and Lines hands
 * out a copy. Dispose kills the process if it still runs and waits for it to end.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace Tests.Support
{
    /// <summary>
    /// A running gateway stand-in (stubs/GatewayStandIn) and the lines it printed. The tests run
    /// inside stubs/netns.sh, where 10.77.0.2 and 10.77.0.3 exist.
    /// </summary>
    public sealed class StandIn : IDisposable
    {
        private readonly Process process;
        private readonly List<string> lines = new List<string>();

        public StandIn(string ip, string options = "")
        {
            this.Ip = ip;
            // The DLL path is quoted so a base directory containing spaces stays one argument.
            var start = new ProcessStartInfo("dotnet", $"\"{Path.Combine(AppContext.BaseDirectory, "GatewayStandIn.dll")}\" --ip {ip} {options}")
            {
                RedirectStandardOutput = true,
                UseShellExecute = false,
            };
            this.process = Process.Start(start);
            this.process.OutputDataReceived += (sender, e) =>
            {
                lock (this.lines)
                {
                    // e.Data is null when the output stream closes, so only real lines are kept.
                    if (e.Data != null)
                    {
                        this.lines.Add(e.Data);
                    }
                }
            };
            // The handler is attached before reading starts, so no early line is lost.
            this.process.BeginOutputReadLine();
            Wait.Until(() => this.Lines.Any(line => line.StartsWith("DISCOVERY")) && this.Lines.Any(line => line.StartsWith("LISTENING")), 20, "stand-in " + ip);
        }

        public string Ip { get; }

        public string[] Lines
        {
            get
            {
                lock (this.lines)
                {
                    return this.lines.ToArray();
                }
            }
        }

        /// <summary>
        /// Frames the stand-in received with this COB-ID (hex, as printed).
        /// </summary>
        public int Received(string cobIdHex)
        {
            // The trailing space stops one COB-ID from matching a longer one that begins with the
            // same digits.
            return this.Lines.Count(line => line.StartsWith("RX " + cobIdHex + " "));
        }

        public void Dispose()
        {
            if (!this.process.HasExited)
            {
                this.process.Kill();
                // Dispose returns only once the process has ended.
                this.process.WaitForExit();
            }
        }
    }
}

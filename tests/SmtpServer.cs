/*
 * Runs aiosmtpd as a child process on a fixed loopback port and collects its standard output into
 * a shared buffer. WaitFor searches that buffer for text. Dispose kills the process. Because the
 * port is fixed, only one instance can listen at a time, so tests create it in a using block.
 */
using System;
using System.Diagnostics;
using System.Text;
using System.Threading;

namespace Wormhole.Tests
{
    /// <summary>
    /// Debian's aiosmtpd on loopback; what it receives is read back from its output.
    /// </summary>
    public sealed class SmtpServer : IDisposable
    {
        public const int Port = 2525;
        private readonly Process process;
        private readonly StringBuilder received = new StringBuilder();

        public SmtpServer()
        {
            // -u turns off Python's output buffering so lines arrive as the server writes them. -n
            // and -l are aiosmtpd's options for skipping setuid and for the listen address.
            ProcessStartInfo psi = new ProcessStartInfo("/usr/bin/python3", "-u -m aiosmtpd -n -l 127.0.0.1:" + Port);
            psi.UseShellExecute = false;
            psi.RedirectStandardOutput = true;
            process = Process.Start(psi);
            // The handler is attached before BeginOutputReadLine. Reading and searching take the
            // same lock as the output thread.
            process.OutputDataReceived += (s, e) => { lock (received) received.AppendLine(e.Data); };
            process.BeginOutputReadLine();
            // A fixed 1.5 s pause is the only wait before tests connect to the server.
            Thread.Sleep(1500);
        }

        public bool WaitFor(string text, int seconds)
        {
            // seconds × 4 rounds of 250 ms, so 10 gives 40 checks over about 10 s. A value of zero
            // or less returns false without checking.
            for (int i = 0; i < seconds * 4; i++)
            {
                lock (received)
                {
                    if (received.ToString().Contains(text)) return true;
                }
                Thread.Sleep(250);
            }
            return false;
        }

        public void Dispose()
        {
            // Kill throws when the process has already exited, and the catch ignores that.
            try { process.Kill(); } catch { }
        }
    }
}

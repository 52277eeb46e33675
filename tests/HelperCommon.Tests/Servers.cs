/*
 * Gives tests a loopback port that was free a moment ago, launches a server process with its
 * standard output and error redirected, polls until a port accepts TCP connections, and kills and
 * reaps the process afterwards.
 */
using System;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace HelperCommon.Tests
{
    /// <summary>
    /// Starts the outside servers that the tests talk to on 127.0.0.1, and ends them.
    /// </summary>
    static class Servers
    {
        public static int FreePort()
        {
            // Port 0 makes the OS pick an unused port; the listener is stopped at once, so the
            // port is free only when checked, not reserved.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public static Process Start(string fileName, string arguments)
        {
            ProcessStartInfo info = new ProcessStartInfo(fileName, arguments)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            return Process.Start(info);
        }

        public static void WaitForPort(int port)
        {
            // Attempts 0 to 99 that fail sleep 100 ms and retry, about ten seconds in all; if
            // attempt 100 also fails, the filter is false and the SocketException reaches the
            // caller.
            for (int i = 0; ; i++)
            {
                try
                {
                    using (new TcpClient("127.0.0.1", port))
                        return;
                }
                catch (SocketException) when (i < 100)
                {
                    Thread.Sleep(100);
                }
            }
        }

        public static void Stop(Process process)
        {
            if (!process.HasExited)
                process.Kill();
            // Stop returns only after the process has ended, whether it was killed here or had
            // already exited.
            process.WaitForExit();
        }
    }
}

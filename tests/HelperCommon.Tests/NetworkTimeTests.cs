using System;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Threading.Tasks;
using Xunit;

namespace HelperCommon.Tests
{
    public class NetworkTimeTests
    {
        // Debian's chronyd serving its own clock on 127.0.0.1:123, started under faketime so that
        // its clock, unlike this machine's, reads 2001-02-03 04:05:06 at the start.
        [Fact]
        public async Task GetNetworkTimeAsksTheNamedServer()
        {
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            string conf = Path.Combine(dir, "chrony.conf");
            string pidfile = Path.Combine(dir, "chronyd.pid");
            File.WriteAllLines(conf, new[] { "local stratum 8", "allow 127.0.0.1", "bindaddress 127.0.0.1", "port 123", "cmdport 0",
                "pidfile " + pidfile, "driftfile " + Path.Combine(dir, "drift") });
            Process chronyd = Servers.Start("faketime", "'2001-02-03 04:05:06' chronyd -f " + conf + " -x -d -u root");
            try
            {
                DateTime start = new DateTime(2001, 2, 3, 4, 5, 6);
                DateTime time = DateTime.MinValue;
                // The query waits for its answer with no timeout, and chronyd needs a moment to start.
                for (int i = 0; i < 20 && time == DateTime.MinValue; i++)
                {
                    Task<DateTime> query = Task.Run(() => Common.GetNetworkTime("127.0.0.1"));
                    if (await Task.WhenAny(query, Task.Delay(3000, TestContext.Current.CancellationToken)) != query)
                        continue;
                    try
                    {
                        time = await query;
                    }
                    catch (SocketException)
                    {
                        await Task.Delay(250, TestContext.Current.CancellationToken);
                    }
                }
                Assert.InRange(time, start, start.AddMinutes(2));
            }
            finally
            {
                // faketime runs chronyd as its child, so chronyd is ended through its pidfile.
                if (File.Exists(pidfile))
                    Process.GetProcessById(int.Parse(File.ReadAllText(pidfile).Trim())).Kill();
                chronyd.WaitForExit(5000);
                Servers.Stop(chronyd);
            }
        }
    }
}

/*
 * Starts a local licence server process under mono and runs an add-in session whose settings point
 * the licence and update URLs at it. The test checks the panel's state at start and clicks the
 * check button once the start-up check has finished. It then waits for the refusal and for the
 * offered update version. The server is killed in a finally block so it does not outlive a failed
 * assertion.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Windows.Forms;
using BrareTro.Licensing;
using BrareTro.Panels.Home;
using Xunit;

namespace BrareTro.Tests
{
    public class LicenceTests
    {
        /// <summary>
        /// Climbs five folders up from the test assembly's location to reach the folder that holds
        /// the server executable and its version file.
        /// </summary>
        internal static string Repo
        {
            get { return Path.GetFullPath(Path.Combine(Path.GetDirectoryName(typeof(LicenceTests).Assembly.Location), "..", "..", "..", "..", "..")); }
        }

        /// <summary>The licence server stand-in on a free loopback port.</summary>
        private static Process StartServer(out int port)
        {
            // Binding to port 0 makes the OS choose a free loopback port, whose number is read
            // before the listener is stopped so the server can bind it.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Process server = Process.Start(new ProcessStartInfo("mono",
                "\"" + Path.Combine(Repo, "stubs/LicenceServer/bin/Debug/net48/LicenceServer.exe") + "\" --port " + port
                + " --version-file \"" + Path.Combine(Repo, "stubs/LicenceServer/latest.txt") + "\"")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            });
            // Reads one line of the server's output before returning, so the session starts only
            // after the server has written it.
            server.StandardOutput.ReadLine();
            return server;
        }

        [Fact]
        public void Overview_ShowsNoLicence_TheServerRefuses_AndTheUpdateIsOffered()
        {
            int port;
            using (Process server = StartServer(out port))
            {
                try
                {
                    string url = "http://127.0.0.1:" + port + "/";
                    // prepareSettings writes a [Licence] section before the session starts, with
                    // the licence endpoint at /licence and updates at /update on the same server.
                    using (AddInSession session = new AddInSession(prepareSettings: path => File.WriteAllLines(path,
                        new[] { "[Licence]", "ServerUrl=" + url + "licence", "UpdateUrl=" + url + "update" })))
                    {
                        LicencePanelUc panel = AddInSession.FindIn<LicencePanelUc>(session.Shell);
                        Label result = (Label)AddInSession.Named(panel, "labelCheckResult");
                        Assert.Equal(LicenceSeverity.Locked, LicenceGate.Current.Severity);
                        Assert.Null(LicenceGate.Current.Envelope);
                        Assert.Equal("-", AddInSession.Named(panel, "labelState").Text);
                        // The machine code must be INV- followed by three groups of four uppercase
                        // hex digits.
                        Assert.Matches("^INV-[0-9A-F]{4}-[0-9A-F]{4}-[0-9A-F]{4}$", AddInSession.Named(panel, "textMachineCode").Text);

                        Button check = (Button)AddInSession.Named(panel, "buttonCheck");
                        Assert.True(AddInSession.WaitFor(() => check.Enabled)); // the check made at the start is over
                        check.PerformClick();
                        Assert.True(AddInSession.WaitFor(() => result.Text == "This machine has no licence."), result.Text);
                        Assert.False(LicenceGate.Current.Usable);

                        // The update check runs on its own, so the test waits until it has
                        // finished and found a latest version before pressing the update button.
                        Assert.True(AddInSession.WaitFor(() => !UpdateCheck.Checking && UpdateCheck.Latest != null));
                        ((Button)AddInSession.Named(panel, "buttonUpdate")).PerformClick();
                        Assert.Equal("1.1.0", UpdateCheck.Latest.Display);
                        Assert.True(UpdateCheck.Available);
                        Assert.Contains("1.1.0 is available", AddInSession.Named(panel, "labelVersion").Text);
                    }
                }
                finally
                {
                    server.Kill();
                }
            }
        }
    }
}

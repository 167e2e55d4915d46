/*
 * Runs Program.Main end to end against the server stub, which runs under mono as a separate
 * process and approves only one user name. The approved user must exit with 0 and the other with
 * 1.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace ZaltaLia.Tests
{
    public class SignInTests
    {
        [Theory]
        [InlineData(@"CORP\alice", 0)]
        [InlineData(@"CORP\bob", 1)]
        public void ProgramSignsInOnlyAUserTheServerApproves(string qualifiedUserName, int exitCode)
        {
            // Port 0 gets a free port from the OS. The listener is stopped so the server process
            // can bind that port.
            var listener = UtilsTests.Listen();
            var address = UtilsTests.Address(listener);
            listener.Stop();

            var serverPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "NorraTorServer.exe");
            var server = Process.Start(new ProcessStartInfo("mono", string.Join(" ", serverPath, address, AuthenticationTests.Key, "alice"))
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            });
            try
            {
                // Reading the "Listening" line blocks until the server has started, before Main
                // sends its heartbeat.
                Assert.StartsWith("Listening", server.StandardOutput.ReadLine());
                // The address plus "ppm" is the stub's POST path. Disposing Settings deletes the
                // registry key again.
                using (new Settings("AuthenticatorBaseAddress", address + "ppm", "OrgAlias", "corp", "Base64Key", AuthenticationTests.Key))
                {
                    Assert.Equal(exitCode, Program.Main(new[] { qualifiedUserName }));
                }
            }
            finally
            {
                // The server loops forever, so it is killed in finally.
                server.Kill();
            }
        }
    }
}

/*
 * Tests a Telnet client against a local switch emulator that a shared fixture starts on a
 * background thread and waits for on port 23. The tests cover logging in, the Debug transcript,
 * failure messages, mode checks and the MAC address table report. One test also runs its own
 * minimal listener to check that a session ends when the switch stops replying.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace MidaVia.Tests
{
    /// <summary>
    /// Starts the switch stand-in on port 23 of 127.0.0.3 (binding port 23 needs root), with the
    /// sample table, user "admin" and password "private".
    /// </summary>
    public class SwitchFixture
    {
        public const string Address = "127.0.0.3";

        public SwitchFixture()
        {
            // Main takes the address, the table file copied beside the test binaries, the user and
            // the password. The thread is a background thread, so it does not keep the test
            // process alive once the tests finish.
            new Thread(() => Switch.Program.Main(new[] { Address, System.IO.Path.Combine(AppContext.BaseDirectory, "switch.txt"), "admin", "private" })) { IsBackground = true }.Start();

            // Polls up to 100 times, 100 ms apart, which allows roughly ten seconds for the
            // emulator to start listening.
            for (var wait = 0; wait < 100; wait++)
            {
                try
                {
                    // The probe connection is disposed at once, and the constructor returns on the
                    // first connect that succeeds.
                    using (new TcpClient(Address, 23))
                        return;
                }
                catch (SocketException)
                {
                    Thread.Sleep(100);
                }
            }
        }
    }

    /// <summary>
    /// xUnit builds one SwitchFixture before the first test of this class and shares it across all
    /// of them, so the emulator is started only once.
    /// </summary>
    public class TelnetTests : IClassFixture<SwitchFixture>
    {
        private const string Address = SwitchFixture.Address;

        [Fact]
        public void TestConnectionLogsIn()
        {
            Assert.Equal("MidaVia.NPx.Telnet connection succeeded.", new Telnet().TestConnection(Address, "admin", "private", 500, "Run"));
        }

        [Fact]
        public void TestConnectionDebugReturnsTheTranscript()
        {
            var transcript = new Telnet().TestConnection(Address, "admin", "private", 500, "Debug");

            Assert.Contains("1/1        Enabled", transcript);
            Assert.Contains("4/4        Enabled", transcript);
            // The Debug transcript must show the switch's output but must leave out the password
            // that was sent.
            Assert.DoesNotContain("private", transcript);
        }

        [Fact]
        public void TestConnectionFailsOnWrongPasswordOrNoListener()
        {
            Assert.Equal("MidaVia.NPx.Telnet connection failed.", new Telnet().TestConnection(Address, "admin", "wrong", 500, "Run"));
            Assert.Equal("MidaVia.NPx.Telnet connection failed.", new Telnet().TestConnection("127.0.0.2", "admin", "private", 500, "Run"));
        }

        [Fact]
        public async Task TestConnectionEndsWhenTheSwitchFallsSilent()
        {
            // A switch on 127.0.0.4 that logs anyone in, then sends part of a page and nothing more
            // until the next line comes.
            var listener = new TcpListener(IPAddress.Parse("127.0.0.4"), 23);
            listener.Start();
            new Thread(() =>
            {
                using (var client = listener.AcceptTcpClient())
                {
                    var stream = client.GetStream();
                    foreach (var text in new[] { "User:", "Password:", "\r\n(Hirschmann OCTOPUS) >", "\r\n1/1        Enabled\r\n--More-- or (q)uit" })
                    {
                        stream.Write(Encoding.ASCII.GetBytes(text));
                        // After sending each prompt, the thread reads up to a newline or the end
                        // of the stream, so every prompt waits for the client's reply line.
                        for (var input = 0; input != '\n' && input != -1;)
                            input = stream.ReadByte();
                    }
                }
            }) { IsBackground = true }.Start();

            var test = Task.Run(() => new Telnet().TestConnection("127.0.0.4", "admin", "private", 500, "Debug"));

            // WhenAny returns whichever task finishes first, so the check fails if the ten-second
            // delay wins.
            Assert.Same(test, await Task.WhenAny(test, Task.Delay(TimeSpan.FromSeconds(10))));
            Assert.Contains("1/1        Enabled", await test);
            listener.Stop();
        }

        [Fact]
        public void TestConnectionRejectsAnUnknownMode()
        {
            // An unknown mode returns this message instead of throwing.
            Assert.Equal("Unrecognized MidaVia.NPx.Telnet Mode: Use 'Run' or 'Debug'", new Telnet().TestConnection(Address, "admin", "private", 500, "Trace"));
        }

        [Fact]
        public void GetMacAddressTableReportsEachMacOnce()
        {
            var report = new Telnet().GetMacAddressTable(Address, "admin", "private", 500, "Run", new Network());
            var lines = report.Split("\r\n");

            // One line per MAC of the sample table, sorted, the switch's own MAC last.
            Assert.Equal(23, lines.Length);
            // The comparison is ordinal, so ordering follows raw character codes rather than
            // culture rules.
            Assert.Equal(lines, lines.OrderBy(line => line, StringComparer.Ordinal));
            Assert.Equal("Switch:  00:80:63:5e:01:40     10.1.10.254       Hirschma  #06160704   Richard Hirschmann GmbH>", lines[22]);
            // IP from the ARP reply, from src/MacIP.txt, and from neither.
            Assert.Equal("Port:03  00:0e:8c:a1:f6:02     10.1.10.31         Siemens  #10614274   Siemens AG", lines[2]);
            Assert.Equal("Port:01  00:10:5a:ca:66:da     10.1.10.21            3Com  #13264602   3Com Corporation", lines[0]);
            Assert.Equal("Port:03  00:0e:8c:a1:f6:03     ???.??.??.???      Siemens  #10614275   Siemens AG", lines[3]);
            // Slot 4, port 4 is port (4 - 1) * 4 + 4.
            Assert.StartsWith("Port:16  00:50:56:a7:0c:b9     10.1.10.141", lines[21]);
        }
    }
}

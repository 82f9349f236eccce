// Stand-in for the managed switch that src/Telnet.cs logs into on TCP port 23 (a device, which is
// not rebuilt here). Written from what Telnet.cs sends and expects: Telnet option offers, the
// User: and Password: prompts, the command prompt that ends every reply, the three SHOW commands
// it sends, paging at "--More-- or (q)uit", and logout. Its ports, MACs and IPs come from a table
// file: one row a line, port (slot/port, or a word such as cpu), MAC, IP or "-".
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Switch
{
    public static class Program
    {
        private const string CommandPrompt = "(Hirschmann OCTOPUS) >";
        private const int PageLines = 20;

        private const int Iac = 255;
        private const int Will = 251;
        private const int Dont = 254;
        private const int Echo = 1;
        private const int SuppressGoAhead = 3;

        /// <summary>
        /// Switch &lt;address&gt; &lt;table-file&gt; &lt;user&gt; &lt;password&gt;: serves port 23 of
        /// the address until the process ends.
        /// </summary>
        public static int Main(string[] args)
        {
            if (args.Length != 4)
            {
                Console.Error.WriteLine("usage: Switch <address> <table-file> <user> <password>");
                return 2;
            }

            var rows = File.ReadAllLines(args[1])
                .Select(line => line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries))
                .Where(fields => fields.Length == 3)
                .ToArray();

            var listener = new TcpListener(IPAddress.Parse(args[0]), 23);
            listener.Start();
            Console.WriteLine("Switch stand-in listening on {0}:23 with {1} table rows", args[0], rows.Length);

            while (true)
            {
                var client = listener.AcceptTcpClient();
                new Thread(() => Serve(client, rows, args[2], args[3])) { IsBackground = true }.Start();
            }
        }

        private static void Serve(TcpClient client, string[][] rows, string user, string password)
        {
            using (client)
            {
                var stream = client.GetStream();

                try
                {
                    stream.Write(new byte[] { Iac, Will, SuppressGoAhead, Iac, Will, Echo });

                    while (true)
                    {
                        Send(stream, "User:");
                        var givenUser = ReadLine(stream);
                        Send(stream, "Password:");
                        var givenPassword = ReadLine(stream);

                        if (givenPassword == null)
                            return;

                        if (givenUser == user && givenPassword == password)
                            break;

                        Send(stream, "\r\nLogin incorrect\r\n");
                    }

                    Send(stream, "\r\n" + CommandPrompt);

                    while (true)
                    {
                        var command = ReadLine(stream)?.Trim().ToUpperInvariant();

                        if (command == null || command == "LOGOUT")
                            return;

                        Reply(stream, command switch
                        {
                            "" => new string[0],
                            "SHOW PORT ALL" => new[] { "Interface  Admin    Phys Mode  Link" }
                                .Concat(rows.Select(row => row[0]).Where(port => port.Contains('/')).Distinct()
                                    .Select(port => string.Format("{0,-9}  Enabled  Auto       Up", port))),
                            "SHOW ARP SWITCH" => new[] { "MAC Address        IP Address" }
                                .Concat(rows.Where(row => row[2] != "-").Select(row => string.Format("{0}  {1}", row[1], row[2]))),
                            "SHOW MAC-ADDR-TABLE ALL" => new[] { "Interface  MAC Address        Status" }
                                .Concat(rows.Select(row => string.Format("{0,-9}  {1}  learned", row[0], row[1]))),
                            _ => new[] { "Error: Invalid command '" + command + "'" }
                        });
                    }
                }
                catch (IOException)
                {
                    // The client went away.
                }
            }
        }

        /// <summary>
        /// Sends the lines a page at a time, then the command prompt. After each full page it waits
        /// at "--More-- or (q)uit" for a key; q ends the reply early.
        /// </summary>
        private static void Reply(NetworkStream stream, System.Collections.Generic.IEnumerable<string> lines)
        {
            var page = new StringBuilder();
            var count = 0;

            foreach (var line in lines)
            {
                if (count++ == PageLines)
                {
                    Send(stream, page + "\r\n--More-- or (q)uit");
                    page.Clear();
                    count = 1;

                    var key = ReadData(stream);
                    if (key < 0 || key == 'q' || key == 'Q')
                        break;
                }

                page.Append("\r\n").Append(line);
            }

            Send(stream, page + "\r\n" + CommandPrompt);
        }

        private static void Send(NetworkStream stream, string text)
        {
            stream.Write(Encoding.ASCII.GetBytes(text));
        }

        /// <summary>
        /// A line of data up to LF, without CR; null when the client has gone.
        /// </summary>
        private static string ReadLine(NetworkStream stream)
        {
            var line = new StringBuilder();
            int data;

            while ((data = ReadData(stream)) != '\n')
            {
                if (data < 0)
                    return null;

                if (data != '\r')
                    line.Append((char)data);
            }

            return line.ToString();
        }

        /// <summary>
        /// The next data byte, or -1 at the end: Telnet commands (IAC and its verb, and the option
        /// of WILL, WONT, DO and DONT) are skipped, and IAC IAC is one data byte of 255.
        /// </summary>
        private static int ReadData(NetworkStream stream)
        {
            int data;

            while ((data = stream.ReadByte()) == Iac)
            {
                var verb = stream.ReadByte();

                if (verb == Iac)
                    return Iac;

                if (verb >= Will && verb <= Dont)
                    stream.ReadByte();
            }

            return data;
        }
    }
}

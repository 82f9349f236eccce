// The host's part: what the workbook's macros do with the library, one verb per call.
using System;
using System.Threading;

namespace MidaVia.Example
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            // With no arguments the verb is empty, which falls through to the usage text and exit
            // code 2.
            var verb = args.Length > 0 ? args[0] : string.Empty;
            var network = new Network();

            // Each case also needs an exact argument count, so a known verb with the wrong count
            // prints the usage text.
            switch (verb)
            {
                case "Version" when args.Length == 1:
                    Console.WriteLine(network.Version());
                    return 0;
                case "Read" when args.Length == 2:
                    // Read and Initialize get the same path, and Read returns before the workbook
                    // has been read.
                    network.Initialize(args[1]);
                    Console.WriteLine(network.Read(args[1]));
                    // Polls every 100 ms with no time limit until FileStatus reads "Completed" or
                    // starts with "Failed". Only then are the table's Items complete.
                    while (network.FileStatus != "Completed" && !network.FileStatus.StartsWith("Failed"))
                        Thread.Sleep(100);
                    Console.WriteLine(network.FileStatus);
                    Console.WriteLine(network.BackgroundStatus);
                    Console.WriteLine("Items: {0}", network.Items);
                    // Each row prints as worksheet, switch or port, and device type, each padded
                    // to 24 characters, followed by the IP address.
                    for (var index = 0; index < network.Items; index++)
                        Console.WriteLine("{0,-24}  {1,-24}  {2,-24}  {3}", network.Worksheet(index),
                            network.Switch(index), network.DeviceType(index), network.IPAddress(index));
                    return 0;
                case "DecodeMacAddress" when args.Length == 2:
                    Console.WriteLine(network.DecodeMacAddress(args[1]));
                    return 0;
                case "TranslateMacAddress" when args.Length == 2:
                    Console.WriteLine(network.TranslateMacAddress(args[1]));
                    return 0;
                case "TranslateIpAddress" when args.Length == 2:
                    Console.WriteLine(network.TranslateIpAddress(args[1]));
                    return 0;
                case "DecodeIpAddress" when args.Length == 2:
                    Console.WriteLine(network.DecodeIpAddress(args[1]));
                    return 0;
                case "Ping" when args.Length == 2:
                    Console.WriteLine(network.Ping(args[1]));
                    return 0;
                case "TestConnection" when args.Length == 6:
                    // The fifth argument is parsed as the timeout in milliseconds. A non-numeric
                    // value makes int.Parse throw instead of printing the usage text.
                    Console.WriteLine(new Telnet().TestConnection(args[1], args[2], args[3], int.Parse(args[4]), args[5]));
                    return 0;
                case "GetMacAddressTable" when args.Length == 6:
                    // This verb also gets the Network instance, unlike TestConnection.
                    Console.WriteLine(new Telnet().GetMacAddressTable(args[1], args[2], args[3], int.Parse(args[4]), args[5], network));
                    return 0;
                default:
                    Console.Error.WriteLine("usage: Example Version | Read <workbook> | DecodeMacAddress <mac> | TranslateMacAddress <mac>");
                    Console.Error.WriteLine("       | TranslateIpAddress <ip> | DecodeIpAddress <ip> | Ping <ip>");
                    Console.Error.WriteLine("       | TestConnection|GetMacAddressTable <switch-ip> <user> <password> <timeout-ms> <Run|Debug>");
                    return 2;
            }
        }
    }
}

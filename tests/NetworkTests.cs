/*
 * Runs Network end to end against workbooks that ClosedXML writes to temporary files. Read works
 * in the background, so the tests poll FileStatus or BackgroundStatus until it settles, then check
 * the table rows of worksheet, switch or port, device type and IP. Other tests cover the row
 * limit, a missing file and Abort. The MAC and IP lookups, Ping and Version answer at once.
 */
using System;
using System.IO;
using System.Threading;
using ClosedXML.Excel;
using Xunit;

namespace MidaVia.Tests
{
    public class NetworkTests
    {
        private static void WaitFor(Func<bool> done)
        {
            // Polls at most 300 times, 100 ms apart, which is about 30 seconds. The final assert
            // makes a timeout fail the test.
            for (var wait = 0; !done() && wait < 300; wait++)
                Thread.Sleep(100);

            Assert.True(done());
        }

        /// <summary>
        /// A skipped "Summary" sheet, then a parsed sheet: the "Switch" title row, a "Cell" row
        /// for its switch, two port rows and a row that is not a port.
        /// </summary>
        private static string WriteWorkbook()
        {
            // A GUID name keeps parallel tests from sharing a file.
            var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xlsx");

            using (var workbook = new XLWorkbook())
            {
                var summary = workbook.AddWorksheet("Summary");
                summary.Cell(1, 1).Value = "Switch";
                summary.Cell(2, 2).Value = "Port 9";

                var cell = workbook.AddWorksheet("Cell 1");
                string[][] rows =
                {
                    new[] { "Switch", "Port", "Description", "Hostname", "IP" },
                    new[] { "Cell", "", "Cell 1 switch", "SW-CELL-1", "10.1.10.254" },
                    new[] { "", "Port 1", "Press", "PRESS-1", "10.1.10.21" },
                    new[] { "", "Uplink", "Trunk", "CORE", "10.1.10.1" },
                    new[] { "", "Port 2", "IO rack", "IO-1", "10.1.10.41" },
                };

                for (var row = 0; row < rows.Length; row++)
                    for (var col = 0; col < rows[row].Length; col++)
                        if (rows[row][col].Length != 0)
                            cell.Cell(row + 1, col + 1).Value = rows[row][col];

                workbook.SaveAs(path);
            }

            return path;
        }

        [Fact]
        public void ReadListsSheetsSwitchesAndPorts()
        {
            var network = new Network();
            network.Initialize(WriteWorkbook());

            // FileName returns the path given to Initialize.
            network.Read(network.FileName);
            WaitFor(() => network.FileStatus == "Completed");

            // Row 0 is the header, and each sheet adds a row with its name. Only the parsed sheet
            // adds its switch, typed "Switch", and its two "Port" rows. The "Uplink" row and the
            // "Port 9" cell of Summary do not appear.
            string[][] expected =
            {
                new[] { "Worksheet", "Switch / Port", "Device Type", "IP Address" },
                new[] { "Summary", "", "", "" },
                new[] { "Cell 1", "", "", "" },
                new[] { "", "SW-CELL-1", "Switch", "10.1.10.254" },
                new[] { "", "Port 1", "PRESS-1", "10.1.10.21" },
                new[] { "", "Port 2", "IO-1", "10.1.10.41" },
            };

            Assert.Equal(expected.Length, network.Items);
            for (var index = 0; index < expected.Length; index++)
                Assert.Equal(expected[index], new[] { network.Worksheet(index), network.Switch(index), network.DeviceType(index), network.IPAddress(index) });

            WaitFor(() => network.BackgroundStatus == "MidaVia.NPx.Network thread was completed");

            // Initialize clears the table, so even index 1 reads back empty.
            network.Initialize("other.xlsx");
            Assert.Equal(0, network.Items);
            Assert.Equal("Initialized.", network.FileStatus);
            Assert.Equal(string.Empty, network.Worksheet(1));
        }

        [Fact]
        public void ReadKeepsTheRowsThatFitWhenTheSheetsHoldMore()
        {
            // Five sheets of 999 ports each: more rows than the table holds.
            var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xlsx");

            using (var workbook = new XLWorkbook())
            {
                for (var sheet = 1; sheet <= 5; sheet++)
                {
                    var cells = workbook.AddWorksheet("Cell " + sheet);
                    cells.Cell(1, 1).Value = "Switch";
                    cells.Cell(1, 2).Value = "Port";
                    cells.Cell(1, 3).Value = "Hostname";
                    cells.Cell(1, 4).Value = "IP";

                    for (var row = 2; row <= 1000; row++)
                    {
                        cells.Cell(row, 2).Value = "Port " + row;
                        cells.Cell(row, 3).Value = "IO-" + row;
                        cells.Cell(row, 4).Value = "10.1." + sheet + "." + row;
                    }
                }

                workbook.SaveAs(path);
            }

            var network = new Network();
            network.Read(path);
            WaitFor(() => network.BackgroundStatus.Contains("thread"));

            Assert.Equal("Completed", network.FileStatus);
            // The rows are capped at 4096, and FileStatus still reads "Completed". Each sheet adds
            // a name row and 999 port rows, so the fifth sheet's ports start at index 4002 with
            // "Port 2". Index 4095 is 93 rows further on, which is "Port 95".
            Assert.Equal(4096, network.Items);
            Assert.Equal("Port 95", network.Switch(4095));
        }

        [Fact]
        public void ReadOfMissingFileFails()
        {
            var network = new Network();

            network.Read(Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xlsx"));
            // A file that cannot be opened aborts the thread and leaves the table empty.
            WaitFor(() => network.BackgroundStatus == "MidaVia.NPx.Network thread aborted");

            Assert.StartsWith("Failed", network.FileStatus);
            Assert.Equal(0, network.Items);
        }

        [Fact]
        public void AbortCancelsARunningRead()
        {
            var network = new Network();
            Assert.Equal("Not Running", network.Abort());

            network.Read(WriteWorkbook());
            // The test relies on Abort running before the freshly started read finishes. Once the
            // thread has ended, Abort reports "Not Running" again.
            Assert.Equal("Cancelled", network.Abort());

            WaitFor(() => network.BackgroundStatus == "MidaVia.NPx.Network thread was cancelled");
            Assert.Equal("Not Running", network.Abort());
        }

        [Fact]
        public void DecodeMacAddressNamesTheMaker()
        {
            var network = new Network();

            // White space around the MAC is tolerated. An unknown maker or an empty MAC gives the
            // placeholder name, and the empty MAC gives a zero number.
            Assert.Equal("    3Com  #13264602   3Com Corporation", network.DecodeMacAddress(" 00:10:5a:ca:66:da "));
            Assert.Equal("  <????>  #04478310   <Unknown Manufacturer>", network.DecodeMacAddress("11:22:33:44:55:66"));
            Assert.Equal("  <????>  #00000000   <Unknown Manufacturer>", network.DecodeMacAddress(""));
            // A maker's name past 24 characters is cut to 23 and marked.
            Assert.EndsWith("Richard Hirschmann GmbH>", network.DecodeMacAddress("00:80:63:5e:01:40"));
        }

        [Fact]
        public void TranslateAndDecodeUseTheMacIpTable()
        {
            var network = new Network();

            Assert.Equal("10.1.10.31", network.TranslateMacAddress("00:0e:8c:a1:f6:02"));
            // A MAC that is not in the table gives a placeholder in the shape of an IP.
            Assert.Equal("???.??.??.???", network.TranslateMacAddress("00:0e:8c:a1:f6:03"));
            Assert.Equal("00:10:5a:ca:66:da", network.TranslateIpAddress("10.1.10.21"));
            Assert.Equal("??:??:??:??:??:??", network.TranslateIpAddress("10.9.9.9"));
            // 10.1.10.2 is not listed, though 10.1.10.21 starts with it.
            Assert.Equal("??:??:??:??:??:??", network.TranslateIpAddress("10.1.10.2"));
            Assert.Equal(" Siemens  #10614274   Siemens AG", network.DecodeIpAddress("10.1.10.31"));
            Assert.Equal("  <????>  #00000000   <Unknown Manufacturer>", network.DecodeIpAddress("10.9.9.9"));
        }

        [Fact]
        public void PingAndVersion()
        {
            var network = new Network();

            Assert.Equal("Connected", network.Ping("127.0.0.1"));
            Assert.Equal("1.0.0.0", network.Version());
        }
    }
}

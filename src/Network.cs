/*
 * Reads a workbook of switch and device tables on a worker thread through Excel automation, and
 * also answers MAC and IP lookups against two embedded text lists. The constructor loads both
 * lists and wires a BackgroundWorker. Read starts that worker, whose DoWork fills _dcdl with
 * worksheet, switch and device rows. BackgroundProgress and BackgroundStatus change as the scan
 * goes, but Items is set only when the scan ends, so callers poll these properties and then fetch
 * each row by index through Worksheet, Switch, DeviceType and IPAddress. DecodeIpAddress chains
 * TranslateIpAddress into DecodeMacAddress, and Ping reports one ICMP echo as text.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using Microsoft.Office.Interop.Excel;
using Application = Microsoft.Office.Interop.Excel.Application;
using Range = Microsoft.Office.Interop.Excel.Range;

namespace MidaVia
{
    /// <summary>
    /// Lets COM clients call the public members by early or late binding through an automatically
    /// generated dual interface.
    /// </summary>
    [ComVisible(true), ClassInterface(ClassInterfaceType.AutoDual)]

    public class Network : INetwork, IDisposable
    {
        /// <summary>
        /// Text for the caller to poll while a read runs. Progress is null until the first
        /// worksheet starts and then reads like "25%  (2 of 8)". Status moves from initialized to
        /// started, then names each worksheet, then finished.
        /// </summary>
        private string _backgroundProgress;
        private string _backgroundStatus;

        /// <summary>
        /// Count of rows filled in _dcdl. DoWork sets it when a scan ends, or to 0 if the scan
        /// throws, and leaves it unchanged on cancel. During a run it still holds the previous
        /// count.
        /// </summary>
        private int _dcdlItems;
        private string _dcdlFileName;
        private string _dcdlFileStatus;

        /// <summary>
        /// Only the first 1000 rows and first 8 columns of each worksheet's used range are scanned.
        /// The Port, Hostname and IP titles must lie within those 8 columns to be found.
        /// </summary>
        private const int MaximumRowsToScan = 1000;
        private const int MaximumColumnsToScan = 8;
        /// <summary>
        /// This cap is checked before each worksheet starts and before each cell is read, so rows
        /// past it are left out and the rows that fit are kept.
        /// </summary>
        private const int MaximumDcdlDevices = 4096;

        /// <summary>
        /// One output row of one of four kinds: the title row at index 0; a worksheet row with only
        /// Worksheet set; a switch row with DeviceType "Switch"; or a device row, where SwitchName
        /// holds the port text and DeviceType the device hostname. A cell failure instead puts
        /// "EXCEPTION:" in Worksheet and the message in SwitchName.
        /// </summary>
        private struct DcdlItem
        {
            public string Worksheet;
            public string SwitchName;
            public string DeviceType;
            public string IPAddress;
        }

        /// <summary>
        /// Allocated at full size up front so rows can be addressed by index. Slots never written
        /// keep null fields, which the accessors turn into empty strings.
        /// </summary>
        private DcdlItem[] _dcdl = new DcdlItem[MaximumDcdlDevices];

        private Mutex _propertyMutex = new Mutex();

        private readonly BackgroundWorker _backgroundWorker;

        public string ClassName
        {
            get { return typeof(Network).Name; }
        }

        public string FullClassName
        {
            get { return typeof(Network).FullName; }
        }

        public int Items
        {
            get { return _dcdlItems; }
        }

        public string FileName
        {
            get { return _dcdlFileName; }
        }

        public string FileStatus
        {
            get { return _dcdlFileStatus; }
        }

        public string BackgroundProgress
        {
            get { return _backgroundProgress; }
        }

        public string BackgroundStatus
        {
            get { return _backgroundStatus; }
        }

        public void Dispose()
        {
            if (_backgroundWorker != null)
                _backgroundWorker.Dispose();

            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Clears results for a new file without starting a read. A fresh array drops all earlier
        /// rows and Items goes to 0. The file name is only stored here; DoWork opens it later.
        /// </summary>
        public void Initialize(string dcdlFileName)
        {
            _dcdl = new DcdlItem[MaximumDcdlDevices];

            _dcdlFileName = dcdlFileName;
            _dcdlFileStatus = "Initialized.";

            _dcdlItems = 0;
        }

        public string Version()
        {
            return App.AssemblyVersion;
        }

        /// <summary>
        /// CancelAsync only asks the worker to stop. DoWork checks the request before each cell it
        /// reads, so "Cancelled" comes back before the scan has actually ended. Rows written so far
        /// stay in _dcdl, and Items keeps its earlier value.
        /// </summary>
        public string Abort()
        {
            if (_backgroundWorker.IsBusy)
            {
                _backgroundWorker.CancelAsync();
                return "Cancelled";
            }

            return "Not Running";
        }

        /// <summary>
        /// Returns "Starting..." at once while the scan runs on the worker thread; the caller polls
        /// FileStatus, BackgroundStatus and Items to learn when rows are ready. RunWorkerAsync
        /// throws InvalidOperationException if a read is still running. Earlier rows are not
        /// cleared here, so slots past the new Items count keep older values unless Initialize ran
        /// first.
        /// </summary>
        public string Read(string dcdlFile)
        {
            _dcdlFileName = dcdlFile;
            _dcdlFileStatus = "Starting...";
            _backgroundStatus = "MidaVia.NPx.Network background started";

            _backgroundWorker.RunWorkerAsync(dcdlFile);

            return _dcdlFileStatus;
        }

        /// <summary>
        /// Index 0 is the title row, and valid rows run from 0 to Items - 1. An index outside 0 to
        /// 4095 throws IndexOutOfRangeException, while an unwritten slot inside that range returns
        /// an empty string; the three accessors below follow the same rule.
        /// </summary>
        public string Worksheet(int dcdlIndex)
        {
            if (_dcdl[dcdlIndex].Worksheet == null)
                return string.Empty;

            return _dcdl[dcdlIndex].Worksheet;
        }

        public string Switch(int dcdlIndex)
        {
            if (_dcdl[dcdlIndex].SwitchName == null)
                return string.Empty;

            return _dcdl[dcdlIndex].SwitchName;
        }

        public string DeviceType(int dcdlIndex)
        {
            if (_dcdl[dcdlIndex].DeviceType == null)
                return string.Empty;

            return _dcdl[dcdlIndex].DeviceType;
        }

        public string IPAddress(int dcdlIndex)
        {
            if (_dcdl[dcdlIndex].IPAddress == null)
                return string.Empty;

            return _dcdl[dcdlIndex].IPAddress;
        }

        private const int PingTimeout = 20;
        private const string PingData = "MidaVia.NPx.Network.Ping()";

        /// <summary>
        /// Sends one echo with a 20 ms timeout and maps the reply status to text, with "Connected"
        /// on success. A reply that misses the timeout gives "Timed Out" rather than an exception.
        /// Ping.Send throws for inputs such as a null or unresolvable address, and that exception
        /// leaves this method.
        /// </summary>
        public string Ping(string ipAddress)
        {
            var pingResult = "Connected";

            using var ping = new Ping();

            var pingOptions = new PingOptions();
            // The payload is the ASCII bytes of PingData. Because DontFragment is set, a path that
            // cannot carry it unfragmented answers with PacketTooBig.
            var pingBuffer = Encoding.ASCII.GetBytes(PingData);

            pingOptions.DontFragment = true;

            var pingReply = ping.Send(ipAddress, PingTimeout, pingBuffer, pingOptions);
            var pingStatus = pingReply.Status;

            switch (pingStatus)
            {
                case IPStatus.Success:
                    break; // Already have "Connected", so break
                case IPStatus.DestinationNetworkUnreachable:
                    pingResult = "Destination Network Unreachable";
                    break;
                case IPStatus.DestinationHostUnreachable:
                    pingResult = "Destination Host Unreachable";
                    break;
                case IPStatus.DestinationProtocolUnreachable:
                    pingResult = "Destination Protocol Unreachable";
                    break;
                case IPStatus.DestinationPortUnreachable:
                    pingResult = "Destination Port Unreachable";
                    break;
                case IPStatus.NoResources:
                    pingResult = "No Resources";
                    break;
                case IPStatus.BadOption:
                    pingResult = "Bad Option";
                    break;
                case IPStatus.HardwareError:
                    pingResult = "Hardware Error";
                    break;
                case IPStatus.PacketTooBig:
                    pingResult = "Packet Too Big";
                    break;
                case IPStatus.TimedOut:
                    pingResult = "Timed Out";
                    break;
                case IPStatus.BadRoute:
                    pingResult = "Bad Route";
                    break;
                case IPStatus.TtlExpired:
                    pingResult = "Time-to-Live (TTL) Expired Transit";
                    break;
                case IPStatus.TtlReassemblyTimeExceeded:
                    pingResult = "Time-to-Live (TTL) Reassembly Time Exceeded";
                    break;
                case IPStatus.ParameterProblem:
                    pingResult = "Parameter Problem";
                    break;
                case IPStatus.SourceQuench:
                    pingResult = "Source Quench";
                    break;
                case IPStatus.BadDestination:
                    pingResult = "Bad Destination";
                    break;
                case IPStatus.DestinationUnreachable:
                    pingResult = "Destination Unreachable";
                    break;
                case IPStatus.TimeExceeded:
                    pingResult = "Time Exceeded";
                    break;
                case IPStatus.BadHeader:
                    pingResult = "Bad Header";
                    break;
                case IPStatus.UnrecognizedNextHeader:
                    pingResult = "Unrecognized Next Header";
                    break;
                case IPStatus.IcmpError:
                    pingResult = "Unrecognized Next Header";
                    break;
                case IPStatus.DestinationScopeMismatch:
                    pingResult = "Destination Scope Mismatch";
                    break;
                case IPStatus.Unknown:
                    pingResult = "Unknown error";
                    break;
                // Statuses not named above also come out as "Unknown error".
                default:
                    pingResult = "Unknown error";
                    break;
            }

            return pingResult;
        }

        /// <summary>
        /// Scratch builders used only while the constructor reads the resources; they are set to
        /// null afterwards, leaving the finished text in the readonly lists.
        /// </summary>
        private StringBuilder _ouiBuilder = new StringBuilder();
        private StringBuilder _ipBuilder = new StringBuilder();

        /// <summary>
        /// Each list is one string of lines, each ending in "\r\n", searched with ASCII.Find. A
        /// match's line is cut out by finding the next "\r" after the match.
        /// </summary>
        private readonly string _ouiList;
        private readonly string _ipList;

        /// <summary>
        /// Loads two embedded text resources into _ouiList and _ipList. The finally block then sets
        /// the default file fields and wires the worker's events, so Read and Abort work even if
        /// loading failed. A loading failure puts the exception text in _ouiList, which
        /// DecodeMacAddress then searches; if the first resource failed, _ipList stays null.
        /// </summary>
        public Network()
        {
            try
            {
                var assembly = Assembly.GetExecutingAssembly();

                // This adds added CR/LF at end, and removes leading & trailing space - Needed for lookups
                {
                    var resource = "MidaVia.NPx.MacOui.txt";

                    // GetManifestResourceStream returns null when no resource has that name. The
                    // StreamReader constructor then throws, and the catch below takes over.
                    using (var resourceStream = assembly.GetManifestResourceStream(resource))
                    {
                        using (var streamReader = new StreamReader(resourceStream))
                        {
                            while (!streamReader.EndOfStream)
                            {
                                _ouiBuilder.Append(ASCII.ReduceWhiteSpaceCRLF(streamReader.ReadLine()));
                                _ouiBuilder.Append("\r\n");
                            }
                        }
                    }

                    _ouiList = _ouiBuilder.ToString();
                    _ouiBuilder = null;
                }

                // This adds CR/LF at end
                {
                    var resource = "MidaVia.NPx.MacIP.txt";

                    using (var resourceStream = assembly.GetManifestResourceStream(resource))
                    {
                        using (var streamReader = new StreamReader(resourceStream))
                        {
                            while (!streamReader.EndOfStream)
                            {
                                _ipBuilder.Append(streamReader.ReadLine());
                                _ipBuilder.Append("\r\n");
                            }
                        }
                    }

                    _ipList = _ipBuilder.ToString();
                    _ipBuilder = null;
                }
            }
            catch (Exception e)
            {
                _ouiList = string.Format("Get OUI List failed, Exception: {0}", e);
            }
            finally
            {
                _dcdlFileName = "<No File>";
                _dcdlFileStatus = "<No Status>";
                _dcdlItems = 0;

                // Both flags are needed. ReportProgress throws InvalidOperationException unless
                // WorkerReportsProgress is true, and CancelAsync throws unless
                // WorkerSupportsCancellation is true.
                _backgroundWorker = new BackgroundWorker();

                _backgroundWorker.DoWork += (BackgroundWorker_DoWork);
                _backgroundWorker.ProgressChanged += (BackgroundWorker_ProgressChanged);
                _backgroundWorker.RunWorkerCompleted += (BackgroundWorker_RunWorkerCompleted);

                _backgroundWorker.WorkerReportsProgress = true;
                _backgroundWorker.WorkerSupportsCancellation = true;

                _backgroundStatus = "MidaVia.NPx.Network background initialized";
            }
        }

        /// <summary>
        /// After TrimEnds, an aa:bb:cc:dd:ee:ff text splits into its first eight characters
        /// "aa:bb:cc", the prefix looked up in _ouiList, and the eight from index 9, "dd:ee:ff".
        /// The latter loses its colons and is converted by ASCII.ToNumberRadix into the serial
        /// number. A match supplies the organization and manufacturer from the second and third
        /// space-separated items of the OUI line; with no match, placeholders are used, but the
        /// serial is still converted.
        /// </summary>
        public string DecodeMacAddress(string macAddress)
        {
            string macOrganization;
            string macManufacturer;
            string macSerialNumber;

            var serialNumber = 0;

            try
            {
                macOrganization = ASCII.Substring(ASCII.TrimEnds(macAddress), 0, 8);
                macSerialNumber = ASCII.Substring(ASCII.TrimEnds(macAddress), 9, 8);

                if (ASCII.Find(macOrganization, _ouiList, 0, false, out var foundIndex))
                {
                    ASCII.Find("\r", _ouiList, foundIndex, false, out var foundEndOfLine);

                    var ouiEntry = ASCII.Substring(_ouiList, foundIndex, foundEndOfLine - foundIndex);

                    macOrganization = ASCII.GetSpaceItem(ouiEntry, 2, false);
                    macManufacturer = ASCII.GetSpaceItem(ouiEntry, 3, true);
                    macSerialNumber = ASCII.CopyRemoveChar(macSerialNumber, ':');

                    serialNumber = ASCII.ToNumberRadix("^x" + macSerialNumber);
                }
                else
                {
                    macOrganization = "<????>";
                    macManufacturer = "<Unknown Manufacturer>";
                    macSerialNumber = ASCII.CopyRemoveChar(macSerialNumber, ':');

                    serialNumber = ASCII.ToNumberRadix("^x" + macSerialNumber);
                }
            }
            catch (Exception e)
            {
                macOrganization = "<????>";
                macManufacturer = string.Format("Decode Failed, Exception: {0}", e);
            }

            // A manufacturer longer than 24 characters is cut to its first 23 plus ">", so a
            // 30-character name prints as 24 characters. This also shortens exception text from
            // the catch, where serialNumber stays 0.
            if (macManufacturer.Length > 24)
                macManufacturer = ASCII.Substring(macManufacturer, 0, 23) + ">";

            // The organization is right-aligned in 8 columns, and the serial follows "#"
            // zero-padded to at least 8 digits, so 1234 prints as #00001234.
            return string.Format("{0,8}  #{1:00000000}   {2}", macOrganization, serialNumber, macManufacturer);
        }

        /// <summary>
        /// Looks up the MAC text as given, untrimmed, in _ipList. It returns the field that
        /// ASCII.ExtractFieldContaining picks with '.' and ' ' from the line text starting at the
        /// match. A miss returns "???.??.??.???", and an exception returns its full text.
        /// </summary>
        public string TranslateMacAddress(string macAddress)
        {
            string ipAddress;

            try
            {
                if (ASCII.Find(macAddress, _ipList, 0, false, out var foundIndex))
                {
                    ASCII.Find("\r", _ipList, foundIndex, false, out var foundEndOfLine);

                    var ipEntry = ASCII.Substring(_ipList, foundIndex, foundEndOfLine - foundIndex);

                    ipAddress = ASCII.ExtractFieldContaining('.', ' ', ipEntry, 0);
                }
                else
                {
                    ipAddress = "???.??.??.???";
                }
            }
            catch (Exception e)
            {
                ipAddress = string.Format("{0}", e);
            }

            return ipAddress;
        }

        /// <summary>
        /// Chains the two lookups: the IP's line in _ipList gives a MAC, which DecodeMacAddress
        /// turns into organization, serial and manufacturer. On a miss, the "??:??:??:??:??:??"
        /// placeholder goes through DecodeMacAddress like any other text.
        /// </summary>
        public string DecodeIpAddress(string ipAddress)
        {
            var macAddress = TranslateIpAddress(ipAddress);

            return DecodeMacAddress(macAddress);
        }

        /// <summary>
        /// The line is taken to start 17 characters before the match, the width of the
        /// "??:??:??:??:??:??" placeholder. The first space-separated field of that span is
        /// returned as the MAC. A miss gives the placeholder, and an exception gives its text.
        /// </summary>
        public string TranslateIpAddress(string ipAddress)
        {
            string macAddress;

            try
            {
                // The IP is matched as a whole field, with the spaces around it, so a listed IP that
                // only starts with it does not match.
                if (ASCII.Find(" " + ipAddress + " ", _ipList, 0, false, out var foundIndex))
                {
                    ASCII.Find("\r", _ipList, foundIndex, false, out var foundEndOfLine);

                    var ipEntry = ASCII.Substring(_ipList, foundIndex - 17, foundEndOfLine - (foundIndex - 17));

                    macAddress = ASCII.GetSpaceItem(ipEntry, 1, false);
                }
                else
                {
                    macAddress = "??:??:??:??:??:??";
                }
            }
            catch (Exception e)
            {
                macAddress = string.Format("{0}", e);
            }

            return macAddress;
        }

        /// <summary>
        /// Only the disposing path does any work. WaitOne blocks until no other thread holds the
        /// mutex; the mutex is then released and closed, and the field is set to null. An exception
        /// here is passed to App.Exception with the class name instead of being thrown.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                try
                {
                    if (App.HasValidHandle(_propertyMutex))
                    {
                        _propertyMutex.WaitOne();
                        _propertyMutex.ReleaseMutex();
                        _propertyMutex.Close();
                    }

                    _propertyMutex = null;
                }
                catch (Exception e)
                {
                    App.Exception(FullClassName, e);
                }
            }
        }

        /// <summary>
        /// Runs on the worker thread. It starts Excel, opens the file and writes a title row. For
        /// each worksheet it writes a marker row; unless the sheet is one of the named skip sheets,
        /// it scans cells left to right and top to bottom, turning section, title and data rows
        /// into switch and device rows. The finally block closes the workbook without saving and
        /// quits Excel on success, failure and cancel alike.
        /// </summary>
        private void BackgroundWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            Application excelApplication = null;
            Workbook excelWorkBook = null;
            Worksheet excelWorkSheet = null;
            Range excelRange = null;

            var progressPercentage = 0;

            try
            {
                // dcdlIndex is the next free row of _dcdl. headerIndex and switchIndex hold the
                // row numbers of the latest title row and section row, or -1 for none. These
                // indices and the pending switch and device values are declared once per workbook,
                // so they carry from one worksheet to the next, while the four column numbers are
                // reset for each worksheet.
                var dcdlIndex = 0;

                var headerIndex = -1;
                var switchIndex = -1;

                var portColumn = -1;
                var descriptionColumn = -1;
                var hostnameColumn = -1;
                var ipColumn = -1;

                var switchName = string.Empty;
                var switchIP = string.Empty;

                var portName = string.Empty;
                var equipmentDescription = string.Empty;
                var equipmentHostname = string.Empty;
                var equipmentIP = string.Empty;

                // Excel is started through COM by class id and cast to the interop Application
                // type. Where there is no COM the class id gives no type, and the Application
                // type that the build references is created instead.
                excelApplication = (Application)Activator.CreateInstance(
                       System.Type.GetTypeFromCLSID(new Guid("00024500-0000-0000-C000-000000000046")) ?? typeof(Application));

                if (excelApplication != null)
                {
                    // The third argument opens the file read-only, and the finally block closes it
                    // without saving.
                    excelWorkBook = excelApplication.Workbooks.Open(_dcdlFileName, 0, true, 5, string.Empty, string.Empty, true,
                        XlPlatform.xlWindows, "\t", false, false, 0, true, 1, 0);

                    var workSheetCount = excelWorkBook.Sheets.Count;

                    _dcdl[dcdlIndex].Worksheet = "Worksheet";
                    _dcdl[dcdlIndex].SwitchName = "Switch / Port";
                    _dcdl[dcdlIndex].DeviceType = "Device Type";
                    _dcdl[dcdlIndex].IPAddress = "IP Address";

                    dcdlIndex++;

                    _dcdlFileStatus = "Processing...";

                    // Excel sheet indexes start at 1. Progress is the integer percent of sheets
                    // started: sheet 3 of 8 gives 300 / 8 = 37, and the last sheet always gives
                    // 100.
                    for (var workIndex = 1; workIndex <= workSheetCount; ++workIndex)
                    {
                        // A full table stops the sheet loop. The column loop has the same check,
                        // so a sheet that fills the table ends its scan early.
                        if (dcdlIndex >= MaximumDcdlDevices)
                            break;

                        progressPercentage = (workIndex * 100) / workSheetCount;

                        excelWorkSheet = (Worksheet)excelWorkBook.Sheets[workIndex];

                        _backgroundStatus = string.Format("MidaVia.NPx.Network: {0}", excelWorkSheet.Name);
                        _backgroundProgress = string.Format("{0}%  ({1} of {2})", progressPercentage, workIndex, workSheetCount);
                        _backgroundWorker.ReportProgress(progressPercentage);

                        // Every worksheet, skipped or not, gets a marker row carrying only its
                        // name, ahead of any rows found on it.
                        _dcdl[dcdlIndex].Worksheet = excelWorkSheet.Name;
                        _dcdl[dcdlIndex].SwitchName = string.Empty;
                        _dcdl[dcdlIndex].DeviceType = string.Empty;
                        _dcdl[dcdlIndex].IPAddress = string.Empty;

                        dcdlIndex++;

                        var worksheetType = ASCII.TrimEnds(excelWorkSheet.Name);

                        // Names are compared after TrimEnds, so spaces around the tab name do not
                        // matter. The listed sheets get only their marker row.
                        switch (worksheetType)
                        {
                            case "Devices Connected to TC":
                            case "Tab Info":
                            case "Instructions":
                            case "Summary":
                            case "Revisions":
                            case "SwitchTemplates":
                                // Skip over untranslated worksheets
                                break;
                            default:
                                // Row and column counts come from the used range and are capped at
                                // 1000 and 8. excelRange is then reused for each single cell.
                                excelRange = excelWorkSheet.UsedRange;

                                var rowCount = excelRange.Rows.Count;
                                var colCount = excelRange.Columns.Count;

                                portColumn = -1;
                                descriptionColumn = -1;
                                hostnameColumn = -1;
                                ipColumn = -1;

                                for (var row = 1; row <= MaximumRowsToScan && row <= rowCount; ++row)
                                {
                                    for (var col = 1; col <= MaximumColumnsToScan && col <= colCount && dcdlIndex < MaximumDcdlDevices; col++)
                                    {
                                        // Returning here skips the Items and FileStatus updates
                                        // below, so FileStatus stays "Processing..." and Items
                                        // keeps its old value. The finally block still closes
                                        // Excel, and RunWorkerCompleted then sees Cancelled.
                                        if (_backgroundWorker.CancellationPending)
                                        {
                                            e.Cancel = true;
                                            _backgroundWorker.ReportProgress(progressPercentage);
                                            return;
                                        }

                                        excelRange = excelWorkSheet.Cells[row, col] as Range;

                                        // Empty cells are skipped entirely, so they neither set
                                        // nor clear any pending value.
                                        if (excelRange != null && excelRange.Value[Type.Missing] != null)
                                        {
                                            try
                                            {
                                                string excelValue = excelRange.Value[Type.Missing].ToString();

                                                // Column 1 classifies the row. "Switch" marks the
                                                // column-title row. A section name starts a new
                                                // switch: it clears the switch name and IP and marks
                                                // this row, so later cells on it supply them.
                                                if (col == 1)
                                                {
                                                    excelValue = ASCII.TrimEnds(excelValue);

                                                    switch (excelValue)
                                                    {
                                                        case "Switch":
                                                            // Found column title row
                                                            headerIndex = row;
                                                            break;
                                                        case "Zone":
                                                        case "Cell":
                                                        case "Cell Expanded":
                                                        case "Cell Direct":
                                                        case "System":
                                                        case "Controller":
                                                        case "Controller Expanded":
                                                        case "Controller Direct":
                                                        case "Wireless":
                                                            // Reset switch name and switch IP
                                                            switchName = string.Empty;
                                                            switchIP = string.Empty;
                                                            switchIndex = row;
                                                            break;
                                                        default:
                                                            break;
                                                    }
                                                }

                                                // On the title row, each recognized title records
                                                // its column. Finding "IP" breaks out of the column
                                                // loop, so titles to its right on that row are never
                                                // read.
                                                if (row == headerIndex)
                                                {
                                                    if (excelValue == "Port")
                                                        portColumn = col;

                                                    if (excelValue == "Description")
                                                        descriptionColumn = col;

                                                    if (excelValue == "Hostname")
                                                        hostnameColumn = col;

                                                    if (excelValue == "IP")
                                                    {
                                                        ipColumn = col;
                                                        break;
                                                    }
                                                }

                                                // Properties describing switch
                                                if (row == switchIndex)
                                                {
                                                    if (col == hostnameColumn)
                                                        switchName = excelValue;

                                                    if (col == ipColumn)
                                                        switchIP = excelValue;
                                                }

                                                // Get device properties
                                                if (row > switchIndex)
                                                {
                                                    if (col == portColumn)
                                                        portName = excelValue;

                                                    if (col == descriptionColumn)
                                                        equipmentDescription = excelValue;

                                                    if (col == hostnameColumn)
                                                        equipmentHostname = excelValue;

                                                    if (col == ipColumn)
                                                        equipmentIP = excelValue;
                                                }

                                                // Write switch entry
                                                if (switchIndex != -1 && switchName.Length != 0 && switchIP.Length != 0)
                                                {
                                                    _dcdl[dcdlIndex].Worksheet = string.Empty;
                                                    _dcdl[dcdlIndex].SwitchName = switchName;
                                                    _dcdl[dcdlIndex].DeviceType = "Switch";
                                                    _dcdl[dcdlIndex].IPAddress = switchIP;

                                                    dcdlIndex++;

                                                    switchIndex = -1;

                                                    switchName = string.Empty;
                                                    switchIP = string.Empty;

                                                    portName = string.Empty;
                                                    equipmentDescription = string.Empty;
                                                    equipmentHostname = string.Empty;
                                                    equipmentIP = string.Empty;
                                                }

                                                // A device row is written once port, hostname and IP
                                                // are all pending. The port text must contain "Port"
                                                // and not be exactly "Port": "Port 12" is kept,
                                                // while "Port" alone or text such as "Gi1/0/1"
                                                // clears the pending values. Pending values are not
                                                // cleared at the end of a row, so they carry down
                                                // until a full set is written or cleared.
                                                if (portName.Length != 0 &&
                                                    equipmentHostname.Length != 0 &&
                                                    equipmentIP.Length != 0)
                                                {
                                                    if (!ASCII.Find("Port", portName) || portName == "Port")
                                                    {
                                                        // Title leads or not a port
                                                        portName = string.Empty;
                                                        equipmentDescription = string.Empty;
                                                        equipmentHostname = string.Empty;
                                                        equipmentIP = string.Empty;
                                                    }
                                                    else
                                                    {
                                                        _dcdl[dcdlIndex].Worksheet = string.Empty;
                                                        _dcdl[dcdlIndex].SwitchName = portName;
                                                        _dcdl[dcdlIndex].DeviceType = equipmentHostname;
                                                        _dcdl[dcdlIndex].IPAddress = equipmentIP;

                                                        dcdlIndex++;

                                                        portName = string.Empty;
                                                        equipmentDescription = string.Empty;
                                                        equipmentHostname = string.Empty;
                                                        equipmentIP = string.Empty;
                                                    }
                                                }
                                            }
                                            catch (Exception cellException)
                                            {
                                                // A failure while handling one cell becomes an
                                                // exception row, and the scan moves on to the next
                                                // cell.
                                                _dcdl[dcdlIndex].Worksheet = "EXCEPTION:";
                                                _dcdl[dcdlIndex].SwitchName = cellException.Message;
                                                _dcdl[dcdlIndex].DeviceType = string.Empty;
                                                _dcdl[dcdlIndex].IPAddress = string.Empty;

                                                dcdlIndex++;
                                            }
                                        }
                                    }
                                }
                                break;
                        }
                    }

                    // Items counts every row written: the title row, one marker per worksheet, and
                    // all switch, device and exception rows. With 3 worksheets and nothing found,
                    // it is 4.
                    _dcdlItems = dcdlIndex;
                    _dcdlFileStatus = "Completed";
                }
                else
                {
                    _dcdlItems = dcdlIndex;
                    _dcdlFileStatus = "Failed - Excel Load failed";
                }
            }
            catch (Exception exception)
            {
                // Items drops to 0 and FileStatus carries the exception text. The finally block
                // still closes Excel, and rethrowing hands the exception to RunWorkerCompleted as
                // e.Error.
                _dcdlItems = 0;
                _dcdlFileStatus = string.Format("Failed, Exception: {0}", exception);
                throw;
            }
            finally
            {
                if (excelWorkBook != null)
                    excelWorkBook.Close(false);

                if (excelApplication != null)
                    excelApplication.Quit();
            }

            _backgroundStatus = "MidaVia.NPx.Network background finished";

            _backgroundWorker.ReportProgress(100);      // Provide a way to trigger "Completed"
        }

        /// <summary>
        /// Copies each reported percentage into Digital.IntBucket. Reports come at the start of
        /// each worksheet, once on cancel, and as 100 at the end of a normal run.
        /// </summary>
        private void BackgroundWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            Digital.IntBucket = e.ProgressPercentage;
        }

        /// <summary>
        /// Sets the final BackgroundStatus from how DoWork ended: cancelled when it returned with
        /// e.Cancel set, aborted when the catch rethrew, and completed otherwise. A cancel request
        /// that arrives after the last cell is read is never seen, so that run ends as completed.
        /// </summary>
        private void BackgroundWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Cancelled)
            {
                _backgroundStatus = "MidaVia.NPx.Network thread was cancelled";
            }
            else
            {
                if (e.Error != null)
                {
                    _backgroundStatus = "MidaVia.NPx.Network thread aborted";
                }
                else
                {
                    _backgroundStatus = "MidaVia.NPx.Network thread was completed";

                }
            }
        }
    }
}

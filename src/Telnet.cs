/*
 * Drives a Telnet command-line session on a Hirschmann OCTOPUS switch for COM callers. Each public
 * call opens a fresh Connection on port 23, logs in, sends CLI commands, reads their paged replies
 * until the command prompt returns, then logs out and disposes the socket. Connection handles the
 * raw TCP stream, answers Telnet option negotiation and paces reads by sleeping between polls. All
 * activity goes into the _session transcript, which is rebuilt at the start of each public call
 * and is returned instead of the short result when telnetMode is "Debug". GetMacAddressTable
 * combines ARP and MAC-table output with the Network instance passed in to build a sorted per-port
 * report.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Runtime.InteropServices;

using MidaVia;

namespace MidaVia
{
    /// <summary>
    /// AutoDual generates a COM class interface from the public members, so COM clients can call
    /// TestConnection, GetMacAddressTable and the properties directly.
    /// </summary>
    [ComVisible(true)]        // false: Excel Workbook can't see this library
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class Telnet : IDisposable
    {
        #region "Constants"
        /// <summary>
        /// Login expects these prompts in order, each searched for in all the text received so far;
        /// if one is missing, the login stops and the reason is written to the transcript.
        /// </summary>
        private const string UsernamePrompt = "User:";
        private const string PasswordPrompt = "Password:";
        /// <summary>
        /// Every command loop reads until this exact prompt text appears, so a switch with a
        /// different prompt keeps the loop paging for as long as it answers each page request.
        /// </summary>
        private const string CommandPrompt = "(Hirschmann OCTOPUS) >";
        #endregion

        #region "Fields/Members"

        /// <summary>
        /// Its three handlers are attached in the constructor; they are the only writers of
        /// _backgroundProgress and _backgroundStatus, which the Progress and BackgroundStatus
        /// properties expose.
        /// </summary>
        private readonly BackgroundWorker _backgroundWorker;

        private int _backgroundProgress;
        private string _backgroundStatus;

        /// <summary>
        /// Replaced by every Initialize call and disposed at the end of each public method, so a
        /// Connection never outlives the call that opened it.
        /// </summary>
        private Connection _telnetSession = null;
        /// <summary>
        /// Transcript of the current call; both public methods replace it with a new builder before
        /// connecting, and "Debug" mode returns it as the result.
        /// </summary>
        private StringBuilder _session = null;
        private bool _isDisposed = false;

        /// <summary>
        /// Guards the _isDisposed flag inside Dispose(bool); it is closed and set to null there.
        /// </summary>
        private Mutex _propertyMutex = new Mutex();

        #endregion

        #region "Constructors / Destructors"

        /// <summary>
        /// The transcript seeded here is replaced as soon as either public method runs.
        /// </summary>
        public Telnet()
        {
            // Listen to background worker messages
            //
            _session = new StringBuilder();
            _session.AppendLine("Initializing MidaVia.NPx.Telnet Session...");
            _session.AppendLine(" ");

            this._backgroundWorker = new BackgroundWorker();
            this._backgroundWorker.DoWork += new DoWorkEventHandler(this.BackgroundWorker_DoWork);
            this._backgroundWorker.ProgressChanged += new ProgressChangedEventHandler(this.BackgroundWorker_ProgressChanged);
            this._backgroundWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(this.BackgroundWorker_RunWorkerCompleted);
            this._backgroundWorker.WorkerReportsProgress = true;
            this._backgroundWorker.WorkerSupportsCancellation = true;
        }

        #endregion

        #region "IDisposable"

        /// <summary>
        /// The socket and the worker are released first; Dispose(true) then only sets the disposed
        /// flag under the mutex.
        /// </summary>
        public void Dispose()
        {
            _telnetSession?.Dispose();
            _backgroundWorker?.Dispose();

            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion

        #region "Properties"

        public static string ClassName
        {
            get
            {
                return typeof(Telnet).Name;
            }
        }
        public static string FullClassName
        {
            get
            {
                return typeof(Telnet).FullName;
            }
        }

        public int Progress
        {
            get
            {
                return _backgroundProgress;
            }
        }

        public string BackgroundStatus
        {
            get
            {
                return _backgroundStatus;
            }
        }

        #endregion

        #region "Methods"

        /// <summary>
        /// Connects, logs in, sends "SHOW PORT ALL" and reads the full paged reply into the
        /// transcript, then logs out. The mode is checked only after the session has run, so an
        /// unrecognized telnetMode still opens and closes a connection.
        /// </summary>
        public string TestConnection(string switchIpAddress, string username, string password, int timeout, string telnetMode)
        {
            // Do work on Hirschmann OCTOPUS Switch
            //
            StringBuilder response = new StringBuilder();

            // Parse and save response
            //
            _session = new StringBuilder();
            _session.AppendLine(string.Format("--------- Start of MidaVia.NPx.Telnet TEST Session on IP: {0}", switchIpAddress));
            _session.AppendLine(" ");
            // Initialize records failures in the transcript rather than throwing. If the
            // Connection constructor throws, _telnetSession keeps its earlier value, which may be
            // null or a disposed socket; both read as offline below.
            Initialize(switchIpAddress, username, password, timeout);

            string result;
            // Online is true only when the socket is connected and Login succeeded; the
            // null-conditional compared with true treats a missing Connection as offline.
            if (this._telnetSession?.Online == true)
            {
                // Send command, parse response
                _telnetSession.Write("SHOW PORT ALL");
                // A reply that spans several pages is read page by page; each space sent asks the
                // switch for the next page, until the command prompt shows up in the text gathered
                // so far, or until a read brings nothing, when the switch has stopped sending.
                while (true)
                {
                    string text = _telnetSession.Read();
                    if (string.IsNullOrEmpty(text))
                        break;

                    response.Append(ASCII.MakePrintable(text));
                    if (ASCII.Find(Telnet.CommandPrompt, response.ToString()) == true)
                        break;

                    _telnetSession.Response(" "); // NO PAGING
                }

                // The logout command is written before the socket is disposed, so the switch ends
                // the CLI session instead of seeing only a dropped connection.
                _telnetSession.Write("logout");
                _telnetSession?.Dispose();

                _session.AppendLine(response.ToString());

                _session.AppendLine(" ");
                _session.AppendLine(string.Format("End of MidaVia.NPx.Telnet TEST Session on IP: {0}",switchIpAddress));

                result = "MidaVia.NPx.Telnet connection succeeded.";
            }
            else
            {
                _session.AppendLine(" ");
                // The password is masked with asterisks in the transcript, while the username and
                // timeout are written as given.
                _session.AppendLine(string.Format("TELNET login failed, with Username:{0}, Password:{1}, Timeout:{2}",
                    username, "********", timeout));
                _session.AppendLine(" ");
                _session.AppendLine(string.Format("--------- End of MidaVia.NPx.Telnet TEST Session on IP: {0}", switchIpAddress));
                _telnetSession?.Dispose();

                result = "MidaVia.NPx.Telnet connection failed.";
            }

            // Mode matching is exact and case-sensitive, so "run" or "debug" fall through to the
            // default message.
            switch (telnetMode)
            {
                case "Run":
                    {
                        return result;
                    }
                case "Debug":
                    {
                        return _session.ToString();
                    }
                default:
                    {
                        return "Unrecognized MidaVia.NPx.Telnet Mode: Use 'Run' or 'Debug'";
                    }

            }

        }

        /// <summary>
        /// Reads the ARP table once, then reads the MAC address table eight times with 2-second
        /// pauses, so one call takes at least 16 seconds plus the read delays. It then parses every
        /// MAC line into one report line per distinct address, with port number, IP address and the
        /// network.DecodeMacAddress text.
        /// </summary>
        public string GetMacAddressTable(string switchIpAddress, string username, string password, int timeout, string telnetMode, Network network)
        {
            //        1  2  3  4  5  6  7  8  9 10 11 12  13  14  15  16  17  18  19  20  21  22  23  24  25  26
            // 1/1   up   up 100f full 0081.1e2c.c9c8   10   Auto   OFF   Yes   No   Enabled Disabled   Disable
            // 1/2 down   up 100f full 0081.1e2c.c9c8   10   Auto   OFF   Yes   No   Enabled  Disabled   Disable    Enabled
            // 1/16   up   up 100f full 0081.1e2c.c9c8   10   Auto   OFF   Yes   No   Enabled  Disabled   Disable    Enabled

            StringBuilder response;
            // Concatenation of all eight MAC-table replies; the same address normally appears once
            // per pass.
            StringBuilder macTable = new StringBuilder();
            // Raw "SHOW ARP SWITCH" reply; searched for each MAC to find its IP address.
            StringBuilder arpTable = new StringBuilder();
            StringBuilder macReport = new StringBuilder();

            try
            {
                // Do work on Hirschmann OCTOPUS Switch
                //
                // Parse and save response
                //
                _session = new StringBuilder();
                _session.AppendLine(string.Format("--------- Start of MidaVia.NPx.Telnet GET-MAC-ADDR Session on IP: {0}", switchIpAddress));
                _session.AppendLine(" ");
                Initialize(switchIpAddress, username, password, timeout);

                if (_telnetSession?.Online == true)
                {
                    response = new StringBuilder();
                    _telnetSession.Write("SHOW ARP SWITCH");
                    while (true)
                    {
                        string text = _telnetSession.Read();
                        if (string.IsNullOrEmpty(text))
                            break;

                        response.Append(ASCII.MakePrintable(text));
                        if (ASCII.Find(Telnet.CommandPrompt, response.ToString()) == true)
                            break;

                        _telnetSession.Response(" "); // NO PAGING
                    }

                    // Parse ARP table for IP address
                    arpTable.Append(response.ToString());

                    // Send command, parse response - split over 8 attempts
                    for (int i = 0; i < 8; i++)
                    {
                        response = new StringBuilder();
                        _telnetSession.Write("SHOW MAC-ADDR-TABLE ALL");
                        while (true)
                        {
                            string text = _telnetSession.Read();
                            if (string.IsNullOrEmpty(text))
                                break;

                            response.Append(ASCII.MakePrintable(text));
                            if (ASCII.Find(Telnet.CommandPrompt, response.ToString()) == true)
                                break;

                            _telnetSession.Response(" "); // NO PAGING
                        }

                        macTable.Append(response.ToString());

                        // The pause also follows the last pass, just before logout.
                        System.Threading.Thread.Sleep(2000);
                    }

                    _telnetSession.Write("logout");
                    _telnetSession?.Dispose();

                    _session.AppendLine(arpTable.ToString());
                    _session.AppendLine(" ");

                    _session.AppendLine(macTable.ToString());
                    _session.AppendLine(" ");
                    _session.AppendLine(string.Format("End of MidaVia.NPx.Telnet GET-MAC-ADDR Session on IP: {0}", switchIpAddress));

                    // Parse MAC address
                    //
                    // Hirshmann MAC Address Sample
                    //      1/5  00:10:5a:ca:66:da  learned
                    //      1/6  00:10:5a:c9:2f:5d  learned
                    //      1/8  00:10:5a:c9:2f:78  learned
                    //      1/7  00:10:5a:a1:f6:02  learned
                    //      1/7  00:10:5a:a1:f6:01  learned
                    //      1/7  00:10:5a:c8:96:1c  learned
                    //      1/1  00:10:5a:c9:2f:5a  management learned

                    string mac = macTable.ToString();
                    // Capacity is sized to the raw table text, which the report cannot exceed by
                    // much since it holds one shortened line per distinct address.
                    macReport = new StringBuilder(mac.Length);
                    int position = 0;
                    int port = 0;
                    string macAddress = "";
                    string portAddress = "";
                    string ipAddress = "";
                    bool firstLine = true;
                    while (position < mac.Length)
                    {
                        // Each line is parsed once, starting either at the first character or just
                        // after a '\n'. position is advanced here, so a "continue" in this branch
                        // cannot get stuck in a loop.
                        if (firstLine || mac[position++] == '\n')
                        {
                            firstLine = false;

                            // The field containing ':' is taken as the MAC address and the field
                            // containing '/' as the slot/port, both searched from the start of the
                            // current line.
                            macAddress = ASCII.ExtractFieldContaining(':', ' ', mac, position);
                            portAddress = ASCII.ExtractFieldContaining('/', ' ', mac, position);

                            // Lines that yield no MAC field, such as headers, the echoed command
                            // and the prompt, produce no report line.
                            if (macAddress.Length == 0)
                                continue;

                            // Slot and port are read as one digit each and mapped to a port number
                            // as (slot - 1) * 4 + port, e.g. "1/5" gives 0 * 4 + 5 = 5 and "2/3"
                            // gives 1 * 4 + 3 = 7. When the second character is not '/', the port
                            // is 0.
                            if (ASCII.Substring(portAddress, 1, 1) == "/")
                                port = (ASCII.ToNumber(ASCII.Substring(portAddress, 0, 1)) - 1) * 4 +
                                        ASCII.ToNumber(ASCII.Substring(portAddress, 2, 1));
                            else
                                port = 0;

                            int macIndex;
                            // On a hit, macIndex is where the MAC was found in the ARP text, and
                            // the IP is the next field containing '.' from there; otherwise the
                            // Network instance is asked to translate the MAC.
                            if (ASCII.Find(macAddress, arpTable.ToString(), 0, true, out macIndex))
                            {
                                // 10.1.10.100/16  0050.56a7.0cb9  VLAN10  Gi.1.5          3


                                // This is a switch inside an OCTOPUS.  That is a SWITCH but not an IP end device.
                                //
                                // Port:04  9cb6.d09e.f83d  10.0.222.130    - Management
                                // Port:00  a403.883c.97ec  N/A             - Management - no IP address, still belongs to this switch.  IP address is in a different VLAN.
                                // Switch:  ab57.51300.a7b  N/A             - This is the standalone SWITCH just connected to this port. 

                                ipAddress = ASCII.ExtractFieldContaining('.', ' ', arpTable.ToString(), macIndex);
                            }
                            else
                            {
                                ipAddress = network.TranslateMacAddress(macAddress);
                            }

                            // Don't repeat peer devices
                            //
                            if (ASCII.Find(macAddress, macReport.ToString()))
                                continue;

                            // Port 0 lines are labelled "Switch:"; other ports are zero-padded to
                            // two digits, e.g. "Port:05", with the MAC left-aligned in 20 columns
                            // and the IP in 16.
                            if (port == 0)
                                macReport.AppendLine(string.Format("Switch:  {0,-20}  {1,-16}  {2}",
                                                            macAddress, ipAddress,
                                                            network.DecodeMacAddress(macAddress)));
                            else
                                macReport.AppendLine(string.Format("Port:{0:00}  {1,-20}  {2,-16}  {3}",
                                                            port, macAddress, ipAddress,
                                                            network.DecodeMacAddress(macAddress)));
                        }
                    }
                }
                else
                {
                    _session.AppendLine(" ");
                    _session.AppendLine(string.Format("TELNET login failed, with Username:{0}, Password:{1}, Timeout:{2}",
                        username, "********", timeout));
                    _session.AppendLine(" ");
                    _session.AppendLine(string.Format("--------- End of MidaVia.NPx.Telnet GET-MAC-ADDR Session on IP: {0}", switchIpAddress));
                    _telnetSession?.Dispose();
                }

            }
            catch (Exception ex)
            {
                // The original exception is wrapped as text, so callers get only its string form
                // and not a typed inner exception. The connection is closed first.
                _telnetSession?.Dispose();
                // Whatever happened in the try block, including a failed Login, ends here after
                // the socket is disposed.
                throw new Exception(string.Format("Telnet.GetMacAddressTable(): Exception={0}\r\n", ex));
            }

            switch (telnetMode)
            {
                case "Run":
                    {
                        // The report lines were written with AppendLine, which uses
                        // Environment.NewLine; splitting on that separator and removing empty
                        // entries drops the trailing blank line.
                        List<string> linesList = new List<string>(macReport.ToString().Split(new string[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries));
                        // The zero-padded port numbers make text order match numeric order for
                        // ports up to 99, and "Port:" lines sort ahead of "Switch:" lines.
                        linesList.Sort();

                        // The result is joined with "\r\n" whatever the platform newline is.
                        return string.Join("\r\n", linesList);
                    }
                case "Debug":
                    {
                        return _session.ToString();
                    }
                default:
                    {
                        return "Unrecognized MidaVia.NPx.Telnet Mode: Use 'Run' or 'Debug'";
                    }
            }
        }

        #endregion

        #region "IDisposable"
        /// <summary>
        /// Runs only once per instance: after _isDisposed is set under the mutex, the mutex is
        /// closed and dropped, and errors go to App.Exception instead of being thrown to the
        /// caller.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing && !this._isDisposed)
            {
                try
                {
                    if (App.HasValidHandle(this._propertyMutex))
                    {
                        this._propertyMutex.WaitOne();

                        this._isDisposed = true;

                        this._propertyMutex.ReleaseMutex();
                        this._propertyMutex.Close();
                    }

                    this._propertyMutex = null;
                }
                catch (Exception ex)
                {
                    App.Exception(FullClassName, ex);
                }
            }
        }
        #endregion

        #region "Private Methods"

        /// <summary>
        /// Opens a Telnet connection on port 23 and logs in, appending one status line to the
        /// transcript in every case, including exceptions, because that append sits in the finally
        /// block.
        /// </summary>
        private string Initialize(string switchIpAddress, string username, string password, int timeout)
        {
            string result = string.Empty;
            try
            {
                // The TcpClient constructor connects synchronously; an unreachable host throws
                // here and is caught below.
                _telnetSession = new Connection(switchIpAddress, 23);
                if (_telnetSession.IsConnected == true)
                {
                    // Login passes the transcript through, so the prompt exchange is recorded
                    // before this status line.
                    if (_telnetSession.Login(username, password, timeout, _session) == true)
                        result = string.Format("Telnet.Intialize(): Connected to {0}\r\n\n\n", switchIpAddress);
                    else
                        result = string.Format("Telnet.Intialize(): LOGIN failed on {0}\r\n\r\n", switchIpAddress);
                }
                else
                {
                    result = string.Format("Telnet.Intialize(): SOCKET Connection failed on {0}\r\n\r\n", switchIpAddress);
                }
            }
            catch (Exception ex)
            {
                result = string.Format("Telnet.Intialize(): Exception={0}\r\n\r\n", ex);
            }
            finally
            {
                _session.Append(result);
            }

            return _session.ToString();
        }

        /// <summary>
        /// Do our delicate background task
        /// </summary>
        private void BackgroundWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            // Runs 100 steps of one second each, reporting the step number as the percentage;
            // cancellation is checked after each report, so it takes effect within about a second.
            for (int i = 0; i < 100; i++)
            {
                System.Threading.Thread.Sleep(1000);

                this._backgroundWorker.ReportProgress(i);
                if (this._backgroundWorker.CancellationPending)
                {
                    e.Cancel = true;
                    this._backgroundWorker.ReportProgress(i);
                    return;
                }
            }

            this._backgroundWorker.ReportProgress(100);
        }

        /// <summary>
        /// Raised on the thread that started the worker when that thread has a synchronization
        /// context; otherwise it runs on a pool thread.
        /// </summary>
        private void BackgroundWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            _backgroundProgress = e.ProgressPercentage;
        }

        /// <summary>
        /// Cancellation is checked before Error, so a cancelled run reports "cancelled" even if an
        /// error was also recorded.
        /// </summary>
        private void BackgroundWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Cancelled == true)
            {
                _backgroundStatus = "MidaVia.NPx.Telnet thread was cancelled";
            }
            else if (e.Error != null)
            {
                _backgroundStatus = "MidaVia.NPx.Telnet thread aborted";
            }
            else
            {
                _backgroundStatus = "MidaVia.NPx.Telnet thread was completed";
            }
        }

        #endregion

        // This code connects to a generic Telnet CLI
        //
        #region "Connection Class"
        public class Connection : IDisposable
        {
            readonly TcpClient _tcpSocket;
            bool _loggedIn;
            /// <summary>
            /// Milliseconds Read sleeps after each parse; Login swaps in the caller's timeout while
            /// it runs and puts this value back in its finally block.
            /// </summary>
            int _timeout = 100; // Set in Telnet.Login()
            bool _isDisposed = false;

            Mutex _propertyMutex = new Mutex();

            #region "Constructors / Destructors"

            public Connection(string hostname, int port)
            {
                _tcpSocket = new TcpClient(hostname, port);
            }
            #endregion

            #region "IDisposable"

            public void Dispose()
            {
                _tcpSocket?.Dispose();

                Dispose(true);
                GC.SuppressFinalize(this);
            }

            #endregion

            #region "Properties"

            public static string ClassName
            {
                get
                {
                    return typeof(Connection).Name;
                }
            }
            public static string FullClassName
            {
                get
                {
                    return typeof(Connection).FullName;
                }
            }

            public bool Online
            {
                get
                {
                    // Connected reflects the last socket operation, so a peer that closed the
                    // socket may still read as online until the next read or write.
                    return _tcpSocket.Connected && _loggedIn;
                }
            }
            public bool IsConnected
            {
                get
                {
                    return _tcpSocket.Connected;
                }
            }
            #endregion

            #region "Methods"
            /// <summary>
            /// Reads the banner, then sends the username and password, each time checking that the
            /// next expected prompt has appeared. The response accumulates, so each check searches
            /// everything received so far, and each transcript entry repeats the earlier text. The
            /// finally block records the result in _loggedIn and restores _timeout even when an
            /// exception is rethrown.
            /// </summary>
            public bool Login(string username, string password, int timeout, StringBuilder session)
            {
                int previousTimeout = _timeout;                
                bool loggedIn = false;
                try
                {
                    // Read uses this value as its sleep between polls, so a larger timeout gives a
                    // slow switch more time to send each prompt.
                    _timeout = timeout;                                    // This is a Telnet Class Property

                    string response = Read();
                    session.AppendLine(ASCII.MakePrintable(response));
                    if (ASCII.Find(UsernamePrompt, response) == false)
                    {
                        loggedIn = false;
                        session.AppendLine(string.Format("Telnet.Connection(): Failed to connect, no USERNAME prompt, expected '{0}'.", UsernamePrompt));
                    }
                    else
                    {
                        Write(username);
                        response = response + Read();
                        session.AppendLine(ASCII.MakePrintable(response));
                        if (ASCII.Find(PasswordPrompt, response) == false)
                        {
                            loggedIn = false;
                            session.AppendLine(string.Format("Telnet.Connection(): Failed to connect, no PASSWORD prompt, expected '{0}'.", PasswordPrompt));
                        }
                        else
                        {
                            Write(password);
                            response = response + Read();
                            session.AppendLine(ASCII.MakePrintable(response));
                            if (ASCII.Find(CommandPrompt, response) == false)
                            {
                                loggedIn = false;
                                session.AppendLine(string.Format("Telnet.Connection(): Failed to connect, no COMMAND prompt, expected '{0}'.", CommandPrompt));
                            }
                            else
                            {
                                loggedIn = true;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    loggedIn = false;
                    throw new Exception(string.Format("Telnet.Intialize(): Exception={0}\r\n", ex));
                }
                finally
                {
                    _loggedIn = loggedIn;
                    _timeout = previousTimeout;
                }
                return loggedIn;
            }
            /// <summary>
            /// A bare "\n" ends every command line.
            /// </summary>
            public void Write(string command)
            {
                WriteBytes(command + "\n");
            }
            /// <summary>
            /// Sends the text with no line ending, which is what the page loops rely on when they
            /// send a single space.
            /// </summary>
            public void Response(string response)
            {
                WriteBytes(response);
            }
            /// <summary>
            /// Parses whatever bytes are waiting, sleeps _timeout, and repeats while more bytes
            /// have arrived. With a 100 ms timeout, each call takes at least 100 ms. It returns an
            /// empty string if nothing arrived and null if the socket is not connected; the page
            /// loops in Telnet stop on either.
            /// </summary>
            public string Read()
            {
                if (_tcpSocket.Connected)
                {
                    StringBuilder response = new StringBuilder();
                    do
                    {
                        Parse(response);
                        System.Threading.Thread.Sleep(_timeout);

                    } while (_tcpSocket.Available > 0);

                    return response.ToString();
                }
                return null;
            }
            #endregion

            #region "IDisposable"
            protected virtual void Dispose(bool disposing)
            {
                if (disposing && !this._isDisposed)
                {
                    try
                    {
                        if (App.HasValidHandle(this._propertyMutex))
                        {
                            this._propertyMutex.WaitOne();

                            this._isDisposed = true;

                            this._propertyMutex.ReleaseMutex();
                            this._propertyMutex.Close();
                        }

                        this._propertyMutex = null;
                    }
                    catch (Exception ex)
                    {
                        App.Exception(FullClassName, ex);
                    }
                }
            }
            #endregion

            #region "Private Methods"
            /// <summary>
            /// When the socket is not connected, nothing is sent and no error is raised.
            /// </summary>
            void WriteBytes(string text)
            {
                if (_tcpSocket.Connected)
                {
                    // Prepare command: byte 255 (IAC) is doubled to send it as data, and Latin-1 keeps
                    // it one byte
                    var data = Encoding.Latin1.GetBytes(text.Replace("\u00FF", "\u00FF\u00FF"));
                    _tcpSocket.GetStream().Write(data, 0, data.Length);
                }
            }
            /// <summary>
            /// Consumes every byte currently available, strips Telnet command sequences out of the
            /// data and answers option negotiation inline on the same stream.
            /// </summary>
            void Parse(StringBuilder response)
            {
                // Listen until stream empties
                while (_tcpSocket.Available > 0)
                {
                    // ReadByte blocks until a byte arrives, and returns -1 only at end of stream.
                    int input = _tcpSocket.GetStream().ReadByte();
                    if (input == -1) continue; // Try stream once more, I _think_ this code is unreachable...
                    switch ((Verbs)input)
                    {
                        case Verbs.IAC:
                            // Interpret as command
                            int inputverb = _tcpSocket.GetStream().ReadByte();
                            if (inputverb == -1) break; // Try stream once more, I _think_ this code is unreachable...
                            // Command bytes after IAC other than those listed are dropped with no
                            // reply and add nothing to the response.
                            switch ((Verbs)inputverb)
                            {
                                case Verbs.IAC:
                                    // literal IAC = 255 escaped
                                    response.Append((char)inputverb);
                                    break;
                                case Verbs.DO:
                                case Verbs.DONT:
                                case Verbs.WILL:
                                case Verbs.WONT:
                                    // reply to all options with a refusal, unless it is SGA (suppress go ahead)
                                    int inputoption = _tcpSocket.GetStream().ReadByte();
                                    if (inputoption == -1) break; // Try stream once more, I _think_ this code is unreachable...
                                    // The reply is IAC, then a verb, then the same option byte.
                                    // For SGA, DO gets WILL and any other verb gets DO. For every
                                    // other option, DO gets WONT and WILL, WONT or DONT get DONT,
                                    // e.g. IAC WILL 1 is answered IAC DONT 1.
                                    _tcpSocket.GetStream().WriteByte((byte)Verbs.IAC);
                                    if (inputoption == (int)Options.SGA)
                                        _tcpSocket.GetStream().WriteByte(inputverb == (int)Verbs.DO ? (byte)Verbs.WILL : (byte)Verbs.DO);
                                    else
                                        _tcpSocket.GetStream().WriteByte(inputverb == (int)Verbs.DO ? (byte)Verbs.WONT : (byte)Verbs.DONT);
                                    _tcpSocket.GetStream().WriteByte((byte)inputoption);
                                    break;
                            }
                            break;
                        default:
                            // Each data byte becomes one char with the same code, matching the
                            // Latin-1 encoding used when writing.
                            response.Append((char)input);
                            break;
                    }
                }
            }

            // Verbs and Options
            private enum Verbs
            {
                /// <summary>
                /// Standard Telnet command byte values; IAC marks the start of a command sequence
                /// in the data stream.
                /// </summary>
                WILL = 251,
                WONT = 252,
                DO = 253,
                DONT = 254,
                IAC = 255
            }
            private enum Options
            {
                /// <summary>
                /// Suppress Go Ahead is the only option this client agrees to.
                /// </summary>
                SGA = 3
            }

            #endregion

        }
        #endregion

    }
}

/*
 * Stand-in for the scanner device, not its software: one simulated scanner that answers the TCP
 * requests of Scanner on port 24334, in the layout that Scanner, Profile, RawScan and ScannerImage
 * read (big-endian ints; strings and doubles as length-prefixed ASCII). Every answer is computed
 * from state that the requests change: parameters, window, exposure, encoder, sync mode and the
 * queue of profiles that pulses fill.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace ScannerStandIn
{
    public class SimulatedScanner
    {
        // Message codes, numbered as ServerMessage numbers them.
        private const int PROFILE = 0, IMAGE = 1, SCAN = 2, CALIBRATION = 4, PROFILE_REQUEST = 10, IMAGE_REQUEST = 11,
            IMAGE_SCAN_REQUEST = 12, SCAN_REQUEST = 13, CALIBRATION_REQUEST = 15, PARAMETERS_REQUEST = 16,
            PARAMETERS_SEND = 17, PARAMETERS_SAVE = 18, PARAMETERS = 19, SUCCESS = 20, FAILURE = 21, STATUS_REQUEST = 24,
            STATUS = 25, STATUS_DESCRIPTION_REQUEST = 26, STATUS_DESCRIPTION = 27, ENTER_ENCODER_SYNC = 28,
            ENTER_TIME_SYNC = 29, EXIT_SYNC = 35, MULTIPLE_PROFILE_REQUEST = 38, MULTIPLE_PROFILE = 39,
            SET_POSITION_N = 41, PROFILE_REQUEST_N = 43, IMAGE_SCAN_REQUEST_N = 45, SCAN_REQUEST_N = 46,
            CALIBRATION_REQUEST_N = 47, SET_ENCODER = 49, GET_PULSE_INTERVAL = 50, PULSE_INTERVAL = 51,
            ENTER_PULSE_SYNC = 52, OLD_CALIBRATION_REQUEST_N = 55, OLD_CALIBRATION = 56, PULSE_MASTER = 57,
            OVERRIDE_AUTOEXPOSURE = 58, OVERRIDE_WINDOW = 59, OVERRIDE_SYNC = 60, ALTERNATING_EXPOSURE = 61,
            DIAGNOSTIC_SCAN = 85, DIAGNOSTIC_IMAGE_SCAN = 86, EXIT = 101, DISCONNECT = 102;

        // Requests whose length field counts ints; in every other request it counts bytes.
        private static readonly int[] IntArrayRequests = { CALIBRATION_REQUEST_N, OLD_CALIBRATION_REQUEST_N,
            PULSE_MASTER, OVERRIDE_AUTOEXPOSURE, OVERRIDE_WINDOW, OVERRIDE_SYNC, ALTERNATING_EXPOSURE,
            DIAGNOSTIC_SCAN, DIAGNOSTIC_IMAGE_SCAN };

        private static readonly string[] StatusDescriptions = { "Head type (0 = JS20 or above)", "Profiles sent",
            "Encoder", "Temperature (C)", "Sync mode", "Queued profiles", "Dropped profiles", "Laser count",
            "Uptime (s)", "FPGA version", "Cable id", "Server version", "Serial number", "Scale factor" };

        public const int Port = 24334, Columns = 64, Rows = 48, LaserCount = 2, QueueCapacity = 256;

        // top, bottom, left, right, in thousandths of an inch
        private static readonly int[] DefaultWindow = { 5000, -5000, -4000, 4000 };

        private readonly object sync = new object();
        private readonly TcpListener listener;
        private readonly List<TcpClient> clients = new List<TcpClient>();
        private readonly Queue<byte[]> queue = new Queue<byte[]>();
        private readonly Dictionary<int, List<string[]>> orientations = new Dictionary<int, List<string[]>>();
        private readonly DateTime started = DateTime.Now;
        private string parameters = "LaserUpstream=0\r\nWidth=100\r\nThresh=15\r\n";
        private int[] window = (int[])DefaultWindow.Clone();
        private int[] alternating = { 0, 0, 0 };
        private double inchesPerPulse = 0.0025;
        private int laserOnTime = 100, encoder, sequence, profilesSent, dropped, pulseRun;
        private bool syncMode;

        public SimulatedScanner(IPAddress address, short cableId, int serialNumber)
        {
            if (!IPAddress.IsLoopback(address))
            {
                throw new ArgumentException("The stand-in listens on loopback (127.0.0.x) only, not on " + address);
            }
            ListenAddress = ConfiguredAddress = address;
            CableId = cableId;
            SerialNumber = serialNumber;
            Netmask = IPAddress.Parse("255.0.0.0");
            listener = new TcpListener(address, Port);
            listener.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            listener.Start();
            new Thread(Accept) { IsBackground = true }.Start();
        }

        public IPAddress ListenAddress { get; private set; }
        public int SerialNumber { get; private set; }
        public bool Stopped { get; private set; }

        // What discovery reports and config packets change.
        public short CableId { get; set; }
        public byte IpSetup { get; set; }
        public IPAddress ConfiguredAddress { get; set; }
        public IPAddress Netmask { get; set; }

        /// <summary>In mode ByCableId (1) the address is the configured base plus the cable id.</summary>
        public IPAddress ReportedAddress
        {
            get
            {
                byte[] bytes = ConfiguredAddress.GetAddressBytes();
                if (IpSetup == 1) bytes[3] += (byte)CableId;
                return new IPAddress(bytes);
            }
        }

        public void Stop()
        {
            lock (sync)
            {
                pulseRun++;
                listener.Stop();
                Stopped = true;
                foreach (TcpClient client in clients) client.Close();
            }
        }

        private void Accept()
        {
            try
            {
                while (true)
                {
                    TcpClient client = listener.AcceptTcpClient();
                    lock (sync) clients.Add(client);
                    new Thread(() => Serve(client)) { IsBackground = true }.Start();
                }
            }
            catch (SocketException) { }
            catch (ObjectDisposedException) { }
        }

        private void Serve(TcpClient client)
        {
            try
            {
                NetworkStream stream = client.GetStream();
                BinaryReader reader = new BinaryReader(stream);
                while (true)
                {
                    int type = ReadInt(reader);
                    int length = ReadInt(reader);
                    byte[] payload = reader.ReadBytes(IntArrayRequests.Contains(type) ? length * 4 : length);
                    if (type == DISCONNECT) break;
                    if (type == EXIT)
                    {
                        Stop();
                        break;
                    }
                    // SetOrientation's four strings follow its message with no header.
                    string[] strings = type == SET_POSITION_N
                        ? Enumerable.Range(0, 4).Select(i => Encoding.ASCII.GetString(reader.ReadBytes(ReadInt(reader)))).ToArray()
                        : null;
                    byte[] reply;
                    lock (sync) reply = Answer(type, Ints(payload), payload, strings);
                    if (reply != null) stream.Write(reply, 0, reply.Length);
                }
            }
            catch (IOException) { }
            catch (ObjectDisposedException) { }
            finally
            {
                lock (sync) clients.Remove(client);
                client.Close();
            }
        }

        private byte[] Answer(int type, int[] a, byte[] payload, string[] strings)
        {
            switch (type)
            {
                case STATUS_REQUEST:
                    uint[] status = Status();
                    return Packet(STATUS, w =>
                    {
                        Int(w, status.Length);
                        for (int i = 0; i < status.Length; i++) { Int(w, i); Int(w, (int)status[i]); }
                    });
                case STATUS_DESCRIPTION_REQUEST:
                    return Packet(STATUS_DESCRIPTION, w => Text(w, a[0] >= 0 && a[0] < StatusDescriptions.Length
                        ? StatusDescriptions[a[0]] : "Unknown status value"));
                case CALIBRATION_REQUEST: return Calibration(0);
                case CALIBRATION_REQUEST_N: return Calibration(a[0]);
                case GET_PULSE_INTERVAL:
                    // This reply has no size field: the double follows the type.
                    return Build(w => { Int(w, PULSE_INTERVAL); Text(w, inchesPerPulse.ToString("R", CultureInfo.InvariantCulture)); });
                case PARAMETERS_REQUEST:
                    return Packet(PARAMETERS, w => w.Write(Encoding.ASCII.GetBytes(parameters)));
                case PARAMETERS_SEND:
                case PARAMETERS_SAVE:
                    return SetParameters(Encoding.ASCII.GetString(payload));
                case OVERRIDE_WINDOW: window = a; return null;
                case OVERRIDE_AUTOEXPOSURE: laserOnTime = a[2]; return null;
                case OVERRIDE_SYNC: inchesPerPulse = a[1] / 10000.0; return null;
                case SET_POSITION_N:
                    if (!orientations.ContainsKey(a[0])) orientations[a[0]] = new List<string[]>();
                    DateTime date = DateTime.Parse(strings[3], new CultureInfo("en-US"));
                    orientations[a[0]].Insert(0, new[] { strings[0], strings[1], strings[2],
                        date.ToString("MMMM dd yyyy hh:mm tt", new CultureInfo("en-US")) });
                    return null;
                case OLD_CALIBRATION_REQUEST_N:
                    List<string[]> values = orientations.ContainsKey(a[0]) ? orientations[a[0]].Take(a[1]).ToList() : new List<string[]>();
                    return Packet(OLD_CALIBRATION, w =>
                    {
                        Int(w, values.Count);
                        foreach (string s in values.SelectMany(v => v)) Text(w, s);
                    });
                case SCAN_REQUEST: return Scan(0, laserOnTime);
                case SCAN_REQUEST_N: return Scan(a[0], laserOnTime);
                case IMAGE_REQUEST: return Image(0, laserOnTime);
                case IMAGE_SCAN_REQUEST: return ImageAndScan(0, laserOnTime, laserOnTime);
                case IMAGE_SCAN_REQUEST_N: return ImageAndScan(a[0], laserOnTime, laserOnTime);
                case DIAGNOSTIC_SCAN: return Scan(a[2], a[1]);
                case DIAGNOSTIC_IMAGE_SCAN: return ImageAndScan(a[2], a[0], a[1]);
                case PROFILE_REQUEST: return Profile(0, laserOnTime);
                case PROFILE_REQUEST_N: return Profile(a[0], laserOnTime);
                case SET_ENCODER: encoder = a[0]; return null;
                case ENTER_ENCODER_SYNC:
                case ENTER_TIME_SYNC:
                case ENTER_PULSE_SYNC:
                    syncMode = true;
                    sequence = 0;
                    queue.Clear();
                    return null;
                case EXIT_SYNC:
                    syncMode = false;
                    pulseRun++;
                    queue.Clear();
                    return null;
                case PULSE_MASTER: PulseMaster(a[0], a[1]); return null;
                case ALTERNATING_EXPOSURE: alternating = a; return null;
                case MULTIPLE_PROFILE_REQUEST:
                    int count = Math.Min(Math.Max(a[0], 0), queue.Count);
                    return Packet(MULTIPLE_PROFILE, w =>
                    {
                        Int(w, count);
                        for (int i = 0; i < count; i++) w.Write(queue.Dequeue());
                    });
                default:
                    return null;
            }
        }

        private uint[] Status()
        {
            // Temperature (40), head type and the FPGA and server versions are constants in this
            // stub, whereas a real head reports its own readings and versions.
            return new uint[] { 0, (uint)profilesSent, (uint)encoder, 40, syncMode ? 1u : 0u, (uint)queue.Count,
                (uint)dropped, LaserCount, (uint)(DateTime.Now - started).TotalSeconds, 0x0203, (uint)CableId,
                0x00050012, (uint)SerialNumber, 1 };
        }

        private byte[] SetParameters(string text)
        {
            string[] lines = text.Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
            List<string> errors = new List<string>();
            for (int i = 0; i < lines.Length; i++)
            {
                int equals = lines[i].IndexOf('=');
                if (lines[i].Trim().Length > 0 && equals <= 0)
                {
                    errors.Add(string.Format("Line {0}: '{1}' is not name=value", i + 1, lines[i]));
                }
            }
            if (errors.Count > 0)
            {
                return Packet(FAILURE, w =>
                {
                    Int(w, errors.Count);
                    foreach (string error in errors) Text(w, error);
                });
            }
            parameters = text;
            return Packet(SUCCESS, w => { });
        }

        private byte[] Calibration(int laser)
        {
            bool upstream = parameters.Split('\r', '\n').Any(line => line.Replace(" ", "") == "LaserUpstream=1");
            string[] numbers = { "0", (laser * 0.5).ToString(CultureInfo.InvariantCulture), "0",
                "0.001", "0", "0", "0", "0.001", "0", "0", "0", "0", "0", "0", "0", "32", "24" };
            return Packet(CALIBRATION, w =>
            {
                foreach (string number in numbers) Text(w, number);
                Int(w, upstream ? 1 : 0);
                Int(w, LaserCount);
                foreach (int edge in DefaultWindow) Int(w, edge);
            });
        }

        private void PulseMaster(int interval, int count)
        {
            // Each call replaces the running generator; an all-zero call only stops it.
            int run = ++pulseRun;
            if (interval == 0) return;
            if (count > 0)
            {
                for (int i = 0; i < count; i++) Pulse();
                return;
            }
            new Thread(() =>
            {
                while (true)
                {
                    Thread.Sleep(Math.Max(1, interval / 1000));
                    lock (sync)
                    {
                        if (run != pulseRun) return;
                        Pulse();
                    }
                }
            }) { IsBackground = true }.Start();
        }

        /// <summary>One pulse: the encoder advances, and in sync mode a profile is queued.</summary>
        private void Pulse()
        {
            encoder++;
            if (!syncMode) return;
            if (queue.Count == QueueCapacity)
            {
                queue.Dequeue();
                dropped++;
            }
            int exposure = alternating[0] == 0 ? laserOnTime : (sequence % 2 == 0 ? alternating[1] : alternating[2]);
            queue.Enqueue(Profile(0, exposure));
        }

        /// <summary>Height in thousandths of the simulated surface that a laser sees at x.</summary>
        private static int Surface(int laser, int x)
        {
            // Heights come from this fixed line per laser in this stub, not from a camera; a real
            // scanner measures whatever surface lies in front of it.
            return 1000 + 250 * laser + x / 10;
        }

        private int ColumnX(int column)
        {
            return (int)(window[2] + (long)(window[3] - window[2]) * column / (Columns - 1));
        }

        private bool InWindow(int y)
        {
            return y <= window[0] && y >= window[1];
        }

        private int Row(int y)
        {
            return (int)((long)(window[0] - y) * (Rows - 1) / (window[0] - window[1]));
        }

        private byte[] Profile(int laser, int exposure)
        {
            if (laser < 0 || laser >= LaserCount) return Packet(FAILURE, w => { });
            profilesSent++;
            int number = ++sequence;
            List<int> columns = Enumerable.Range(0, Columns).Where(c => InWindow(Surface(laser, ColumnX(c)))).ToList();
            return Packet(PROFILE, w =>
            {
                foreach (int value in new[] { number, encoder, encoder, exposure / 10, 500, 0, 0, laser, 0, columns.Count })
                    Int(w, value);
                foreach (int c in columns)
                {
                    Int(w, ColumnX(c));
                    Int(w, Surface(laser, ColumnX(c)));
                    Int(w, 1500);
                }
            });
        }

        private byte[] Scan(int laser, int exposure)
        {
            if (laser < 0 || laser >= LaserCount) return Packet(FAILURE, w => { });
            return Packet(SCAN, w =>
            {
                foreach (int value in new[] { encoder, encoder, exposure / 10, 500, 0, 0, 0, 0, Columns }) Int(w, value);
                for (int c = 0; c < Columns; c++)
                {
                    int y = Surface(laser, ColumnX(c));
                    bool valid = InWindow(y);
                    Int(w, valid ? Row(y) : 0);
                    Int(w, valid ? 1 : 0);
                    Int(w, valid ? 1500 : 0);
                }
            });
        }

        private byte[] Image(int laser, int exposure)
        {
            if (laser < 0 || laser >= LaserCount) return Packet(FAILURE, w => { });
            byte[] pixels = new byte[Columns * Rows];
            for (int c = 0; c < Columns; c++)
            {
                int y = Surface(laser, ColumnX(c));
                if (InWindow(y)) pixels[Row(y) * Columns + c] = 255;
            }
            return Packet(IMAGE, w =>
            {
                foreach (int value in new[] { exposure / 100, 0, 0, Columns, Rows }) Int(w, value);
                w.Write(pixels);
            });
        }

        /// <summary>A combined request is answered image first, then scan; a bad laser gets one failure.</summary>
        private byte[] ImageAndScan(int laser, int cameraExposure, int laserExposure)
        {
            byte[] image = Image(laser, cameraExposure);
            return laser < 0 || laser >= LaserCount ? image : image.Concat(Scan(laser, laserExposure)).ToArray();
        }

        private static byte[] Packet(int type, Action<BinaryWriter> body)
        {
            byte[] payload = Build(body);
            return Build(w => { Int(w, type); Int(w, payload.Length); w.Write(payload); });
        }

        private static byte[] Build(Action<BinaryWriter> body)
        {
            MemoryStream buffer = new MemoryStream();
            body(new BinaryWriter(buffer));
            return buffer.ToArray();
        }

        private static void Int(BinaryWriter writer, int value)
        {
            writer.Write(IPAddress.HostToNetworkOrder(value));
        }

        private static void Text(BinaryWriter writer, string value)
        {
            Int(writer, value.Length);
            writer.Write(Encoding.ASCII.GetBytes(value));
        }

        private static int ReadInt(BinaryReader reader)
        {
            return IPAddress.NetworkToHostOrder(reader.ReadInt32());
        }

        private static int[] Ints(byte[] payload)
        {
            int[] values = new int[payload.Length / 4];
            for (int i = 0; i < values.Length; i++)
            {
                values[i] = IPAddress.NetworkToHostOrder(BitConverter.ToInt32(payload, i * 4));
            }
            return values;
        }
    }
}

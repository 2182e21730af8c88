using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;

namespace CyreTo.JCamNet
{
    /// <summary>
    /// This class is used to control a single laser profiler.  A Scanner instance must be
    /// created to command scans, configure a scanner, or change parameters.
    /// </summary>
    /// <example>
    /// 	<code>
    /// 		using CyreTo.JCamNet;
    /// 		
    /// 		using (Scanner myScanner = Scanner.Connect(IPAddress.Parse("192.168.1.50")))
    /// 		{
    /// 			Profile myProfile = myScanner.GetProfile();
    /// 			
    /// 			foreach (var point in myProfile)
    /// 			{
    /// 				Console.WriteLine("Point: X={0} Y={1} Status={2} Intensity={3}", point.X, point.Y, point.Status, point.Intensity);
    /// 			}
    /// 		}
    /// 	</code>
    /// </example>
    public class Scanner : IDisposable, IProfileProvider
    {
        private const string PerfCounterCategoryName = "CyreTo Scan Heads";
        private const string ProfilesPerSecondCounterName = "Profiles/sec";
        private const string PointsPerSecondCounterName = "Points/sec";
        private const string ExposureCounterName = "Exposure Time";
        private const string ExposureCounterBaseName = "Exposure Time Base";
        private const string BatchSizeCounterName = "Profile Batch Size";
        private const string BatchSizeCounterBaseName = "Profile Batch Size Base";

        private readonly IPAddress ipAddress;
        // TCP/IP network connection to the scanner.
        private TcpClient tcpClient;
        // Stream for sending commands and settings to the scanner.
        private Stream output;
        private NetworkBinaryWriter packetBuilder;
        private MemoryStream packetBuffer;
        private NetworkBinaryReader input;
        private int lastEncoder = 0;
        private double inchesPerPulse;
        private long z = 0;
        private int outstandingCalls = 0;
        // Is this scanner a JS20 or above?
        private bool js20plus;
        // Serial number of the scanner this instance is connected to.
        private int serialNumber;
        // Version of the server running on the scanner which is returned in status.
        private Version serverVersion;
        // Version of the FPGA running on the scanner which is returned in status.
        private Version fpgaVersion;
        // True if syncmode enabled.
        private bool syncMode;
        private bool fastSyncMode;
        private bool indexProfiles;
        private bool fastSyncCleanUpNeeded;
        // True if scanner is Laser Upstream.
        private bool laserUpstream;
        // Number of lasers for this scanner.
        private int laserCount;
        // Scaling factor of tuning parameters.
        private int scaleFactor;
        private NetworkStream networkStream;
        private int[] sensorWindow;
        private CalibrationParameters[] calibrationParameters;
        private CalibrationPresets[] calibrationPresets;
        private PerformanceCounter profilesPerSecondCounter;
        private PerformanceCounter pointsPerSecondCounter;
        private PerformanceCounter exposureCounter;
        private PerformanceCounter exposureCounterBase;
        private PerformanceCounter batchSizeCounter;
        private PerformanceCounter batchSizeCounterBase;
        private short cableId = -1;
        private double windowTop = 1000.0;
        private double windowBottom = -1000.0;
        private double windowLeft = -1000.0;
        private double windowRight = 1000.0;
        private long sequenceNumber = -1;

        #region Public Properties
        /// <summary>
        /// Returns true if this scanner is in sync mode.
        /// </summary>
        public bool SyncMode
        {
            get { return syncMode; }
        }

        /// <summary>
        /// The IP address of the scanner connection.
        /// </summary>
        public IPAddress IPAddress
        {
            get { return ipAddress; }
        }

        /// <summary>
        /// The number of lasers on this instance of the scanner.
        /// </summary>
        public int NumLasers
        {
            get { return laserCount; }
        }

        /// <summary>
        /// The serial number of the connected scanner.
        /// </summary>
        public int SerialNumber
        {
            get { return serialNumber; }
        }

        /// <summary>
        /// The version number of the server running on the connected scanner.
        /// </summary>
        public Version ServerVersion
        {
            get { return serverVersion; }
        }

        /// <summary>
        /// The version number of the FPGA running on the connected scanner.
        /// </summary>
        public Version FpgaVersion
        {
            get { return fpgaVersion; }
        }

        /// <summary>
        /// Represents this unit's position in a series of units at a facility.
        /// </summary>
        public short CableID
        {
            get { return cableId; }
        }

        /// <summary>
        /// The horizontal start (left) of the default scan window.
        /// </summary>
        public double WindowLeft
        {
            get { return windowLeft; }
        }

        /// <summary>
        /// The horizontal end (right) of the default scan window.
        /// </summary>
        public double WindowRight
        {
            get { return windowRight; }
        }

        /// <summary>
        /// The vertical start (top) of the default scan window.
        /// </summary>
        public double WindowTop
        {
            get { return windowTop; }
        }

        /// <summary>
        /// The vertical end (bottom) of the default scan window.
        /// </summary>
        public double WindowBottom
        {
            get { return windowBottom; }
        }

        /// <summary>
        /// If true, this instance of the scanner is "Laser Upstream".
        /// </summary>
        /// <remarks>
        /// A Laser Upstream in a model operates on Y values that grow from top to bottom. A Laser Downstream model will operate on Y values that are bottom to top.
        /// Laser Upstream and Laser Downstream models advance on the encoder differently, as a result, Laser Upstream models return profiles that are in reverse order.
        /// Using this property can give insight into why profiles are coming back in a reverse order.
        /// </remarks>
        public bool LaserUpstream
        {
            get { return laserUpstream; }
        }

        /// <summary>
        /// The number of lasers reported by the connected scanner.
        /// </summary>
        public int LaserCount
        {
            get { return laserCount; }
        }

        /// <summary>
        /// Gets or sets the timeout in milliseconds for the underlying TcpClient Send method.
        /// </summary>
        public int SendTimeOut
        {
            get
            {
                return tcpClient.SendTimeout;
            }

            set
            {
                tcpClient.SendTimeout = value;
            }
        }

        /// <summary>
        /// Gets or sets the timeout in milliseconds for the underlying TcpClient Receive method.
        /// </summary>
        public int ReceiveTimeOut
        {
            get
            {
                return tcpClient.ReceiveTimeout;
            }

            set
            {
                tcpClient.ReceiveTimeout = value;
            }
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Gets what the last status is of the scanner.
        /// </summary>
        public string GetParameters( )
        {
            if (fastSyncMode)
            {
                throw new ScannerOperationException("Illegal call: GetParameters() must not be used when in Sync Mode.");
            }

            if (fastSyncCleanUpNeeded)
            {
                FastSyncCleanUp( );
            }

            SendMessage(ServerMessage.PARAMETERS_REQUEST_PACKET_TYPE);

            int packetType = input.ReadInt32();
            int size = input.ReadInt32();

            if (packetType != (uint)ServerMessage.PARAMETERS_PACKET_TYPE)
            {
                throw new ScannerCommunicationException("Scanner returned incorrect packet type in GetParameters()");
            }

            // The payload is decoded as ASCII.
            string parameters = new string(Encoding.ASCII.GetChars(ReadPayload(input, size)));
            // The text is normalised to CRLF line endings, but only when no CR is present at all.
            // A mixed reply is returned unchanged.
            if (!parameters.Contains("\r"))
            {
                parameters = Regex.Replace(parameters, "\n", "\r\n");
            }

            return parameters;
        }

        /// <summary>
        /// Sets the configurable parameters on the scanner.
        /// </summary>
        /// <param name="contents">A set of newline delmited name=value pairs. This
        /// can be the contents of a parameter (.prm) file.</param>
        /// <param name="saveToDisk">If true, this method will write the parameters to disk
        /// so they persist after a power cycle.</param>
        /// <example>
        /// <code>
        /// Dim contents as String = "Width=100" &amp; vbNewLine &amp; "Thresh=15"
        /// scanner.SetParameters(contents, true)
        /// </code>
        /// </example>
        public void SetParameters(string contents, bool saveToDisk)
        {
            if (fastSyncMode)
            {
                throw new ScannerOperationException("Illegal call: SetParameters(string contents, bool saveToDisk) must not be used when in Sync Mode.");
            }

            if (fastSyncCleanUpNeeded)
            {
                FastSyncCleanUp( );
            }

            SendMessage(saveToDisk ? ServerMessage.PARAMETERS_SAVE_PACKET_TYPE : ServerMessage.PARAMETERS_SEND_PACKET_TYPE, Encoding.ASCII.GetBytes(contents));
            int packetType = input.ReadInt32();
            int restCount = input.ReadInt32();

            // A nonzero rest size means the reply carries a string count followed by
            // length-prefixed ASCII strings. The 4 bytes already taken by the count are subtracted
            // from the payload size.
            if (restCount != 0)
            {
                int stringCount = input.ReadInt32();
                byte[] errors = ReadPayload(input, restCount - 4);

                if (stringCount > 0)
                {
                    List<string> errorStrings = new List<string>();
                    NetworkBinaryReader reader = new NetworkBinaryReader(new MemoryStream(errors));

                    for (int i = 0; i < stringCount; i++)
                    {
                        int stringSize = reader.ReadInt32();
                        errorStrings.Add(new string(Encoding.ASCII.GetChars(ReadPayload(reader, stringSize))));
                    }

                    // The detailed error strings are thrown only for the failure type. For other
                    // reply types they are read and discarded.
                    if (packetType == (int)ServerMessage.OPERATION_FAILURE)
                    {
                        // Throw exception with user-friendly message for parameter verification errors.
                        throw new ScannerOperationException(string.Join("\n", errorStrings.ToArray()));
                    }
                }
            }

            if (packetType == (int)ServerMessage.OPERATION_FAILURE)
            {
                 throw new ScannerOperationException("Unknown failure when attempting to set scanner parameters");
            }

            // Parameter changes can alter the window, laser direction and encoder scale, so all
            // calibration data is reloaded. This relies on laserCount not growing beyond the
            // arrays built at connect time.
            LoadCalibrationValues( );
            inchesPerPulse = GetEncoderPulseInterval();

            for (int i = 0; i < laserCount; i++)
            {
                calibrationParameters[i] = GetCalibrationParameters(i);
                calibrationPresets[i] = new CalibrationPresets(calibrationParameters[i]);
            }
        }

        /// <summary>
        /// Limits the distance that data is returned by this scanner.  These values can be
        /// used with a fixture to limit the data that's returned.
        /// </summary>
        /// <param name="top">The maximum value that will be returned as +Y.</param>
        /// <param name="bottom">The minimum (most negative) value that will be returned as -Y.</param>
        /// <param name="left">The maximum value to the left of scanner (+X).</param>
        /// <param name="right">The maximum value to the right of scanner (-X).</param>
        /// <remarks>
        /// <para>
        /// Based on the settings of your profiler and the mounting position, these values may
        /// not be achievable. These values do not affect the coordinate system calculation,
        /// they simply clip the extremes of the result. Setting the scan window size
        /// larger than the physical limit of the system has no effect.
        /// </para>
        /// <para>
        /// If only a portion of the scan needs to be returned, this limits the amount of network
        /// data sent, as well as any intensity lookup table being used. This is an effective
        /// utility to optimize network loads and storage requirements.
        /// </para>
        /// <para>
        /// These values are defined at the face of the scan head (where laser exits),
        /// relative to the scanner's coordinate system. +X is to the left, and +Y is towards
        /// the top of the scanner.
        /// </para>
        /// </remarks>
        public void OverrideScanWindow(double top, double bottom, double left, double right)
        {
            if (syncMode || fastSyncMode)
            {
                throw new ScannerOperationException("Illegal call: OverrideScanWindow(double top, double bottom, double left, double right) must not be used when in Sync Mode.");
            }

            if (fastSyncCleanUpNeeded)
            {
                FastSyncCleanUp( );
            }

            if (top <= bottom)
            {
                throw new ScannerOperationException("Invalid window parameters, top must be greater than bottom.");
            }

            if (right <= left)
            {
                throw new ScannerOperationException("Invalid window parameters, right must be larger than left.");
            }

            if (top >= int.MaxValue / 1000)
            {
                throw new ScannerOperationException(string.Format("Invalid window parameters, top is too large, should be less than {0}", int.MaxValue / 1000));
            }

            if (right >= int.MaxValue / 1000)
            {
                throw new ScannerOperationException(string.Format("Invalid window parameters, right is too large, should be less than {0}", int.MaxValue / 1000));
            }

            if (bottom <= int.MinValue / 1000)
            {
                throw new ScannerOperationException(string.Format("Invalid window parameters, bottom is too small, should be greater than {0}", int.MinValue / 1000));
            }

            if (left <= int.MinValue / 1000)
            {
                throw new ScannerOperationException(string.Format("Invalid window parameters, left is too small, should be greater than {0}", int.MinValue / 1000));
            }

            // The window is sent in thousandths. For example, top = 12.5 becomes 12500. The range
            // checks above keep each product inside int, since int.MaxValue / 1000 is 2147483.
            int[] parameters = { (int)(top * 1000), (int)(bottom * 1000), (int)(left * 1000), (int)(right * 1000) };
            SendMessage(ServerMessage.OVERRIDE_SCAN_WINDOW_PACKET_TYPE, parameters);
        }

        /// <summary>
        /// Overrides the current sync settings.  Will not persist on power loss.
        /// </summary>
        /// <param name="timedScanInterval">Size in ms, up to 167.7s</param>
        /// <param name="encoderPulseInterval">Size in inches.  Must be less than the encoder scan interval.</param>
        /// <param name="encoderScanInterval">Size in inches</param>
        /// <param name="numberOfPhases">Number of phases to scan</param>
        /// <param name="timeStaggeredScanning">If true, staggered scanning is enabled</param>
        /// <param name="laserPhases">The encoder phase that each laser starts scanning on</param>
        /// <remarks>
        /// All distances are the distance between scans, so the decimal value will give the distance between scans
        /// on a plane perpendicular to the laser in inches.  This distance resolution is exact, and not effected by material
        /// scenarios like reflectivity.
        /// This property is only valid on Sync Mode.
        /// </remarks>
        public void OverrideSyncSettings(double timedScanInterval, double encoderPulseInterval, double encoderScanInterval, int numberOfPhases, bool timeStaggeredScanning, int[] laserPhases, bool untriggeredSyncScanning, bool startScanRisingEdgeTriggered)
        {
            if (syncMode || fastSyncMode)
            {
                throw new ScannerOperationException("Illegal call: OverrideSyncSettings(...) must not be used when in Sync Mode.");
            }

            if (fastSyncCleanUpNeeded)
            {
                FastSyncCleanUp( );
            }

            // If the array is not large enough, fill the udone size with 5 zeros
            int[] phases = new int[5];
            int i;
            // laserPhases must not be null; Length is read here without a check.
            for (i = 0; i < laserPhases.Length && i < phases.Length; i++)
            {
                phases[i] = laserPhases[i];
            }

            // Out-of-range values are silently clamped rather than rejected. The same applies to
            // the autoexposure values below.
            timedScanInterval = ClampValue(timedScanInterval, 0, 167.7);

            if (encoderScanInterval <= encoderPulseInterval)
            {
                throw new ScannerOperationException("Illegal call: encoderScanInterval must be greater than encoderPulseInterval");
            }

            // Wire units: the timed interval is multiplied by 1,000,000 and the encoder distances
            // by 10,000. For example, 0.05 in becomes 500. Fractions below one unit are truncated
            // by the int cast.
            int[] parameters =
            {
                (int)(timedScanInterval * 1000000),
                (int)(encoderPulseInterval * 10000),
                (int)(encoderScanInterval * 10000),
                numberOfPhases,
                timeStaggeredScanning ? 1 : 0,
                phases[0],
                phases[1],
                phases[2],
                phases[3],
                phases[4],
                untriggeredSyncScanning ? 1 : 0,
                startScanRisingEdgeTriggered ? 1 : 0
            };

            SendMessage(ServerMessage.OVERRIDE_SYNC_SETTINGS_PACKET_TYPE, parameters);
        }

        /// <summary>
        /// Sets the boundaries and target values of the laser autoexposure.
        /// </summary>
        public void OverrideLaserAutoexposure(double minLaserOn, double maxLaserOn, double defaultLaserOn, int saturatedIntensity, int saturatedPercentage, int laserThreshold, bool autoexposeLaser)
        {
            if (syncMode || fastSyncMode)
            {
                throw new ScannerOperationException("Illegal call: OverrideLaserAutoexposure(...) must not be used when in Sync Mode.");
            }

            if (fastSyncCleanUpNeeded)
            {
                FastSyncCleanUp( );
            }

            minLaserOn = ClampValue(minLaserOn, 0.01, 650.0);
            maxLaserOn = ClampValue(maxLaserOn, 0.01, 650.0);
            defaultLaserOn = ClampValue(defaultLaserOn, 0.01, 650.0);

            if (maxLaserOn < minLaserOn)
            {
                throw new ScannerOperationException("Illegal call: maxLaserOn must not be less than minLaserOn.");
            }

            if (defaultLaserOn < minLaserOn || defaultLaserOn > maxLaserOn)
            {
                throw new ScannerOperationException("Illegal call: defaultLaserOn must be between minLaserOn and maxLaserOn.");
            }

            saturatedIntensity = ClampValue(saturatedIntensity, 0, 1023);
            saturatedPercentage = ClampValue(saturatedPercentage, 1, 100);
            laserThreshold = ClampValue(laserThreshold, 0, 1023);

            // Laser-on times are sent in thousandths after clamping to 0.01..650. For example,
            // 0.01 becomes 10 and 650 becomes 650000.
            int[] parameters =
            {
                (int)(minLaserOn * 1000),
                (int)(maxLaserOn * 1000),
                (int)(defaultLaserOn * 1000),
                saturatedIntensity,
                saturatedPercentage,
                laserThreshold,
                autoexposeLaser ? 1 : 0
            };

            SendMessage(ServerMessage.OVERRIDE_LASER_AUTOEXPOSURE_PACKET_TYPE, parameters);
        }

        /// <summary>
        /// Returns an array containing the status values returned by scanner.
        /// </summary>
        /// <example>
        /// 	<code>
        /// 		uint[] myStatus = myScanner.GetStatusValues();
        /// 		Console.WriteLine("Current Scanner Temperature: {0}", myStatus[3]);
        /// 	</code>
        /// </example>
        /// <remarks>
        /// The number of values returned depends on the version of the server loaded.
        /// These values can be returned prior to a scan command. Use GetStatusDescription
        /// to return a description of the value. Status is returned only
        /// on a full scan command, and is not available for partial scans.
        /// </remarks>
        public uint[] GetStatusValues()
        {
            if (fastSyncMode)
            {
                throw new ScannerOperationException("Illegal call: GetStatusValues() must not be used when in Sync Mode.");
            }

            if (fastSyncCleanUpNeeded)
            {
                FastSyncCleanUp( );
            }

            SendMessage(ServerMessage.STATUS_REQUEST_PACKET_TYPE);

            int packetType = input.ReadInt32(); // Packet Type
            input.ReadInt32(); // Message Size
            if (packetType != (uint)ServerMessage.STATUS_PACKET_TYPE)
            {
                throw new ScannerCommunicationException("Scanner returned incorrect packet type in GetStatusValues()");
            }

            // A value above int.MaxValue becomes negative after the cast. The check below rejects
            // that case.
            int numStatusValues = (int)input.ReadUInt32();
            if (numStatusValues < 0)
            {
                throw new ScannerCommunicationException("Scanner returned an invalid status count in GetStatusValues()");
            }
            
            List<uint> status = new List<uint>();
            for (int i = 0; i < numStatusValues; i++)
            {
                // Each status entry is an index/value pair. Only the value is kept, in arrival
                // order, so array position matches the server's ordering.
                input.ReadUInt32(); // Status Number
                status.Add(input.ReadUInt32());
            }
            return status.ToArray();
        }

        /// <summary>
        /// Returns a description of the status value.
        /// </summary>
        /// <param name="i">The index of the status value.</param>
        /// <example>
        /// <code>
        /// uint[] statusValues = myScanner.GetStatusValues();
        /// for (int i = 0; i &lt; statusValues.Length; i++)
        /// {
        /// 	Console.WriteLine("Scanner Status Item {0}: {1} = {2}", i, myScanner.GetStatusDescription(i), statusValues[i]);
        /// }
        /// </code>
        /// </example>
        /// <returns>A human-readable description of the status value.</returns>
        /// <remarks>See GetStatusValues() for retrieving the status values.</remarks>
        public string GetStatusDescription(int i)
        {
            if (fastSyncMode)
            {
                throw new ScannerOperationException("Illegal call: GetStatusDescription(int i) must not be used when in Sync Mode.");
            }

            if (fastSyncCleanUpNeeded)
            {
                FastSyncCleanUp( );
            }

            SendMessage(ServerMessage.STATUS_DESCRIPTION_REQUEST_PACKET_TYPE, (uint)i);

            int packetType = input.ReadInt32(); // Packet Type
            input.ReadInt32(); // Message Size
            if (packetType != (uint)ServerMessage.STATUS_DESCRIPTION_PACKET_TYPE)
            {
                throw new ScannerCommunicationException("Scanner returned incorrect packet type in GetStatusDescription()");
            }

            int length = (int)input.ReadUInt32();
            return new string(Encoding.ASCII.GetChars(ReadPayload(input, length)));
        }

        /// <summary>
        /// Gets the old orientation regarding x, y, and roll used for loading a fixture.
        /// </summary>
        public OldCalibrationValue[] GetOldCalibrationValues(int laserIndex, int numCalibrations)
        {
            if (fastSyncMode)
            {
                throw new ScannerOperationException("Illegal call: GetOldCalibrationValues(int laserIndex, int numCalibrations) must not be used when in Sync Mode.");
            }

            if (fastSyncCleanUpNeeded)
            {
                FastSyncCleanUp( );
            }

            int[] args = { laserIndex, numCalibrations };

            SendMessage(ServerMessage.OLD_CALIBRATION_PARAMETERS_REQUEST_N_PACKET_TYPE, args);

            int packetType = input.ReadInt32(); // Packet Type
            // Unlike the other readers, this one checks the packet type before reading the size
            // field.
            if (packetType != (uint)ServerMessage.OLD_CALIBRATION_PARAMETERS_PACKET_TYPE)
            {
                throw new ScannerCommunicationException("Scanner returned incorrect packet type in GetOldCalibrationValues()");
            }

            input.ReadInt32(); // Message Size

            int numOldCalibrations = input.ReadInt32();
            if (numOldCalibrations < 0)
            {
                throw new ScannerCommunicationException("Scanner returned an invalid calibration count in GetOldCalibrationValues()");
            }
            // Dates and numbers are parsed with a fixed en-US culture, dates in a fixed format. A date
            // that does not parse leaves the default DateTime value.
            var ci = new System.Globalization.CultureInfo("en-US");
            List<OldCalibrationValue> oldCalibrations = new List<OldCalibrationValue>();
            for (int i = 0; i < numOldCalibrations; i++)
            {
                OldCalibrationValue oldCalibration = new OldCalibrationValue();
                // Each value arrives as a length-prefixed string, which
                // NetworkBinaryReader.ReadDouble parses with the en-US culture.
                oldCalibration.x = input.ReadDouble( );
                oldCalibration.y = input.ReadDouble( );
                oldCalibration.roll = input.ReadDouble( );
                DateTime setDate;
                string str = input.ReadString( );
                if (DateTime.TryParseExact(str, "MMMM dd yyyy hh:mm tt", ci, System.Globalization.DateTimeStyles.None, out setDate))
                {
                    oldCalibration.date = setDate;
                }
                oldCalibrations.Add(oldCalibration);
            }
            return oldCalibrations.ToArray();
        }

        /// <summary>
        /// Sets the orientation regarding x, y, and roll used for loading a fixture.
        /// </summary>
        public void SetOrientation(int laserIndex, double xOffset, double yOffset, double roll)
        {
            if (fastSyncMode)
            {
                throw new ScannerOperationException("Illegal call: SetOrientation() must not be used when in Sync Mode.");
            }

            if (fastSyncCleanUpNeeded)
            {
                FastSyncCleanUp( );
            }

            // The values are formatted with the en-US culture, and the date is written as local
            // time using its "f" pattern.
            var ci = new System.Globalization.CultureInfo("en-US");
            string[] parameters = { xOffset.ToString(ci), yOffset.ToString(ci), roll.ToString(ci), DateTime.Now.ToString("f", ci) };
            // The position message carries only the laser index. The strings follow in a separate
            // write with no header of their own.
            SendMessage(ServerMessage.SET_POSITION_CALIBRATION_N_PACKET_TYPE, (uint)laserIndex);
            SendStringArray(parameters);
        }

        /// <summary>
        /// Gets a scan.  Used primarily by ScanTop to issue a scan command.
        /// </summary>
        public RawScan GetScan()
        {
            if (syncMode || fastSyncMode)
            {
                throw new ScannerOperationException("Illegal call: GetScan() must not be used when in Sync Mode.");
            }

            if (fastSyncCleanUpNeeded)
            {
                FastSyncCleanUp( );
            }

            return GetScan(0);
        }

        /// <summary>
        /// Gets a scan.  Used primarily by ScanTop to issue a scan command.
        /// </summary>
        public RawScan GetScan(uint laserIndex)
        {
            if (syncMode || fastSyncMode)
            {
                throw new ScannerOperationException("Illegal call: GetScan(uint laserIndex) must not be used when in Sync Mode.");
            }

            if (fastSyncCleanUpNeeded)
            {
                FastSyncCleanUp( );
            }

            if (tcpClient == null)
            { 
                throw new ObjectDisposedException(GetType().Name);
            }

            // Laser index 0 uses the plain request type; any other index uses the N variant, which
            // carries the index.
            if (laserIndex != 0)
            {
                SendMessage(ServerMessage.SCAN_REQUEST_N_PACKET_TYPE, laserIndex);
            }
            else
            {
                SendMessage(ServerMessage.SCAN_REQUEST_PACKET_TYPE);
            }

            return ReadScan();
        }

        /// <summary>
        /// Reads a scan from a network stream that has already been connected from a prior request.
        /// </summary>
        private RawScan ReadScan()
        {
            if (syncMode || fastSyncMode)
            {
                throw new ScannerOperationException("Illegal call: ReadScan() must not be used when in Sync Mode.");
            }

            if (fastSyncCleanUpNeeded)
            {
                FastSyncCleanUp( );
            }

            int packetType = input.ReadInt32();
            int size = input.ReadInt32();

            switch (packetType)
            {
                case (int)ServerMessage.SCAN_PACKET_TYPE:
                    return new RawScan(new NetworkBinaryReader(new MemoryStream(ReadPayload(input, size))));

                case (int)ServerMessage.OPERATION_FAILURE:
                    throw new ScannerOperationException("Unknown failure");

                default:
                    throw new ScannerCommunicationException("Scanner returned incorrect packet type in GetScan()");
            }
        }

        /// <summary>
        /// Gets a laser image from the camera.
        /// </summary>
        /// <returns>A bitmap of what the camera saw.</returns>
        public ScannerImage GetImage()
        {
            if (syncMode || fastSyncMode)
            {
                throw new ScannerOperationException("Illegal call: GetImage() must not be used when in Sync Mode.");
            }
            
            if (tcpClient == null)
            {
                throw new ObjectDisposedException(GetType().Name);
            }

            if (fastSyncCleanUpNeeded)
            {
                FastSyncCleanUp( );
            }

            SendMessage(ServerMessage.IMAGE_REQUEST_PACKET_TYPE);

            return ReadImage( );
        }

        private ScannerImage ReadImage()
        {
            if (syncMode || fastSyncMode)
            {
                throw new ScannerOperationException("Illegal call: ReadImage() must not be used when in Sync Mode.");
            }

            if (fastSyncCleanUpNeeded)
            {
                FastSyncCleanUp( );
            }

            int packetType = input.ReadInt32();
            int size = input.ReadInt32();

            switch (packetType)
            {
                case (int)ServerMessage.IMAGE_PACKET_TYPE:
                    return new ScannerImage(new NetworkBinaryReader(new MemoryStream(ReadPayload(input, size))));

                case (int)ServerMessage.OPERATION_FAILURE:
                    throw new ScannerOperationException("Unknown failure");

                default:
                    throw new ScannerCommunicationException("Scanner returned incorrect packet type in GetScan()");
            }
        }

        /// <summary>
        /// Used with a diagnostic client to execute a diagnostic scan.
        /// </summary>
        public RawScan GetDiagnosticScan(int cameraExposure, int laserExposure, int laserNumber = 0)
        {
            if (syncMode)
            {
                throw new ScannerOperationException("Illegal call: GetDiagnosticScan() must not be used when in Sync Mode.");
            }

            if (tcpClient == null)
            {
                throw new ObjectDisposedException(GetType().Name);
            }

            int[] parameters = { cameraExposure, laserExposure, laserNumber };
            SendMessage(ServerMessage.SCAN_REQUEST_DIAGNOSTIC_SCAN_PACKET_TYPE, parameters);
            return ReadScan();
        }

        /// <summary>
        /// Used with a diagnostic client to execute a diagnostic image scan.  This is used to both send a specified camera
        /// shutter time, as well as a command to generate a scan in CamScan at the same time, keeping the two locked together.
        /// </summary>
        public void GetDiagnosticImageScan(int cameraExposure, int laserExposure, out ScannerImage image, out RawScan rawScan, int laserNumber = 0)
        {
            if (syncMode)
            {
                throw new ScannerOperationException("Illegal call: GetDiagnosticImageScan() must not be used when in Sync Mode.");
            }

            if (tcpClient == null)
            {
                throw new ObjectDisposedException(GetType().Name);
            }

            int[] parameters = { cameraExposure, laserExposure, laserNumber };
            SendMessage(ServerMessage.SCAN_REQUEST_DIAGNOSTIC_IMAGE_SCAN_PACKET_TYPE, parameters);
            // The server answers a combined request with the image first and then the scan. The
            // reads must stay in this order.
            image = ReadImage();
            rawScan = ReadScan();
        }

        /// <summary>
        /// Gets a camera image and a scan at the same time.
        /// </summary>
        /// <param name="image">Out parameter that will receive the ccd image.</param> 
        /// <param name="rawScan">Out parameter that will receive the scan.</param>
        public void GetLaserImage(int laserId, out ScannerImage image, out RawScan rawScan)
        {
            if (syncMode || fastSyncMode)
            {
                throw new ScannerOperationException("Illegal call: GetLaserImage(out ScannerImage image, out Scan scan) must not be used when in Sync Mode.");
            }

            if (fastSyncCleanUpNeeded)
            {
                FastSyncCleanUp( );
            }

            image = null;
            rawScan = null;
            if (tcpClient == null)
            {
                throw new ObjectDisposedException(GetType().Name);
            }


            if (laserId != 0)
            {
                SendMessage(ServerMessage.IMAGE_SCAN_REQUEST_N_PACKET_TYPE, (uint)laserId);
            }
            else
            {
                SendMessage(ServerMessage.IMAGE_SCAN_REQUEST_PACKET_TYPE);
            }

            // The image packet comes before the scan packet on the stream.
            image = ReadImage();
            rawScan = ReadScan();
        }

        /// <summary>
        /// Gets a camera image and a scan at the same time.
        /// </summary>
        /// <param name="image">Out parameter that will receive the ccd image.</param> 
        /// <param name="rawScan">Out parameter that will receive the scan.</param>
        public void GetLaserImage(out ScannerImage image, out RawScan rawScan)
        {
            GetLaserImage(0, out image, out rawScan);
        }

        /// <summary>
        /// Gets a profile from this instance of the scanner.
        /// </summary>
        /// <returns>Returns an array of XY coordinates, along with a status code and laser intensity.</returns>
        /// <remarks>
        /// The profile is returned as an array of points in X and Y space.  Each point maps to a pixel 
        /// col value of the scanner, starting from the left pixel to the right, i.e. points(0) is the leftmost point, and points(n) is the rightmost.
        /// These coordinates returned are in inches, and the orientation is based on the physical mounting position of the 
        /// profiler.  The Y axis is considered the axis in the direction of travel of the fixture.  The min and max window
        /// values are considered the face of the scanner, i.e. the exit point of the laser.
        /// </remarks>
        public Profile GetProfile()
        {
            if (syncMode || fastSyncMode)
            {
                throw new ScannerOperationException("Illegal call: GetProfile() must not be used when in Sync Mode.");
            }

            if (fastSyncCleanUpNeeded)
            {
                FastSyncCleanUp( );
            }

            BeginGetProfile();
            return EndGetProfile();
        }

        /// <summary>
        /// Gets a profile from the given laser of this instance of the scanner.
        /// </summary>
        /// <param name="laserIndex">The laser to use to get the profile</param>
        public Profile GetProfile(int laserIndex)
        {
            if (syncMode || fastSyncMode)
            {
                throw new ScannerOperationException("Illegal call: GetProfile(int laserIndex) must not be used when in Sync Mode.");
            }

            if (fastSyncCleanUpNeeded)
            {
                FastSyncCleanUp( );
            }

            BeginGetProfile(laserIndex);
            return EndGetProfile();
        }

        /// <summary>
        /// Begins an asynchronous request for a profile.
        /// </summary>
        /// <remarks>
        /// If a reference to number of lasers is not used, call EndGetProfile() at the point
        /// where you would have normally called GetProfile(). All outstanding calls to
        /// BeginGetProfile() must have their respective EndGetProfile() calls. When a call to
        /// BeginGetProfile() is made, the library cannot be used for any synchronous calls
        /// until all outstanding asynchronous calls are closed. Closing outstanding
        /// asynchronous calls are done via the EndGetProfile() method call.
        /// </remarks>
        public void BeginGetProfile()
        {
            if (syncMode || fastSyncMode)
            {
                throw new ScannerOperationException("Illegal call: BeginGetProfile() must not be used when in Sync Mode.");
            }

            if (fastSyncCleanUpNeeded)
            {
                FastSyncCleanUp( );
            }

            BeginGetProfile(0);
        }

        /// <summary>
        /// Begins an asynchronous request for a profile.
        /// </summary>
        /// <remarks>
        /// If a reference to number of lasers is not used, call EndGetProfile() at the point
        /// where you would have normally called GetProfile(). All outstanding calls to
        /// BeginGetProfile() must have their respective EndGetProfile() calls. When a call to
        /// BeginGetProfile() is made, the library cannot be used for any synchronous calls
        /// until all outstanding asynchronous calls are closed. Closing outstanding
        /// asynchronous calls are done via the EndGetProfile() method call.
        /// </remarks>
        public void BeginGetProfile(int laserIndex)
        {
            if (syncMode || fastSyncMode)
            {
                throw new ScannerOperationException("Illegal call: BeginGetProfile(int laserIndex) must not be used when in Sync Mode.");
            }

            if (fastSyncCleanUpNeeded)
            {
                FastSyncCleanUp( );
            }

            if (tcpClient == null)
            {
                throw new ObjectDisposedException(GetType().Name);
            }
            if (laserIndex != 0)
            {
                SendMessage(ServerMessage.PROFILE_REQUEST_N_PACKET_TYPE, (uint)laserIndex);
            }
            else
            {
                SendMessage(ServerMessage.PROFILE_REQUEST_PACKET_TYPE);
            }

            // Counts requests whose reply has not been read yet, so ExitSyncMode can drain them
            // later. Every BeginGetProfile must be paired with an EndGetProfile.
            outstandingCalls++;
        }

        /// <summary>
        /// Finishes an asynchronous request for a profile and returns the result from the scanner.
        /// </summary>
        /// <returns>
        /// Returns an array of XY coordinates along with a status code.
        /// </returns>
        /// <remarks>
        /// If a reference to number of lasers is not used, call EndGetProfile() at the point
        /// where you would have normally called GetProfile(). All outstanding calls to
        /// BeginGetProfile() must have their respective EndGetProfile() calls. When a call to
        /// BeginGetProfile() is made, the library cannot be used for any synchronous calls
        /// until all outstanding asynchronous calls are closed. Closing outstanding
        /// asynchronous calls are done via an EndGetProfile() call.
        /// </remarks>		
        public Profile EndGetProfile()
        {
            if (syncMode || fastSyncMode)
            {
                throw new ScannerOperationException("Illegal call: EndGetProfile() must not be used when in Sync Mode.");
            }

            if (fastSyncCleanUpNeeded)
            {
                FastSyncCleanUp( );
            }

            // The counter is decremented before the read. If ReadProfile throws, the reply is
            // still counted as consumed, and CleanupAsyncCalls will not try to drain it again.
            outstandingCalls--;
            return ReadProfile();
        }

        private Profile ReadProfile()
        {
            if (fastSyncCleanUpNeeded)
            {
                FastSyncCleanUp( );
            }

            int packetType = input.ReadInt32();
            int size = input.ReadInt32();

            switch (packetType)
            {
                case (int)ServerMessage.PROFILE_PACKET_TYPE:
                    Profile prof = new Profile(new NetworkBinaryReader(new MemoryStream(ReadPayload(input, size))));
                    // CalculateZTravel maintains the counts written to the encoder in local variable z,
                    // even when these counts roll over 32768.
                    CalculateZTravel(prof.Location);
                    // Z is the accumulated pulse count times inchesPerPulse. For example, 400
                    // pulses at 0.0025 in/pulse gives Z = 1.0. When inchesPerPulse is 0, as it is
                    // on pre-JS20 heads, Z is always 0.
                    prof.Z = z * inchesPerPulse;

                    if (profilesPerSecondCounter != null) profilesPerSecondCounter.Increment();
                    if (pointsPerSecondCounter != null) pointsPerSecondCounter.IncrementBy(prof.Count);
                    if (exposureCounter != null) exposureCounter.IncrementBy(prof.LaserOnTime);
                    if (exposureCounterBase != null) exposureCounterBase.Increment();
                    
                    return prof;

                case (int)ServerMessage.OPERATION_FAILURE:
                    throw new ScannerOperationException("Unknown failure");

                default:
                    throw new ScannerCommunicationException("Scanner returned incorrect packet type in GetProfile()");
            }
        }

        /// <summary>
        /// Keeps a running encoder count in z across wraparound of the raw location value. On
        /// JS20-and-above heads the full 32-bit difference is used. On older heads the difference
        /// is cast to short, so a raw step from 32767 to -32768 counts as +1 rather than -65535.
        /// That only holds while the true change between two profiles stays within -32768..32767.
        /// </summary>
        private void CalculateZTravel(int location)
        {
            int changeInPulses;

            if (js20plus)
            {
                changeInPulses = location - lastEncoder;
                lastEncoder = location;
                z += changeInPulses;
            }
            else
            {
                short shortChangeInPulses;
                
                // The cast to short makes the subtraction wrap. For example, lastEncoder = 32760
                // and location = -32760 gives a raw difference of -65520, which becomes +16 as a
                // short.
                shortChangeInPulses = (short)(location - lastEncoder);  // Let the negative direction wrap do its thing.
                lastEncoder = location;
                z += shortChangeInPulses;
            }
        }
        
        /// <summary>
        /// Manually sets the value of the encoder. The encoder is incremented internally whenever
        /// a profile is requested. This method can be used to override the value. Setting
        /// the value to 0 essentially sets a new origin.
        /// </summary>
        /// <param name="encoder">The new value for the encoder pulse count.</param>
        public void SetEncoder(int encoder)
        {
            if (syncMode || fastSyncMode)
            {
                throw new ScannerOperationException("Illegal call: SetEncoder() must not be used when in Sync Mode.");
            }

            if (fastSyncCleanUpNeeded)
            {
                FastSyncCleanUp( );
            }

            // The local baseline is set to match the value sent, so the next profile's change is
            // measured from it. Z restarts at 0.
            lastEncoder = encoder;
            SendMessage(ServerMessage.SET_ENCODER_VALUE_PACKET_TYPE, (uint)encoder);
            z = 0;
        }
        #endregion

        private CalibrationParameters ReadCalibrationParameters(bool readHeader)
        {
            if (fastSyncCleanUpNeeded)
            {
                FastSyncCleanUp( );
            }

            int packetType, laserUpStream, i;

            if (readHeader)
            {
                packetType = input.ReadInt32(); // Packet Type
                input.ReadInt32(); // Message Size
                if (packetType != (uint)ServerMessage.CALIBRATION_PARAMETERS_PACKET_TYPE)
                {
                    throw new ScannerCommunicationException("Scanner returned incorrect packet type in GetCalibrationParameters()");
                }
            }

            // The calibration reply holds exactly 17 strings in a fixed order. After them come
            // ints in this order: the laser-upstream flag, laser count, and the four window
            // edges in thousandths.
            string[] param = new string[17];

            for (i = 0; i < 17; ++i)
            {
                param[i] = input.ReadString();
            }

            laserUpStream = input.ReadInt32();
            // Every calibration read overwrites the instance-wide laser count and window fields,
            // so the last reply read determines them.
            laserCount = input.ReadInt32();
            windowTop = input.ReadInt32() / 1000.0;
            windowBottom = input.ReadInt32() / 1000.0;
            windowLeft = input.ReadInt32() / 1000.0;
            windowRight = input.ReadInt32() / 1000.0;

            var ci = new System.Globalization.CultureInfo("en-US");
            CalibrationParameters c = new CalibrationParameters
                {
                    ScannerXOffset = double.Parse(param[0], ci), 
                    ScannerYOffset = double.Parse(param[1], ci), 
                    ScannerRoll = double.Parse(param[2], ci), 
                    ScannerRollCos = Math.Cos((Math.PI / 180.0) * double.Parse(param[2], ci)), 
                    ScannerRollSin = Math.Sin((Math.PI / 180.0) * double.Parse(param[2], ci)),
                    a = double.Parse(param[3], ci),
                    b = double.Parse(param[4], ci),
                    c = double.Parse(param[5], ci),
                    d = double.Parse(param[6], ci),
                    e = double.Parse(param[7], ci),
                    f = double.Parse(param[8], ci),
                    g = double.Parse(param[9], ci),
                    h = double.Parse(param[10], ci),
                    FirstOrderDistortionFactor = double.Parse(param[11], ci),
                    SecondOrderDistortionFactor = double.Parse(param[12], ci),
                    ThirdOrderDistortionFactor = double.Parse(param[13], ci),
                    FourthOrderDistortionFactor = double.Parse(param[14], ci),
                    LensCenterHorzPixel = double.Parse(param[15], ci),
                    LensCenterVertPixel = double.Parse(param[16], ci),
                    LaserUpStream = laserUpStream,
                    ScaleFactor = scaleFactor,
                    WindowTop = windowTop,
                    WindowBottom = windowBottom,
                    WindowLeft = windowLeft,
                    WindowRight = windowRight
                };

            // Any nonzero flag marks the head as laser upstream.
            laserUpstream = (c.LaserUpStream != 0);

            return c;
        }

        private CalibrationParameters GetCalibrationParameters()
        {
            SendMessage(ServerMessage.CALIBRATION_PARAMETERS_REQUEST_PACKET_TYPE);
            return ReadCalibrationParameters(true);
        }

        private CalibrationParameters GetCalibrationParameters(int laserNumber)
        {
            int[] parameters = { laserNumber };
            SendMessage(ServerMessage.CALIBRATION_PARAMETERS_REQUEST_N_PACKET_TYPE, parameters);
            return ReadCalibrationParameters(true);
        }

        private void FastSyncCleanUp()
        {
            // Only clears the flag.
            fastSyncCleanUpNeeded = false;
        }

        #region Sync Mode

        /// <summary>
        /// The Scanner must be in Sync mode. Use ExitSyncMode to exit Sync mode. Profiles are
        /// requested using the standard GetProfile or BeginGetProfile/EndGetProfile. This call puts a
        /// synchronous scanner into an online mode, monitoring code pulses and setting the encoder.
        /// This call will also take all necessary steps to reconfigure the scanner hardware for
        /// synchronous scanning.
        /// </summary>
        /// <remarks>
        /// <para>
        ///  In Encoder Sync mode, the Scanner relies on Encoder counts to initiate scans.  In Pulse Sync Mode, the Scanner relies on an externally generated pulse to initiate scans.  In Timed Sync Mode, the Scanner uses an internally generated pulse of a preconfigured interval.
        /// </para>
        /// <para>
        /// If users enter Sync Mode while scanning at one encoder rate, and then exit Sync Mode with a higher encoder rate, the Scanner will only scan data as if it's running at the old rate.  When the Scanner is not in Sync Mode, scanning rate is determined by the time it takes to scan.  Sync Mode always reverts to Non-Sync Mode parameter values when Sync Mode is exited.
        /// </para>
        /// <para>
        /// When entering Sync Mode, all laser calibration data are read from the scanner.  The system will react to the scan rate it's initially configured with, and will not dynamically adjust scan rate if another calibration file is used.  The saved scan rate will always be used.  Scan Rates can be changed by editing the profile.
        /// </para>
        /// </remarks>
        public void EnterEncoderSyncMode()
        {
            if (fastSyncCleanUpNeeded)
            {
                FastSyncCleanUp( );
            }

            // Resets the Z origin and the sequence counter so the first queued profile is expected
            // to have sequence number 1.
            z = 0;
            sequenceNumber = 0;
            SendMessage(ServerMessage.ENTER_ENCODER_SYNC_MODE_PACKET_TYPE);
            syncMode = true;
        }

        /// <summary>
        /// This is an alternative way to sync to and external Y-pulse.  If it is used to trigger
        /// scans, then it would be very rare that you would also send the encoder count
        /// to CodeListener, and would not be part of this library's API.
        /// </summary>
        /// <remarks>
        /// <para>
        ///  In Encoder Sync mode, the Scanner relies on Encoder counts to initiate scans.  In Pulse Sync Mode, the Scanner relies on an externally generated pulse to initiate scans. In Timed Sync Mode, the Scanner uses an internally generated pulse of a preconfigured interval.
        /// </para>
        /// <para>
        /// If users enter Sync Mode while scanning at one encoder rate, and then exit Sync Mode with a higher encoder rate, the Scanner will only scan data as if it's running at the old rate.  When the Scanner is not in Sync Mode, scanning rate is determined by the time it takes to scan.  Sync Mode always reverts to Non-Sync Mode parameter values when Sync Mode is exited.
        /// </para>
        /// <para>
        /// When entering Sync Mode, all laser calibration data are read from the scanner.  The system will react to the scan rate it's initially configured with, and will not dynamically adjust scan rate if another calibration file is used.  The saved scan rate will always be used.  Scan Rates can be changed by editing the profile.
        /// </para>
        /// </remarks>
        public void EnterPulseSyncMode()
        {
            if (fastSyncCleanUpNeeded)
            {
                FastSyncCleanUp( );
            }

            z = 0;
            sequenceNumber = 0;
            SendMessage(ServerMessage.ENTER_START_SCAN_TRIGGERED_SCAN_PACKET_TYPE);
            syncMode = true;
        }

        /// <summary>
        /// In Timed Sync Mode, the scanner will generate its own internal clock to trigger continuous scans.
        /// </summary>
        /// <remarks>
        /// There is no direct link between encoder counts and scans.  Scans are only synced based on time.  In this
        /// mode encoder counts are disregarded.  To map the scans to physical distance you must know the rate of travel in inches per millisecond.
        /// You may then use this speed with a timestamp to approximate the physical position of the object.  The internal speed of the scanner
        /// is variable depending on the model and how it's tuned.  Consult the tuning guide and the JS-50 hardware guide for more information.
        /// </remarks>
        public void EnterTimedSyncMode()
        {
            if (fastSyncCleanUpNeeded)
            {
                FastSyncCleanUp( );
            }

            z = 0;
            sequenceNumber = 0;
            SendMessage(ServerMessage.ENTER_TIME_SYNC_MODE_PACKET_TYPE);
            syncMode = true;
        }

        /// <summary>
        /// Exits Sync Mode.
        /// </summary>
        /// <remarks>
        /// <para>
        ///  In Encoder Sync mode, the Scanner relies on Encoder counts to initiate scans.  In Pulse Sync Mode, the Scanner relies on an externally generated pulse to initiate scans.  In Timed Sync Mode, the Scanner uses an internally generated pulse of a preconfigured interval.
        /// </para>
        /// <para>
        /// If users enter Sync Mode while scanning at one encoder rate, and then exit Sync Mode with a higher encoder rate, the Scanner will only scan data as if it's running at the old rate.  When the Scanner is not in Sync Mode, scanning rate is determined by the time it takes to scan.  Sync Mode always reverts to Non-Sync Mode parameter values when Sync Mode is exited.
        /// </para>
        /// <para>
        /// When entering Sync Mode, all laser calibration data are read from the scanner.  The system will react to the scan rate it's initially configured with, and will not dynamically adjust scan rate if another calibration file is used.  The saved scan rate will always be used.  Scan Rates can be changed by editing the profile.
        /// </para>
        /// </remarks>
        public void ExitSyncMode()
        {
            if (!syncMode)
            {
                throw new ScannerOperationException("Illegal call: ExitSyncMode() can only be used in Sync Mode.");
            }

            CleanupAsyncCalls( );

            // The encoder value is not cleared here; only z is reset, so the next Z counts from
            // the last raw location.
            indexProfiles = false;

            z = 0;
            SendMessage(ServerMessage.EXIT_SYNC_MODE_PACKET_TYPE);
            syncMode = false;
        }

        /// <summary>
        /// This method instructs server to generate code width pulses to encoder.
        /// </summary>
        /// <param name="pulseInterval">the time between pulses, in microseconds. Must be greater than 200.</param>
        /// <param name="pulseCount">the number of pulses to send before stopping. Default is 0 which loops forever.</param>
        /// <example>
        /// 	<code>
        /// 		' The following C# Sync Mode example starts the Server's software pulse generator.
        /// 		myScanner.EnterSyncMode();
        /// 		myScanner.StartPulseMaster(1000);
        /// 		Emit the specified number of encoder pulses and then stop.
        /// 		myScanner.StartPulseMaster(1000, 100);
        /// 		Simulate 1 position data pulse.
        /// 		myScanner.EnterPulseSync();
        /// 		myScanner.StartPulseMaster(1000, 1);
        /// 	</code>
        /// </example>
        public void StartPulseMaster(int pulseInterval, int pulseCount = 0)
        {
            if (!syncMode && !fastSyncMode)
            {
                throw new ScannerOperationException("Illegal call: StartPulseMaster(int pulseInterval, int pulseCount) can only be used in Sync Mode.");
            }

            // The interval must be 200 to 5,000,000 and the count 0 to 511, where 0 means the
            // pulses continue until StopPulses is called.
            if (pulseInterval < 200 || pulseInterval > 5000000)
            {
                throw new ArgumentException(string.Format("pulseInterval was {0}, but must be between 200 and 5,000,000.", pulseInterval));
            }

            if (pulseCount < 0 || pulseCount > 511)
            {
                throw new ArgumentException(string.Format("pulseCount was {0}, but must be 0 and 511.", pulseCount));
            }

            int[] parameters = { pulseInterval, pulseCount, 0, 0 };
            SendMessage(ServerMessage.PULSE_MASTER_PACKET_TYPE, parameters);
        }

        /// <summary>
        /// This method instructs server to stop the encoder pulse generator.
        /// </summary>
        /// <example>
        /// 	<code>
        /// 		myScanner.StopPulses();
        /// 	</code>
        /// </example>
        public void StopPulses()
        {
            if (!syncMode && !fastSyncMode)
            {
                throw new ScannerOperationException("Illegal call: StopPulses() can only be used in Sync Mode.");
            }

            // An all-zero parameter set on the pulse-master message stops the generator.
            int[] parameters = { 0, 0, 0, 0 };
            SendMessage(ServerMessage.PULSE_MASTER_PACKET_TYPE, parameters);
        }

        /// <summary>
        /// Alternates laser exposure between two values during a scan.
        /// </summary>
        /// <param name="enable">if True will alternate laser exposure on certain scan(s).</param>
        /// <param name="exposure1">Valid times for exposure setting(s) are six sets of odd numbers starting with 10.
        /// The valid laser exposures are 10, 30, 50, 70, 90 and 110 us.
        /// </param>
        /// <param name="exposure2">Valid times for exposure setting(s) are six sets of odd numbers starting with 10.
        /// The valid laser exposures are 10, 30, 50, 70, 90 and 110 us.
        /// </param>
        /// <example>
        /// 	<code>
        /// 		myScanner.SetAlternatingExposure(true, 10, 50);
        /// 	</code>
        /// </example>
        public void SetAlternatingExposure(bool enable, int exposure1, int exposure2)
        {
            if (!syncMode)
            {
                throw new ScannerOperationException("Illegal call: SetAlternatingExposure(bool enable, UInt32 exposure1, UInt32 exposure2) can only be used in Sync Mode.");
            }

            if (exposure1 < 10 || exposure1 > 650000)
            {
                throw new ArgumentException(string.Format("exposure1 was {0}, but must be between 10 and 650,000", exposure1));
            }

            if (exposure2 < 10 || exposure2 > 650000)
            {
                throw new ArgumentException(string.Format("exposure2 was {0}, but must be between 10 and 650,000", exposure2));
            }

            int[] parameters = { enable ? 1 : 0, exposure1, exposure2 };
            SendMessage(ServerMessage.SET_ALTERNATING_EXPOSURE_PACKET_TYPE, parameters);
        }

        /// <summary>
        /// Blocks and returns the scan data for up to 32767 queued profiles on the Server.
        /// </summary>
        /// <returns>A generic list of profiles.</returns>
        public List<Profile> GetQueuedProfiles()
        {
            if (!syncMode)
            {
                throw new ScannerOperationException("Illegal call: GetQueuedProfiles() can only be used in Sync Mode.");
            }

            BeginGetQueuedProfiles(32767);
            return EndGetQueuedProfiles();
        }

        /// <summary>
        /// Blocks and returns the scan data for a maximum number of queued profiles on the Server.
        /// </summary>
        /// <param name="maxProfiles">The maximum number of profiles to receive from the Server.</param>
        /// <returns>A generic list of profiles.</returns>
        public List<Profile> GetQueuedProfiles(int maxProfiles)
        {
            if (!syncMode)
            {
                throw new ScannerOperationException("Illegal call: GetQueuedProfiles(int maxProfiles) can only be used in Sync Mode.");
            }

            BeginGetQueuedProfiles(maxProfiles);
            return EndGetQueuedProfiles();
        }

        /// <summary>
        /// Begins an asynchronous request to receive all queued profiles on the Server.
        /// </summary>
        public void BeginGetQueuedProfiles()
        {
            if (!syncMode)
            {
                throw new ScannerOperationException("Illegal call: BeginGetQueuedProfiles() can only be used in Sync Mode.");
            }

            BeginGetQueuedProfiles(32767);
        }

        /// <summary>
        /// Begins an asynchronous request to receive a maximum number of queued profiles from the Server.
        /// </summary>
        /// <param name="maxProfiles">The maximum number of profiles to receive from the Server.</param>
        public void BeginGetQueuedProfiles(int maxProfiles)
        {
            if (!syncMode)
            {
                throw new ScannerOperationException("Illegal call: BeginGetQueuedProfiles(int maxProfiles) can only be used in Sync Mode.");
            }

            if (tcpClient == null)
            {
                throw new ObjectDisposedException(GetType().Name);
            }

            SendMessage(ServerMessage.MULTIPLE_PROFILE_REQUEST_PACKET_TYPE, (uint)maxProfiles);
            // The same outstanding-reply counter as BeginGetProfile. One multi-profile reply
            // counts as a single call.
            outstandingCalls++;
        }

        /// <summary>
        /// Ends an asynchronous request to receive queued profiles.
        /// </summary>
        /// <returns>A generic list of profiles.</returns>
        public List<Profile> EndGetQueuedProfiles()
        {
            if (!syncMode)
            {
                throw new ScannerOperationException("Illegal call: EndGetQueuedProfiles() can only be used in Sync Mode.");
            }

            List<Profile> profiles = new List<Profile>();

            int packetType = input.ReadInt32();
            input.ReadInt32(); // Message Size

            if (packetType != (uint)ServerMessage.MULTIPLE_PROFILE_PACKET_TYPE)
            {
                throw new ScannerCommunicationException("Scanner returned incorrect packet type in GetProfile()");
            }

            // Each queued profile arrives as a full profile packet with its own header, which is
            // why ReadProfile is used here. A count of zero or less yields an empty list.
            int numProfiles = input.ReadInt32();
            for (int i = 0; i < numProfiles; i++)
            {
                Profile prof = ReadProfile();
                // Sequence numbers are expected to rise by exactly one across batches.
                // sequenceNumber is reset to 0 on entering a sync mode, so the first profile is
                // expected to be 1. Any gap or repeat only flags the profile; it is still
                // returned.
                if (sequenceNumber + 1 != prof.SequenceNumber)
                {
                    prof.Flags |= ScanFlags.SequenceError;
                }
                sequenceNumber = prof.SequenceNumber;
                profiles.Add(prof);
            }

            if (batchSizeCounter != null)
            {
                batchSizeCounter.IncrementBy(profiles.Count);
            }

            if (batchSizeCounterBase != null)
            {
                batchSizeCounterBase.Increment();
            }

            outstandingCalls--;
            return profiles;
        }

        #endregion

        /// <summary>
        /// Gets the amount of linear distance traveld between pulses.
        /// </summary>
        public double InchesPerPulse
        {
            get 
            { 
                return inchesPerPulse; 
            }
        }

        /// <summary>
        /// Pre-JS20 heads are not asked for this value. A return of 0 makes every profile Z equal
        /// to 0.
        /// </summary>
        private double GetEncoderPulseInterval()
        {
            if (!js20plus) return 0;

            SendMessage(ServerMessage.GET_ENCODER_PULSE_INTERVAL_PACKET_TYPE);
            int packetType = input.ReadInt32(); // Packet Type
            // This reply has no size field. The double follows the type directly.
            if (packetType != (uint)ServerMessage.ENCODER_PULSE_INTERVAL_PACKET_TYPE)
            {
                throw new ScannerCommunicationException("Scanner returned incorrect packet type in GetEncoderPulseInterval()");
            }

            return input.ReadDouble();
        }

        private void UpdateFirmware(byte[] firmware, uint version)
        {
            packetBuilder.Write((int)ServerMessage.UPDATE_SERVER_PACKET_TYPE);
            // Servers from version 577 onward expect a 4-byte trailer after the image, so the
            // declared length includes it.
            if (version >= 577)
            {
                packetBuilder.Write(firmware.Length + 4);
                packetBuilder.Write(firmware);
                packetBuilder.Write(Constants.FIRMWARE_MAGIC);
            }
            else
            {
                packetBuilder.Write(firmware.Length);
                packetBuilder.Write(firmware);
            }
            FlushPacket();
        }

        /// <summary>
        /// Releases the resources used by the Scanner instance.
        /// </summary>
        ~Scanner()
        {
            Dispose(false);
        }

        /// <summary>
        /// Instruct the server to exit. This will cause the server application to terminate.
        /// </summary>
        public void Exit()
        {
            SendMessage(ServerMessage.EXIT);
        }

        /// <summary>
        /// Releases the resources used by the Scanner instance.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// A method to release all the resources allocated by the scanner object.
        /// </summary>
        protected void Dispose(bool disposing)
        {
            if (disposing && output != null)
            {
                // DISCONNECT is sent before the streams are closed; they are closed even when it
                // fails. A second Dispose call finds the output stream already nulled and does nothing.
                try
                {
                    SendMessage(ServerMessage.DISCONNECT);
                }
                finally
                {
                    output.Close();

                    if (input != null)
                    {
                        input.Close();
                    }

                    if (tcpClient != null)
                    {
                        tcpClient.Close();
                    }

                    input = null;
                    output = null;
                    tcpClient = null;
                }

                // Only this counter is disposed here; the other counter fields are left alone.
                if (profilesPerSecondCounter != null) 
                { 
                    profilesPerSecondCounter.Dispose();
                    profilesPerSecondCounter = null;
                }
            }
        }

        /// <summary>
        /// Connects to and instantiates an instance of the Scanner class to control the
        /// scanner.
        /// </summary>
        /// <param name="ipAddress">The IP address of the scanner.</param>
        /// <returns>A scanner object allocated and connected to the scanner.</returns>
        public static Scanner Connect( IPAddress ipAddress )
        {
            return Connect(ipAddress, 0);
        }

        /// <summary>
        /// Connects to and instantiates an instance of the Scanner class to control the
        /// scanner.
        /// </summary>
        /// <param name="baseIpAddress">The base IP address of the sensor pod.  The lower 8 bits will be
        /// masked by the cable ID</param>
        /// <param name="cableId">The cable ID of the sensor pod.</param>
        /// <returns>A scanner object allocated and connected to the scanner.</returns>
        public static Scanner Connect( IPAddress baseIpAddress, short cableId )
        {
            byte[] addressBytes = baseIpAddress.GetAddressBytes();
            // The cable ID is added to the last octet, and byte arithmetic wraps. For example, a
            // base of .250 plus cable 10 gives .4.
            addressBytes[3] += (byte)cableId;
            Scanner scanner = new Scanner(new IPAddress(addressBytes));
            // The cable ID reported in status (on JS20+ heads) takes priority. The argument is
            // used only when the status did not provide one.
            if (scanner.cableId == -1)
            {
                scanner.cableId = cableId;
            }
            return scanner;
        }

        /// <summary>
        /// Connects to and instantiates an array of Scanner classes to control the chain of scanners.
        /// </summary>
        /// <param name="baseIpAddress">The base IP address of the sensor pod.  The lower 8 bits will be
        /// masked by the cable ID</param>
        /// <param name="cableIds">The cable ID's of the sensor pods to attempt to connect to .</param>
        /// <returns>
        /// An array of scanners allocated and connected to the sensor pods.  The array may contain fewer entries
        /// than the input cableIds array if any sensor pods could not be connected to.
        /// </returns>
        public static Scanner[] Connect( IPAddress baseIpAddress, params short[] cableIds )
        {
            List<Scanner> scanners = new List<Scanner>();

            foreach (short cableId in cableIds)
            {
                byte[] addressBytes = baseIpAddress.GetAddressBytes();
                addressBytes[3] += (byte)cableId;

                // Only connection failures are skipped. Any other exception thrown during
                // construction propagates and stops the whole loop.
                try
                {
                    var scanner = new Scanner(new IPAddress(addressBytes));
                    if (scanner.cableId == -1)
                    {
                        scanner.cableId = cableId;
                    }
                    scanners.Add(scanner);
                }
                catch (SocketException)
                {
                    // skip this one
                }
            }

            return scanners.ToArray();
        }

        private Scanner( IPAddress ipAddress )
        {
            this.ipAddress = ipAddress;

            tcpClient = new TcpClient();
            // Connects synchronously on a fixed port. A SocketException escapes the constructor.
            tcpClient.Connect(ipAddress, Constants.COMMUNICATION_SERVER_PORT);
            tcpClient.NoDelay = true;
            tcpClient.SendTimeout = 3000;
            tcpClient.ReceiveTimeout = 3000;
            
            // Writes go through a synchronized wrapper. Reads use the raw stream, so concurrent
            // reads are not serialized.
            output = Stream.Synchronized(tcpClient.GetStream());
            input = new NetworkBinaryReader(tcpClient.GetStream());
                                      
            packetBuffer = new MemoryStream();
            packetBuilder = new NetworkBinaryWriter(packetBuffer);

            profilesPerSecondCounter = TryGetPerformanceCounter(ProfilesPerSecondCounterName);
            pointsPerSecondCounter = TryGetPerformanceCounter(PointsPerSecondCounterName);

            exposureCounter = TryGetPerformanceCounter(ExposureCounterName);
            exposureCounterBase = TryGetPerformanceCounter(ExposureCounterBaseName);
            if (exposureCounter != null) exposureCounter.RawValue = 0;
            if (exposureCounterBase != null) exposureCounterBase.RawValue = 0;

            batchSizeCounter = TryGetPerformanceCounter(BatchSizeCounterName);
            batchSizeCounterBase = TryGetPerformanceCounter(BatchSizeCounterBaseName);
            if (batchSizeCounter != null) batchSizeCounter.RawValue = 0;
            if (batchSizeCounterBase != null) batchSizeCounterBase.RawValue = 0;

            outstandingCalls = 0;
            indexProfiles = false;

            // A failed status or calibration read closes the connection before the error escapes.
            try
            {
                // Status must be read first: js20plus, cableId and scaleFactor gate or feed the
                // calibration and encoder reads that follow.
                LoadStatus();
                LoadCalibrationValues();

                // A negative laser count would otherwise produce empty arrays without any error.
                if (laserCount < 0)
                {
                    throw new ScannerCommunicationException("Scanner returned an invalid laser count");
                }

                List<CalibrationParameters> parametersList = new List<CalibrationParameters>();
                List<CalibrationPresets> presetsList = new List<CalibrationPresets>();
                inchesPerPulse = GetEncoderPulseInterval();

                for (int i = 0; i < laserCount; i++)
                {
                    CalibrationParameters laserParameters = GetCalibrationParameters(i);
                    parametersList.Add(laserParameters);
                    presetsList.Add(new CalibrationPresets(laserParameters));
                }

                calibrationParameters = parametersList.ToArray();
                calibrationPresets = presetsList.ToArray();
            }
            catch
            {
                tcpClient.Close();
                throw;
            }
        }

        private void LoadStatus()
        {
            // Populate class members with server and scanner attribute information.
            uint[] statusValues = GetStatusValues();
  
            // Status value 0 equal to zero marks a JS20-or-above head. With an empty status array
            // js20plus stays false.
            if (statusValues.Length > 0) js20plus = statusValues[0] == 0;
		    if (js20plus && statusValues.Length > 10) cableId = (short)statusValues[10];
		
            // If we're loading against an older server, the Version info may not
		    // be present.
            if (statusValues.Length > 9)
		    {
			    // The FPGA version packs the major number in the high byte and the minor in the
			    // low byte of the low 16 bits. For example, 0x0203 gives 2.3. The short cast makes
			    // values with the top bit set negative, so their major part comes out negative.
			    short packedFpgaVersion = (short)statusValues[9];
			    int major = packedFpgaVersion >> 8;
			    int minor = packedFpgaVersion & 0xFF;
			    fpgaVersion = new Version(major, minor);
		    }
		    else
		    {
			    fpgaVersion = new Version(0, 0);
		    }

            if (statusValues.Length > 11)
		    {
			    // The server version packs the major number in the high 16 bits and the minor in
			    // the low 16 bits. For example, 0x00050012 gives 5.18.
			    int packedServerVersion = (int)statusValues[11];
			    int major = packedServerVersion >> 16;
			    int minor = packedServerVersion & 0xFFFF;
			    serverVersion = new Version(major, minor);
		    }
		    else
		    {
			    serverVersion = new Version(0, 0);
		    }

            if (statusValues.Length > 12)
            {
			    serialNumber = (int)statusValues[12];
            }
            if (statusValues.Length > 13)
            {
                scaleFactor = (int)statusValues[13];
            }
        }

        private double ClampValue(double value, double lowVal, double highVal)
        {
            // When lowVal exceeds highVal, lowVal wins.
            return Math.Max(Math.Min(value, highVal), lowVal);
        }

        private int ClampValue(int value, int lowVal, int highVal)
        {
            return Math.Max(Math.Min(value, highVal), lowVal);
        }

        private static byte[] ReadPayload(NetworkBinaryReader reader, int size)
        {
            const int chunkSize = 65536;
            // A negative size from the header is treated as a protocol error rather than passed to
            // ReadBytes.
            if (size < 0)
            {
                throw new ScannerCommunicationException("Scanner returned an invalid message size");
            }

            if (size <= chunkSize)
            {
                return reader.ReadBytes(size);
            }

            using (MemoryStream payload = new MemoryStream())
            {
                int remaining = size;
                while (remaining > 0)
                {
                    byte[] part = reader.ReadBytes(Math.Min(remaining, chunkSize));
                    // An empty read means the stream ended. The partial payload is returned as is,
                    // so it can be shorter than size.
                    if (part.Length == 0)
                    {
                        break;
                    }
                    payload.Write(part, 0, part.Length);
                    remaining -= part.Length;
                }
                return payload.ToArray();
            }
        }

        private void SendMessage(ServerMessage messageId)
        {
            packetBuilder.Write((int)messageId);
            // Header-only message: the type is followed by a zero payload length.
            packetBuilder.Write(0);
            FlushPacket();
        }

        private void SendMessage(ServerMessage messageId, byte[] data)
        {
            packetBuilder.Write((int)messageId);
            if (data != null)
            {
                packetBuilder.Write(data.Length);
                packetBuilder.Write(data);
            }
            else
            {
                packetBuilder.Write(0);
            }
            FlushPacket();
        }

        private void SendMessage(ServerMessage messageId, uint i)
        {
            packetBuilder.Write((int)messageId);
            // The payload length is 4, for a single uint.
            packetBuilder.Write(4);
            packetBuilder.Write(i);
            FlushPacket();
        }

        private void SendMessage(ServerMessage messageId, int[] data)
        {
            packetBuilder.Write((int)messageId);
            if (data != null)
            {
                // The length field here is the number of ints, not bytes. The server is expected
                // to read it that way.
                packetBuilder.Write(data.Length);
                foreach (int i in data)
                {
                    packetBuilder.Write(i);
                }
            }
            else
            {
                packetBuilder.Write(0);
            }
            FlushPacket();
        }

        private void SendStringArray(string[] data)
        {
            foreach (string s in data)
            {
                packetBuilder.Write(s);
            }

            FlushPacket();
        }

        private void FlushPacket()
        {
            // Each message is built in a memory buffer and sent with one write. The buffer is then
            // cleared so the next message starts empty.
            byte[] buffer = packetBuffer.ToArray();
            output.Write(buffer, 0, buffer.Length);
            packetBuffer.SetLength(0);
            output.Flush();
        }

        public static void InitializePerformanceCounters( )
        {
            if (PerformanceCounterCategory.Exists(PerfCounterCategoryName)) return;
            // Each average counter is followed directly by its base.
            CounterCreationDataCollection counters = new CounterCreationDataCollection
            {
                new CounterCreationData(ProfilesPerSecondCounterName, "", PerformanceCounterType.RateOfCountsPerSecond32),
                new CounterCreationData(PointsPerSecondCounterName, "", PerformanceCounterType.RateOfCountsPerSecond32),
                new CounterCreationData(ExposureCounterName, "", PerformanceCounterType.AverageCount64),
                new CounterCreationData(ExposureCounterBaseName, "", PerformanceCounterType.AverageBase),
                new CounterCreationData(BatchSizeCounterName, "", PerformanceCounterType.AverageCount64),
                new CounterCreationData(BatchSizeCounterBaseName, "", PerformanceCounterType.AverageBase)
            };
            PerformanceCounterCategory.Create(PerfCounterCategoryName, "", PerformanceCounterCategoryType.SingleInstance, counters);
        }

        /// <summary>
        /// Returns a writable counter of the scanner category, or null when the category does not exist.
        /// </summary>
        /// <param name="name">The name of the counter.</param>
        private PerformanceCounter TryGetPerformanceCounter( string name )
        {
            if (!PerformanceCounterCategory.Exists(PerfCounterCategoryName)) return null;
            return new PerformanceCounter(PerfCounterCategoryName, name, false);
        }

        /// <summary>
        /// Precomputed terms of the calibration transform with roll and offset folded in. A..C feed
        /// X and D..F feed Y. C and F add the offsets directly, while A, B, D and E scale the
        /// offsets by g and h.
        /// </summary>
        private struct CalibrationPresets
        {
            internal double A;
            internal double B;
            internal double C;
            internal double D;
            internal double E;
            internal double F;

            public CalibrationPresets( CalibrationParameters cp )
            {
                A = cp.a * cp.ScannerRollCos - cp.d * cp.ScannerRollSin + cp.g * cp.ScannerXOffset;
                B = cp.b * cp.ScannerRollCos - cp.e * cp.ScannerRollSin + cp.h * cp.ScannerXOffset;
                C = cp.c * cp.ScannerRollCos - cp.f * cp.ScannerRollSin + cp.ScannerXOffset;
                D = cp.a * cp.ScannerRollSin + cp.d * cp.ScannerRollCos + cp.g * cp.ScannerYOffset;
                E = cp.b * cp.ScannerRollSin + cp.e * cp.ScannerRollCos + cp.h * cp.ScannerYOffset;
                F = cp.c * cp.ScannerRollSin + cp.f * cp.ScannerRollCos + cp.ScannerYOffset;
            }
        }
        private struct CalibrationParameters
        {
            internal double ScannerXOffset;
            internal double ScannerYOffset;
            internal double ScannerRoll;
            internal double a;
            internal double b;
            internal double c;
            internal double d;
            internal double e;
            internal double f;
            internal double g;
            internal double h;
            internal double FirstOrderDistortionFactor;
            internal double SecondOrderDistortionFactor;
            internal double ThirdOrderDistortionFactor;
            internal double FourthOrderDistortionFactor;
            internal int LaserUpStream;
            internal double LensCenterHorzPixel;
            internal double LensCenterVertPixel;
            internal double ScannerRollCos;
            internal double ScannerRollSin;
            internal double ScaleFactor;
            internal int LaserCount;
            internal double WindowTop;
            internal double WindowBottom;
            internal double WindowLeft;
            internal double WindowRight;
        }

        private void CleanupAsyncCalls()
        {
            // Drains every reply still owed for Begin* requests before ExitSyncMode sends its own
            // message. Otherwise the next read would pick up a stale profile packet. Each reply is
            // skipped whole using its size header, whatever its type.
            while (outstandingCalls > 0)
            {
                input.ReadInt32(); // Packet Type
                int size = input.ReadInt32(); // Message Size
                ReadPayload(input, size);
                outstandingCalls--;
            }
        }

        /// <summary>
        /// Refreshes the window and direction from laser 0's calibration. ReadCalibrationParameters
        /// has already stored the window in units.
        /// </summary>
        private void LoadCalibrationValues()
        {
            CalibrationParameters cps = GetCalibrationParameters(0);
            
            // Populate class members with server and scanner attribute information.
            laserUpstream = cps.LaserUpStream != 0;
            windowTop = cps.WindowTop;
            windowBottom = cps.WindowBottom;
            windowLeft = cps.WindowLeft;
            windowRight = cps.WindowRight;
        }
    }
}

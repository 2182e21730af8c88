using System;
using System.Text;
using System.Net.Sockets;
using System.Diagnostics;

namespace CyreTo.JCamNet
{
    /// <summary>
    /// Supply a bitmask to markLaserChange, markLaserStartStop of the samplePacket.  Bitmasks are additive.
    /// InputFlags.None = (all false),  InputFlags.EncoderA = Encoder A,  InputFlags.EncoderB =  Encoder B,  InputFlags.StartScan = Start Switch
    /// <example>
    /// <code>
    /// oScanner.openSamplePacket(1000, false, false, out callback,
    ///		   CyreTo.JCamNet.InputFlags.EncoderA | CyreTo.JCamNet.InputFlags.StartScan,	// markLaserChange
    ///		   CyreTo.JCamNet.InputFlags.EncoderB | CyreTo.JCamNet.InputFlags.StartScan); // markLaserStartStop
    /// </code>
    /// </example>
    /// </summary>
    [Flags]
    public enum InputFlags
    {
        None = 0,
        EncoderB = 32,
        EncoderA = 64,
        StartScan = 128
    }
    /// <summary>
    /// Flags representing operating errors that can occur while a profile was generated
    /// </summary>
    [Flags]
    public enum ScanFlags
    {
        None = 0,
        Overrun = 1,
        InternalError = 2,
        SequenceError = 4,
    }

    /// <summary>
    /// Status value of a DataPoint.
    /// </summary>
    public enum DataPointStatus : byte
    {
        /// <summary>Laser line was not found at this Y postion</summary>
        NoData = 0,
        /// <summary>Laser line found</summary>
        Valid,
        Saturated,
        OverSaturated
    }
    internal enum ScanRequestFlags
    {
        SCAN_REQUEST_FLAG_USE_WINDOW = 1, //!< Enables the scan window being specified with the scan request.
    }

}

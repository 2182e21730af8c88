using System;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace CyreTo.JCamNet
{
    /// <summary>
    /// Scanner minimum calibration data format
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1)]
    [DebuggerDisplay("Date  = {date}")]
    public struct OldCalibrationValue
    {
        /// <summary>
        /// see63 http://en.wikipedia.org/wiki/Calibration    see63 Calibration Datasheet
        /// </summary>
        public double x;

        /// <summary>
        /// see64 http://en.wikipedia.org/wiki/Calibration    see64 Calibration Datasheet
        /// </summary>
        public double y;	

        /// <summary>
        /// see65 http://en.wikipedia.org/wiki/Calibration   see65 Calibration Datasheet
        /// </summary>
        public double roll;	

        /// <summary>
        /// see66 http://en.wikipedia.org/wiki/Calibration    see66 Calibration Datasheet
        /// </summary>
        public DateTime date; // date is a 64 bit variable.
    }
}

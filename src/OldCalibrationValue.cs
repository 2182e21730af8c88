/*
 * Mutable value type holding x, y, roll and a DateTime, shown by date in the debugger.
 */
using System;

namespace CyreTo.JCamNet
{
    [System.Diagnostics.DebuggerDisplay("Date  = {date}")]
    public struct OldCalibrationValue
    {
        public double x;
        public double y;
        public double roll;
        public DateTime date;
    }
}

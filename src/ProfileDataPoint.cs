/*
 * Immutable profile point. X and Y are decoded from integer thousandths, and brightness is stored
 * as a ratio of the raw value to 2295. Brightness clamps that ratio to 0..1, and GrayScale turns
 * it into an opaque gray color.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Drawing;

namespace CyreTo.JCamNet
{
    [DebuggerDisplay("[{X}, {Y}]")]
    public struct ProfileDataPoint
    {
        private double x;
        private double y;
        private double brightness;

        internal ProfileDataPoint(BinaryReader reader)
        {
            // For example, a raw 12345 gives 12.345, and a raw brightness of 4590 gives 2.0.
            // Brightness clamps that to 1, while RawBrightness keeps 2.0.
            this.x = reader.ReadInt32() / 1000.0;
            this.y = reader.ReadInt32() / 1000.0;
            this.brightness = reader.ReadInt32() / 2295.0;
        }

        internal ProfileDataPoint(double x, double y, double brightness)
        {
            this.x = x;
            this.y = y;
            this.brightness = brightness;
        }

        public double X { get { return this.x; } }
        public double Y { get { return this.y; } }
        public double Brightness { get { return Math.Max(0, Math.Min(this.brightness, 1)); } }
        public double RawBrightness { get { return brightness; } }

        public Color GrayScale
        {
            get
            {
                // The cast truncates, so a brightness of 0.5 gives level 127.
                byte level = (byte)(255.0 * Brightness);
                return Color.FromArgb(level, level, level);
            }
        }
    }
}

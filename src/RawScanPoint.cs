/*
 * Immutable raw point of three 32-bit fields: a data value, a DataPointStatus and a brightness.
 * The values are kept unscaled and are either supplied directly or read in that order from a
 * BinaryReader.
 */
using System.IO;

namespace CyreTo.JCamNet
{
    public struct RawScanPoint
    {
        private int data;
        private DataPointStatus status;
        private int brightness;

        public RawScanPoint(int data, DataPointStatus status, int brightness)
        {
            this.data = data;
            this.status = status;
            this.brightness = brightness;
        }

        internal RawScanPoint(BinaryReader reader)
        {
            this.data = reader.ReadInt32();
            // The cast does not validate, so an int that matches no DataPointStatus member is kept
            // as it is.
            this.status = (DataPointStatus)reader.ReadInt32();
            this.brightness = reader.ReadInt32();
        }

        public int Data { get { return data; } }
        public DataPointStatus Status { get { return status; } }
        public int Brightness { get { return brightness; } }
    }
}

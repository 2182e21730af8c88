/*
 * Unprocessed scan read from a BinaryReader. The header holds location, send location, laser-on
 * time, time in head, input bits, flags and two reserved words, followed by a counted list of
 * RawScanPoint entries. Unlike Profile it has no sequence number or laser index. It is only built
 * from a reader, through the internal constructor.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Collections;

namespace CyreTo.JCamNet
{
    public class RawScan : IEnumerable<RawScanPoint>
    {
        private int location;
        private int sendLocation;
        private int laserOnTime;
        private int timeInHead;
        private InputFlags inputs;
        private int flags;
        private List<RawScanPoint> data;

        private RawScan()
        {
            data = new List<RawScanPoint>();
        }

        internal RawScan(BinaryReader reader)
            : this()
        {
            this.location = reader.ReadInt32();
            this.sendLocation = reader.ReadInt32();
            // Scaled by 10 as in Profile, so a raw 25 becomes 250.
            this.laserOnTime = reader.ReadInt32() * 10;
            this.timeInHead = reader.ReadInt32();
            // Only bits 5 to 7 (mask 0xE0) of the input word are kept.
            this.inputs = (InputFlags)(reader.ReadInt32() & 0xE0);
            this.flags = reader.ReadInt32();
            // Both reserved words are read and discarded so the reader reaches the point count.
            int reserved = reader.ReadInt32();
            int reserved2 = reader.ReadInt32();

            // A count of zero or a negative count leaves the scan with no points.
            int numberOfDataPoints = reader.ReadInt32();
            for (int i = 0; i < numberOfDataPoints; i++)
            {
                data.Add(new RawScanPoint(reader));
            }
        }

        public int Location { get { return location; } }
        public int SendLocation { get { return sendLocation; } }
        public int LaserOnTime { get { return laserOnTime; } }
        public int TimeInHead { get { return timeInHead; } }
        public InputFlags Inputs { get { return inputs; } }
        /// <summary>
        /// The flags are stored as a raw int and cast on each access.
        /// </summary>
        public ScanFlags Flags { get { return (ScanFlags)flags; } }
        public int NumberOfPoints { get { return data.Count; } }

        public IEnumerator<RawScanPoint> GetEnumerator()
        {
            return data.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return data.GetEnumerator();
        }

        public RawScanPoint this[int index]
        {
            get { return data[index]; }
        }
    }
}

/*
 * Holds one scan profile: a header of sequence number, location, timing, input bits, scan flags
 * and laser index, followed by a list of ProfileDataPoint entries. The points are exposed through
 * enumeration and an indexer. A profile is built either by reading from a BinaryReader in a fixed
 * field order or from values already decoded. Both routes first run the parameterless constructor,
 * which sets Z to 0 and creates an empty list. Z and Flags have internal setters, so code in this
 * assembly can change them after construction.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.IO;
using System.Collections;

namespace CyreTo.JCamNet
{
    [DebuggerDisplay("DataPoints = {Count}, Sequence = {SequenceNumber}, Z = {Z}")]
    public class Profile : IEnumerable<ProfileDataPoint>
    {
        private int reserved2;
        private List<ProfileDataPoint> data;

        public Profile()
        {
            this.Z = 0;
            data = new List<ProfileDataPoint>();
        }

        public Profile(BinaryReader reader)
            : this()
        {
            // The read order must match the wire layout. Each field is a 32-bit int in whatever
            // byte order the supplied reader uses.
            this.SequenceNumber = reader.ReadInt32();
            this.Location = reader.ReadInt32();
            this.SendLocation = reader.ReadInt32();
            // The raw laser-on time is scaled by 10, so 25 becomes 250.
            this.LaserOnTime = reader.ReadInt32() * 10;
            this.TimeInHead = reader.ReadInt32();
            // Only bits 5 to 7 (mask 0xE0) are kept, so a raw 0xFF becomes 0xE0.
            this.Inputs = (InputFlags)(reader.ReadInt32() & 0xE0);
            this.Flags = (ScanFlags)reader.ReadInt32();
            this.LaserIndex = reader.ReadInt32();
            // This field is read even though it is not exposed, so that the reader stays
            // positioned at the point count.
            this.reserved2 = reader.ReadInt32();

            // A count of zero or a negative count leaves the list empty. Otherwise exactly that
            // many points are read.
            int numberOfDataPoints = reader.ReadInt32();
            for (int i = 0; i < numberOfDataPoints; i++)
            {
                data.Add(new ProfileDataPoint(reader));
            }
        }

        /// <summary>
        /// The list reference is stored, not copied, so later changes the caller makes to it show
        /// in the profile. Unlike the reader path, inputs are not masked here, while laserOnTime is
        /// still scaled by 10.
        /// </summary>
        internal Profile(List<ProfileDataPoint> data, int sequenceNumber, int location, int sendLocation, int laserOnTime, int timeInHead,
            int inputs, ScanFlags flags, int laserIndex, int reserved)
            : this()
        {
            this.SequenceNumber = sequenceNumber;
            this.Location = location;
            this.SendLocation = sendLocation;
            this.LaserOnTime = laserOnTime * 10;
            this.TimeInHead = timeInHead;
            this.Inputs = (InputFlags)inputs;
            this.Flags = flags;
            this.LaserIndex = laserIndex;
            this.reserved2 = reserved;
            this.data = data;
        }

        public int SequenceNumber { get; private set; }
        public int Location { get; private set; }
        public int SendLocation { get; private set; }
        public int LaserOnTime { get; private set; }
        public InputFlags Inputs { get; private set; }
        public int TimeInHead { get; private set; }
        public ScanFlags Flags { get; internal set; }
        public int Count { get { return data.Count; } }
        public double Z { get;internal set; }
        public int LaserIndex { get; private set; }

        public IEnumerator<ProfileDataPoint> GetEnumerator()
        {
            return data.GetEnumerator();
        }

        System.Collections.IEnumerator IEnumerable.GetEnumerator()
        {
            return data.GetEnumerator();
        }

        public ProfileDataPoint this[int index]
        {
            // An index outside 0..Count-1 throws ArgumentOutOfRangeException from the list.
            get { return data[index]; }
        }
    }
}

/*
 * Reads big-endian network data. Integer reads pass through IPAddress.NetworkToHostOrder. Strings
 * are a 32-bit big-endian length followed by that many bytes in the reader's encoding, which is
 * ASCII by default. Float and double values are parsed from such strings, mirroring the formats
 * NetworkBinaryWriter produces.
 */
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;

namespace CyreTo.JCamNet
{
    internal class NetworkBinaryReader : BinaryReader
    {
        private Encoding encoding;

        public NetworkBinaryReader(Stream input)
            : this(input, Encoding.ASCII)
        {
        }

        internal NetworkBinaryReader(Stream input, Encoding encoding)
            : base(input, encoding)
        {
            this.encoding = encoding;
        }

        public override double ReadDouble()
        {
            // A fixed en-US culture makes '.' the decimal separator whatever the machine culture,
            // so "1.5" parses as 1.5. Text that is not a number throws FormatException.
            CultureInfo ci = new CultureInfo("en-US", false);
            string doubleString = this.ReadString();
            return double.Parse(doubleString, NumberStyles.Float, ci.NumberFormat);
        }

        public override float ReadSingle()
        {
            string floatString = this.ReadString();
            CultureInfo ci = new CultureInfo("en-US", false);
            return float.Parse(floatString, ci.NumberFormat);
        }

        public override short ReadInt16()
        {
            return IPAddress.NetworkToHostOrder(base.ReadInt16());
        }

        public override int ReadInt32()
        {
            return IPAddress.NetworkToHostOrder(base.ReadInt32());
        }

        public override long ReadInt64()
        {
            return IPAddress.NetworkToHostOrder(base.ReadInt64());
        }

        public override ushort ReadUInt16()
        {
            // The cast keeps the bit pattern, so wire bytes FF FF give 65535, not -1.
            return (ushort)IPAddress.NetworkToHostOrder(base.ReadInt16());
        }

        public override uint ReadUInt32()
        {
            return (uint)IPAddress.NetworkToHostOrder(base.ReadInt32());
        }

        public override ulong ReadUInt64()
        {
            return (ulong)IPAddress.NetworkToHostOrder(base.ReadInt64());
        }

        /// <summary>
        /// Replaces BinaryReader's 7-bit length prefix with a big-endian 32-bit one, so bytes 00 00
        /// 00 03 61 62 63 read as "abc". If the stream ends early, ReadBytes returns fewer bytes
        /// and the string is shorter.
        /// </summary>
        public override string ReadString()
        {
            int length = this.ReadInt32();
            return new string(encoding.GetChars(this.ReadBytes(length)));
        }
    }
}

/*
 * Counterpart of NetworkBinaryReader. Integers are written big-endian via HostToNetworkOrder, and
 * strings as a 32-bit length plus ASCII bytes. Doubles are written as round-trip "R" text in en-US
 * culture. Float and decimal are refused with NotSupportedException.
 */
using System;
using System.Globalization;
using System.Net;
using System.IO;
using System.Text;

namespace CyreTo.JCamNet
{
    internal class NetworkBinaryWriter : BinaryWriter
    {
        public NetworkBinaryWriter(Stream output)
            : base(output,Encoding.ASCII)
        {
        }

        public override void Write(float value)
        {
            throw new NotSupportedException();
        }

        public override void Write(double value)
        {
            // The "R" format gives text that parses back to the same double, so 0.1 is written as
            // "0.1" and then goes through the string overload.
            Write(value.ToString("R", CultureInfo.CreateSpecificCulture("en-US")));
        }

        public override void Write(string value)
        {
            // The prefix is the character count, and ASCII encoding produces one byte per
            // character, so prefix and payload agree. The byte[] overload of the base class adds
            // no prefix of its own.
            this.Write(value.Length);
            base.Write(Encoding.ASCII.GetBytes(value));
        }

        public override void Write(decimal value)
        {
            throw new NotSupportedException();
        }

        public override void Write(short value)
        {
            base.Write(IPAddress.HostToNetworkOrder(value));
        }

        public override void Write(int value)
        {
            base.Write(IPAddress.HostToNetworkOrder(value));
        }

        public override void Write(long value)
        {
            base.Write(IPAddress.HostToNetworkOrder(value));
        }

        public override void Write(ushort value)
        {
            // Casting to the signed type keeps the bits, so 65535 becomes -1 and is written as FF
            // FF.
            base.Write(IPAddress.HostToNetworkOrder((short)value));
        }

        public override void Write(uint value)
        {
            base.Write(IPAddress.HostToNetworkOrder((int)value));
        }

        public override void Write(ulong value)
        {
            base.Write(IPAddress.HostToNetworkOrder((long)value));
        }
    }
}

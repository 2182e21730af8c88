/*
 * Builds the configuration datagram that assigns a scanner its IP setup mode, IP address and
 * subnet mask. The scanner is chosen by a global broadcast, a cable id or a serial number. The
 * constructor picks that addressing mode from the id number alone. GetBytes writes the fields in a
 * fixed order into a zero-filled buffer of Constants.CONFIG_PACKET_SIZE bytes.
 */
using System;
using System.IO;
using System.Net;

namespace CyreTo.JCamNet
{
    internal class ConfigPacket
    {
        internal const byte TAG_END = 0xFF;
        internal const byte TAG_SUBNET_MASK = 0x01;

        private QueryType idType;
        private int idNumber;
        private ScannerIpSetup ipMode;
        private IPAddress ipAddress;
        private IPAddress netMask;

        internal ConfigPacket(int idNumber, ScannerIpSetup ipMode, IPAddress ipAddress, IPAddress netMask)
        {
            // -1 selects Global, any other value below 128 (negatives included) selects ID, and
            // 128 or more selects Serial; for example 42 gives ID and 5000 gives Serial.
            if (idNumber == -1)
            {
                idType = QueryType.Global;
            }
            else if (idNumber < 128)
            {
                idType = QueryType.ID;
            }
            else
            {
                idType = QueryType.Serial;
            }

            this.idNumber = idNumber;
            this.ipMode = ipMode;
            this.ipAddress = ipAddress;
            this.netMask = netMask;
        }

        internal byte[] GetBytes()
        {
            byte[] packetBuffer = new byte[Constants.CONFIG_PACKET_SIZE];
            // The MemoryStream wraps the fixed array, so it cannot grow, and bytes not written
            // stay zero.
            BinaryWriter writer = new BinaryWriter(new MemoryStream(packetBuffer));

            writer.Write(Constants.IPSETUP_MAGIC);
            writer.Write((byte)PacketType.Config);
            writer.Write((byte)idType);
            writer.Write(idNumber);
            writer.Write((byte)ipMode);
            writer.Write(BitConverter.ToUInt32(ipAddress.GetAddressBytes(), 0));
            // A TAG_END byte closes the fixed fields, the mask follows as a tag, length (4) and
            // value triple, and two TAG_END bytes close the packet.
            writer.Write(TAG_END);
            writer.Write(TAG_SUBNET_MASK);
            writer.Write((byte)sizeof(uint));
            writer.Write(BitConverter.ToUInt32(netMask.GetAddressBytes(), 0));
            writer.Write(TAG_END);
            writer.Write(TAG_END);

            return packetBuffer;
        }
    }
}

/*
 * Parses a scanner's reply to a discovery query into read-only fields: MAC address, IP setup mode,
 * IP address, serial number, cable id, status, firmware build and an ASCII options string. The
 * constructor checks the magic number and packet type first and throws InvalidDataException on a
 * mismatch. Only then does it read the remaining fields in a fixed little-endian order.
 * BaseIPAddress undoes the cable-id offset that applies when the scanner addresses itself by cable
 * id.
 */
using System;
using System.IO;
using System.Net;
using System.Text;

namespace CyreTo.JCamNet
{
    public class DiscoveryResponse
    {
        private readonly ScannerIpSetup currentIpSetup;

        private readonly IPAddress ipAddress;
        private readonly uint serialNumber;
        private readonly byte cableId;
        private readonly byte status;
        private readonly uint build;
        private readonly byte[] macAddress;
        private readonly string options;

        internal DiscoveryResponse(byte[] packetData)
        {
            // BinaryReader reads little-endian, and a packet shorter than the fields makes the
            // reads throw EndOfStreamException.
            BinaryReader reader = new BinaryReader(new MemoryStream(packetData), Encoding.ASCII);
            uint commandHeader = reader.ReadUInt32();
            var packetType = (PacketType)reader.ReadByte();

            if (commandHeader != Constants.IPSETUP_MAGIC || packetType != PacketType.Response)
            {
                throw new InvalidDataException("Invalid packet received");
            }

            macAddress = reader.ReadBytes(6);
            currentIpSetup = (ScannerIpSetup)reader.ReadByte();
            ipAddress = new IPAddress(reader.ReadUInt32());
            serialNumber = reader.ReadUInt32();
            cableId = reader.ReadByte();
            status = reader.ReadByte();
            build = reader.ReadUInt32();

            // ReadBytes returns fewer bytes if the packet ends early. The text stops at the first
            // zero byte, or uses the whole block when there is none, so "ABC\0..." gives "ABC".
            byte[] optionsBytes = reader.ReadBytes(Constants.OPTIONS_SIZE);
            int optionsLength = Array.FindIndex(optionsBytes, b => b == 0);
            options = new string(Encoding.ASCII.GetChars(optionsBytes, 0, optionsLength < 0 ? optionsBytes.Length : optionsLength));
        }
        private string Options { get { return options; } }
        public byte[] MacAddress { get { return macAddress; } }
        public byte Status { get { return status; } }
        public ScannerIpSetup CurrentIpSetup { get { return currentIpSetup; } }
        public IPAddress IPAddress { get { return ipAddress; } }
        public IPAddress BaseIPAddress
        {
            get
            {
                if (CurrentIpSetup == ScannerIpSetup.ByCableId)
                {
                    var bytes = ipAddress.GetAddressBytes();
                    if (bytes[3] > cableId)
                    {
                        bytes[3] = (byte)(bytes[3] - cableId);
                        return new IPAddress(bytes);
                    }
                    throw new Exception("Invalid scanner configuration packet retrieved.");
                }
                return ipAddress;
            }
        }
        /// <summary>
        /// The casts reinterpret the unsigned bits, so values above int.MaxValue come out negative.
        /// </summary>
        public int SerialNumber { get { return (int)serialNumber; } }
        public int CableId { get { return cableId; } }
        public int FirmwareVersion { get { return (int)build; } }
    }
}

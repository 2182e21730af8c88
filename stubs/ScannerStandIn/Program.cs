/*
 * Stand-in for the scanner device, not its software: simulates one or several scanners on
 * loopback so that the library can run here. The scanner with cable id c listens for TCP on port
 * 24334 at the base address with c added to its last byte, as Scanner.Connect(base, cableId)
 * computes; discovery and IP set-up are answered on UDP port 30127 at the listen address
 * (127.0.0.1 unless told otherwise), in the layouts of QueryPacket, ConfigPacket and
 * DiscoveryResponse.
 *
 * Usage: ScannerStandIn.exe [--udp ADDRESS] [BASE-ADDRESS] [CABLE-ID ...]
 * It runs until every simulated scanner has been sent EXIT, or until it is stopped.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace ScannerStandIn
{
    public class StandIn : IDisposable
    {
        public const int DiscoveryPort = 30127;
        private const uint Magic = 2720247423u;
        private const byte Query = 0, Response = 1, Config = 2;
        private const int PacketSize = 538;

        private readonly UdpClient udp;

        public StandIn(IPAddress baseAddress, IEnumerable<short> cableIds, IPAddress udpAddress)
        {
            Scanners = new List<SimulatedScanner>();
            foreach (short cableId in cableIds)
            {
                byte[] bytes = baseAddress.GetAddressBytes();
                bytes[3] += (byte)cableId;
                Scanners.Add(new SimulatedScanner(new IPAddress(bytes), cableId, 1000 + cableId));
            }
            if (!IPAddress.IsLoopback(udpAddress))
            {
                throw new ArgumentException("The stand-in listens on loopback (127.0.0.x) only, not on " + udpAddress);
            }
            udp = new UdpClient();
            udp.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            udp.Client.Bind(new IPEndPoint(udpAddress, DiscoveryPort));
            new Thread(Discover) { IsBackground = true }.Start();
        }

        public List<SimulatedScanner> Scanners { get; private set; }

        public void Dispose()
        {
            udp.Close();
            foreach (SimulatedScanner scanner in Scanners) scanner.Stop();
        }

        private void Discover()
        {
            try
            {
                while (true)
                {
                    IPEndPoint sender = new IPEndPoint(IPAddress.Any, 0);
                    BinaryReader reader = new BinaryReader(new MemoryStream(udp.Receive(ref sender)));
                    if (reader.ReadUInt32() != Magic) continue;
                    byte packetType = reader.ReadByte();
                    byte idType = reader.ReadByte();
                    int id = reader.ReadInt32();
                    List<SimulatedScanner> targets;
                    lock (Scanners)
                    {
                        targets = Scanners.Where(s => !s.Stopped && (idType == 0 || (idType == 1 && s.CableId == id)
                            || (idType == 2 && s.SerialNumber == id))).ToList();
                    }
                    if (packetType == Query)
                    {
                        IPEndPoint destination = new IPEndPoint(sender.Address, reader.ReadInt32());
                        foreach (SimulatedScanner scanner in targets)
                        {
                            byte[] response = Describe(scanner);
                            udp.Send(response, response.Length, destination);
                        }
                    }
                    else if (packetType == Config)
                    {
                        Configure(reader, targets);
                    }
                }
            }
            catch (SocketException) { }
            catch (ObjectDisposedException) { }
        }

        private static byte[] Describe(SimulatedScanner scanner)
        {
            byte[] packet = new byte[PacketSize];
            BinaryWriter writer = new BinaryWriter(new MemoryStream(packet));
            writer.Write(Magic);
            writer.Write(Response);
            writer.Write(new byte[] { 0x02, 0x00, 0x5E, 0x00, (byte)(scanner.SerialNumber >> 8), (byte)scanner.SerialNumber });
            writer.Write(scanner.IpSetup);
            writer.Write(scanner.ReportedAddress.GetAddressBytes());
            writer.Write((uint)scanner.SerialNumber);
            writer.Write((byte)scanner.CableId);
            // The status byte and the firmware version 600 are constants in this stub, whereas a
            // real scanner reports its actual state and installed firmware.
            writer.Write((byte)0); // status: normal
            writer.Write(600u);
            writer.Write(Encoding.ASCII.GetBytes("lasers=" + SimulatedScanner.LaserCount + ";stand-in"));
            return packet;
        }

        /// <summary>Static (0) and ByCableId (1) set mode, address and mask; SetCableId (2) takes the
        /// cable id from the address's last byte; ClearCableId (3) clears it.</summary>
        private void Configure(BinaryReader reader, List<SimulatedScanner> targets)
        {
            byte mode = reader.ReadByte();
            IPAddress address = new IPAddress(reader.ReadBytes(4));
            IPAddress netmask = null;
            reader.ReadByte(); // TAG_END after the address
            if (reader.ReadByte() == 0x01 && reader.ReadByte() == 4)
            {
                netmask = new IPAddress(reader.ReadBytes(4));
            }
            lock (Scanners)
            {
                foreach (SimulatedScanner scanner in targets)
                {
                    if (mode <= 1)
                    {
                        scanner.IpSetup = mode;
                        scanner.ConfiguredAddress = address;
                        scanner.Netmask = netmask ?? scanner.Netmask;
                    }
                    else if (mode == 2)
                    {
                        scanner.CableId = address.GetAddressBytes()[3];
                    }
                    else if (mode == 3)
                    {
                        scanner.CableId = 0;
                    }
                }
            }
        }
    }

    public static class Program
    {
        public static int Main(string[] args)
        {
            List<string> arguments = args.ToList();
            IPAddress udpAddress = IPAddress.Loopback;
            int option = arguments.IndexOf("--udp");
            if (option >= 0)
            {
                udpAddress = IPAddress.Parse(arguments[option + 1]);
                arguments.RemoveRange(option, 2);
            }
            IPAddress baseAddress = arguments.Count > 0 ? IPAddress.Parse(arguments[0]) : IPAddress.Loopback;
            short[] cableIds = arguments.Skip(1).Select(short.Parse).DefaultIfEmpty((short)0).ToArray();

            using (StandIn standIn = new StandIn(baseAddress, cableIds, udpAddress))
            {
                foreach (SimulatedScanner scanner in standIn.Scanners)
                {
                    Console.WriteLine("Scanner serial {0}, cable id {1}: tcp {2}:{3}", scanner.SerialNumber,
                        scanner.CableId, scanner.ListenAddress, SimulatedScanner.Port);
                }
                Console.WriteLine("Discovery: udp {0}:{1}", udpAddress, StandIn.DiscoveryPort);
                while (standIn.Scanners.Any(s => !s.Stopped))
                {
                    Thread.Sleep(200);
                }
            }
            return 0;
        }
    }
}

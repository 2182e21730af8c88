/*
 * Discovers and configures scanners over UDP broadcast. Two static, lazily created clients are
 * shared by every call: a sender connected to the broadcast address on the IP-config port, and a
 * receiver bound to an auto-assigned port with a receive timeout. A search builds a query packet
 * carrying the receiver's port, broadcasts it, then turns each reply into a DiscoveryResponse and
 * hands it to a callback until the socket times out. The config methods broadcast a ConfigPacket
 * and read no reply. SetScannerNetworkIpAddress replaces both clients with ones bound to a chosen
 * local address, so later calls go through those.
 */
using CyreTo.JCamNet;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;

namespace CyreTo.JCamNet
{
    /// <summary>
    /// Used to transmit and receive broadcast packets to and from the JCam. Contains all the fields necessary for configuring
    /// a Thunder JCam.
    /// </summary>
    public static class ScannerConfig
    {
        #region Public Fields
        /// <summary>udp client set to IPAddress.Broadcast which will set SO_BROADCAST by default.</summary>
        private static IUdpClient udpBroadcast;

        /// <summary>
        /// Milliseconds, because it is assigned to Socket.ReceiveTimeout; each Receive waits up to
        /// one second, so a search ends one second after the last packet, or one second after the
        /// query if nothing answers.
        /// </summary>
        internal static int ReceiveTimeout { get { return 1000; } }

        // This is actually just for testing.  I want to see if I can build Scanner tests without actually having tons of hardware.
        internal static IUdpClient BroadcastHelper
        {
            get
            {
                // The client is created on first use only; once SetScannerNetworkIpAddress or the
                // setter has filled the field, that client is returned instead.
                if (udpBroadcast == null)
                {
                    udpBroadcast = new LocalUdpClient();
                    // Connecting fixes the destination, so each Send through this client needs no
                    // endpoint and goes to the broadcast address on IPCONFIG_PORT.
                    udpBroadcast.Connect(new IPEndPoint(BroadcastAddress, Constants.IPCONFIG_PORT));
                }
                return udpBroadcast;
            }
            set { udpBroadcast = value; }
        }

        /// <summary>IPAddress.Broadcast, unless JCAMNET_BROADCAST_ADDRESS names another address.</summary>
        private static IPAddress BroadcastAddress
        {
            get
            {
                string address = Environment.GetEnvironmentVariable("JCAMNET_BROADCAST_ADDRESS");
                return address == null ? IPAddress.Broadcast : IPAddress.Parse(address);
            }
        }

        /// <summary>udp client listening on any address and range of ports for packets on broadcast.</summary>
        private static IUdpClient udpReceiver;

        /// <summary>Returns all available units that respond to a broadcast packet.</summary>
        public static List<DiscoveryResponse> FindAllScanners()
        {
            // A negative id selects a global query, so every scanner that replies before the
            // timeout ends up in the list.
            return FindScanners(-1);
        }

        /// <summary>
        /// Succeeds only when exactly one response arrives; zero or several throw
        /// ScannerCommunicationException. For ids 0 to 127 the search listens until the timeout, so
        /// two replies give the second error. For ids of 128 and up the search stops after the
        /// first accepted reply, so only the zero case can fail.
        /// </summary>
        public static DiscoveryResponse FindScanner(int id)
        {
            List<DiscoveryResponse> discoveredScanners = FindScanners(id);

            if (discoveredScanners.Count == 0)
                throw new ScannerCommunicationException(String.Format("Could not find scanner id {0}.", id));
            else if (discoveredScanners.Count == 1)
                return discoveredScanners[0];
            else
                throw new ScannerCommunicationException(String.Format("Multiple scanners responded to id {0}.", id));
        }

        #endregion

        #region Public Method(s)
        /// <summary>returns all available units that respond to a broadcast packet</summary>
        private static List<DiscoveryResponse> FindScanners(int id)
        {
            List<DiscoveryResponse> list = new List<DiscoveryResponse>();
            // list.Add is the callback, so every accepted reply is stored; a serial query adds at
            // most one because the loop stops after its first valid reply.
            FindScanners(id, list.Add);

            return list;
        }

        /// <summary>Sets the IP address to be used to communicate with Scanners.  Defaults to IPAddress.Any.
        /// Call this before attempting to find or communicate with any Scanners.</summary>
        /// <param name="scannerNetworkIpAddress"></param>
        public static void SetScannerNetworkIpAddress(IPAddress scannerNetworkIpAddress)
        {
            // New clients are made on every call; any that the lazy getters or an earlier call
            // created are closed first.
            if (udpBroadcast != null) udpBroadcast.Client().Close();
            if (udpReceiver != null) udpReceiver.Client().Close();
            udpBroadcast = new LocalUdpClient();
            // Binding to the chosen address with port 0 happens before Connect, so broadcasts
            // carry that address as their source.
            udpBroadcast.Client().Bind(new IPEndPoint(scannerNetworkIpAddress, 0));
            udpBroadcast.Connect(new IPEndPoint(BroadcastAddress, Constants.IPCONFIG_PORT));
            udpReceiver = new LocalUdpClient();
            udpReceiver.EnableBroadcast(true);
            // Same 1000 ms timeout as the lazy receiver; FindScanners depends on it to end its
            // read loop.
            udpReceiver.Client().ReceiveTimeout = ReceiveTimeout;
            udpReceiver.Client().Bind(new IPEndPoint(scannerNetworkIpAddress, 0));    // Port 0 is auto assigned
        }

        /// <summary>
        /// Called once per accepted reply, synchronously inside the receive loop, so a slow handler
        /// delays the next Receive.
        /// </summary>
        public delegate void ScannerResponseDelegate(DiscoveryResponse response);

        internal static IUdpClient ListeningHelper
        {
            get
            {
                // The lazy default binds to IPAddress.Any, so replies arriving on any local
                // interface are accepted.
                if (udpReceiver == null)
                {
                    udpReceiver = new LocalUdpClient();
                    udpReceiver.EnableBroadcast(true);
                    udpReceiver.Client().ReceiveTimeout = ReceiveTimeout;
                    udpReceiver.Client().Bind(new IPEndPoint(IPAddress.Any, 0));    // Port 0 is auto assigned
                }
                return udpReceiver;
            }
            set { udpReceiver = value; }
        }

        /// <summary>Will broadcast a global message querying all active scanners.  Waits and reports
        /// from discovered scanners until no answer is received.</summary>
        /// <param name="srh">A method delegate that accepts a DiscoveryResponse as a parameter</param>
        public static void FindAllScanners(ScannerResponseDelegate srh)
        {
            // Same global search as FindAllScanners(), but each reply is streamed to srh instead
            // of being gathered into a list; a null srh just waits out the timeout.
            FindScanners(-1, srh);
        }

        /// <summary>
        /// This is the workhorse querying function.  id = -1 does a broadcast message, list.Add is the callback.
        /// </summary>
        internal static void FindScanners(int id, ScannerResponseDelegate srh)
        {
            QueryType query; // Short circuit if you know the scanner ID

            // Examples: id -1 gives Global with 0 sent as the id; id 42 gives ID; id 5000 gives
            // Serial. Only Serial ends the loop at the first valid reply.
            if (id < 0)
            {
                query = QueryType.Global;
                // Reset so the packet never carries a negative id.
                id = 0;
            }
            else if (id < 128)
                query = QueryType.ID;
            else
                query = QueryType.Serial;

            // Reading the listener first forces it to be created and bound, so its auto-assigned
            // port is known before the query goes out.
            IPEndPoint localEndpoint = ListeningHelper.LocalEndpoint();
            
            QueryPacket packet = new QueryPacket(query, id);
            // Replies are sent to the receiver's port, not to the sending socket, which is why the
            // loop below reads from ListeningHelper.
            packet.ResponsePort = localEndpoint.Port;

            byte[] bytes = packet.GetBytes();

            // If there are no scanners then we just time out here.  I think that's OK.
            BroadcastHelper.Send(bytes, bytes.Length);

            // Global and ID queries leave the loop only through the timeout exception; a serial
            // query also leaves through the break once a valid reply is handled.
            try
            {
                while (true)
                {
                    // A fresh endpoint on each pass; Receive overwrites it with the sender's
                    // address, which is not used further.
                    IPEndPoint endpoint = new IPEndPoint(IPAddress.Any, 0);
                    byte[] packetBytes = ListeningHelper.Receive(ref endpoint);

                    try
                    {
                        // When srh is null no DiscoveryResponse is built, so no packet is rejected
                        // as malformed and a serial query stops at the first packet of any
                        // content.
                        if (srh != null)
                        {
                            srh(new DiscoveryResponse(packetBytes));
                        }

                        // We are done when we receive a response to our query
                        if (query == QueryType.Serial)
                            break;     // This breaks out of the while loop we are in
                    }
                    catch (System.IO.InvalidDataException)
                    {
                        // ignore malformed packets; keep checking for the actual response
                        continue;
                    }
                }
            }
            catch (System.Net.Sockets.SocketException ex)
            {
                // This is here because we are relying on the recieve timeout to poll for the response, not waiting.
                if (ex.ErrorCode != (int)SocketError.TimedOut)
                    throw;
            }
        }

        /// <summary>Used to commit ip configuration to non-volatile memory (EEPROM)
        /// Does not set ip and netmask on the currently connected unit, cannot do that via UDP.
        /// If you call this after scanner is connected, there is no reason to Disconnect();
        /// and re-connect.  Calls to SendParameters and SendCalibration will re-try connections to a wrong IP.
        /// Recommended that ipConfig is called prior to connecting to a scanner.
        /// </summary>
        /// <param name="idNumber">The new id/serial number to assign scanner.</param>
        /// <param name="ipMode">The format of the ip address to assign the scanner.</param>
        /// <param name="ipAddress">The IP address to configure the scanner with.</param>
        /// <param name="netMask">The subnet mask to configure the scanner with.</param>
        public static void SetScannerIpAddress(int idNumber, ScannerIpSetup ipMode, IPAddress ipAddress, IPAddress netMask)
        {
            // The packet is broadcast, so the target scanner is picked by idNumber inside the
            // packet, not by destination address.
            ConfigPacket packet = new ConfigPacket(idNumber, ipMode, ipAddress, netMask);
            byte[] bytes = packet.GetBytes();
            
            // Not checking reply
            BroadcastHelper.Send(bytes, bytes.Length);
        }

        /// <summary>Maps a scanner to a cable ID.  This allows multicable systems to use all scanners with the same local IP (192.168.1.11) 
        /// by mapping an IP octet to the cable ID (second octet).  The intended use is a computer with multiple NICs or a network switch between
        /// a set of scanners and the actual computer.</summary>
        /// <param name="serialNumber">serial number of the scanner</param>
        /// <param name="cableId">cable id between 1 and 32 inclusive</param>
        public static void SetScannerCableId(int serialNumber, byte cableId)
        {
            ConfigPacket packet = new ConfigPacket(serialNumber, ScannerIpSetup.SetCableId, new IPAddress(IPAddress.HostToNetworkOrder((int)cableId)), IPAddress.None);
            byte[] bytes = packet.GetBytes();

            // Not checking reply
            BroadcastHelper.Send(bytes, bytes.Length);
        }

        /// <summary>Removes a scanner from the cable ID map if it exists in the cached cable ids in FindScanners()</summary>
        /// <param name="serialNumber">serial number of the scanner</param>
        public static void ClearScannerCableId(int serialNumber)
        {
            // Both address fields hold IPAddress.None; only the serial number and the ClearCableId
            // mode vary.
            ConfigPacket packet = new ConfigPacket(serialNumber, ScannerIpSetup.ClearCableId, IPAddress.None, IPAddress.None);
            byte[] bytes = packet.GetBytes();

            // Not checking reply
            BroadcastHelper.Send(bytes, bytes.Length);
        }
        #endregion
    }

    /// <summary>
    /// Production IUdpClient whose members each forward to a single UdpClient; tests can swap it
    /// out through the BroadcastHelper and ListeningHelper setters.
    /// </summary>
    internal class LocalUdpClient : IUdpClient
    {
        #region IUdpClient Members
        /// <summary>
        /// Created with no local endpoint, so callers can still Bind through Client() before the
        /// first send or receive.
        /// </summary>
        private UdpClient udpClient = new UdpClient();

        public byte[] Receive(ref IPEndPoint endpoint)
        {
            return udpClient.Receive(ref endpoint);
        }

        public int Send(byte[] buffer, int length)
        {
            return udpClient.Send(buffer, length);
        }

        public Socket Client()
        {
            return udpClient.Client;
        }

        public void EnableBroadcast(bool b)
        {
            udpClient.EnableBroadcast = b;
        }

        public void Connect(System.Net.IPEndPoint endpoint)
        {
            udpClient.Connect(endpoint);
        }

        /// <summary>
        /// Returns the bound socket's endpoint; FindScanners reads its Port only after the listener
        /// has been bound to port 0 and given a real port.
        /// </summary>
        public IPEndPoint LocalEndpoint()
        {
            return (IPEndPoint)udpClient.Client.LocalEndPoint;
        }

        #endregion
    }
}

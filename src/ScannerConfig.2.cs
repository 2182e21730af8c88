using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;

namespace CyreTo.JCamNet
{
    /// <summary>
    /// Seam over the UDP socket so discovery and configuration can run against a substitute client;
    /// BroadcastHelper and ListeningHelper accept any implementation.
    /// </summary>
    public interface IUdpClient
    {
        void Connect(IPEndPoint endpoint);
        int Send(byte[] buffer, int length);
        byte[] Receive(ref IPEndPoint endpoint);
        Socket Client();
        void EnableBroadcast(bool b);
        //note: not the same as Client().LocalEndPoint/(.RemoteEndPoint)
        IPEndPoint LocalEndpoint();
    }
    /// <summary>
    /// Default IUdpClient that forwards every call to one System.Net.Sockets.UdpClient created with
    /// the instance.
    /// </summary>
    internal class LocalUdpClient : IUdpClient
    {
        UdpClient udpClient = new UdpClient();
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
        public void Connect(IPEndPoint endpoint)
        {
            udpClient.Connect(endpoint);
        }
        /// <summary>
        /// Reads the bound socket's local endpoint, so it holds a real port only after Bind or
        /// Connect has run.
        /// </summary>
        public IPEndPoint LocalEndpoint()
        {
            return (IPEndPoint)udpClient.Client.LocalEndPoint;
        }
    }

    /// <summary>
    /// Specifies the type of ip addressing used by a sensor (PoE devices only)
    /// </summary>
    public enum ScannerIpSetup : byte
    {
        Static = 0,
        ByCableId = 1
    }

    /// <summary>
    /// Methods for establishing valid IP parameters of sensors on the network
    /// </summary>
    public static class ScannerConfig
    {
        static IUdpClient udpBroadcast;
        static IUdpClient udpReceiver;
        /// <summary>
        /// Milliseconds; each Receive in FindScanners waits at most this long, and the first silent
        /// wait ends the search.
        /// </summary>
        internal static int ReceiveTimeout { get { return 1000; } }
        internal static IUdpClient BroadcastHelper
        {
            get
            {
                // Created lazily and shared by every call; the connect target is the limited
                // broadcast address on the same port as Constants.IPCONFIG_PORT.
                if (udpBroadcast == null)
                {
                    udpBroadcast = new LocalUdpClient();
                    udpBroadcast.Connect(new IPEndPoint(IPAddress.Broadcast, 30127));
                }
                return udpBroadcast;
            }
            // Replacing the client here swaps the one used by all later calls in the process.
            set { udpBroadcast = value; }
        }
        internal static IUdpClient ListeningHelper
        {
            get
            {
                // The timeout must be set before any Receive, otherwise the loop in FindScanners
                // would block for good once scanners stop replying.
                if (udpReceiver == null)
                {
                    udpReceiver = new LocalUdpClient();
                    udpReceiver.EnableBroadcast(true);
                    udpReceiver.Client().ReceiveTimeout = ReceiveTimeout;
                    // allow OS to choose free port
                    udpReceiver.Client().Bind(new IPEndPoint(IPAddress.Any, 0));
                }
                // Bound to port 0, so each new receiver gets its own OS-chosen port; FindScanners
                // sends that port in the query as the reply target.
                return udpReceiver;
            }
            set { udpReceiver = value; }
        }

        /// <summary>
        /// Find one or more scanners on the network.
        /// The network must not include JCamNetLib simulators when calling this method.
        /// </summary>
        /// <returns>Returned IDs will be unique</returns>
        public static List<DiscoveryResponse> FindAllScanners()
        {
            return FindScanners(-1);
        }
        /// <summary>
        /// Find a single scanner on the network.
        /// </summary>
        /// <param name="id"></param>
        /// <returns>A scanner has matched, or the network is misconfigured</returns>
        public static DiscoveryResponse FindScanner(int id)
        {
            // Exactly one match is required; zero or several replies both throw
            // ScannerCommunicationException.
            List<DiscoveryResponse> sensors = FindScanners(id);
            if (sensors.Count == 0)
                throw new ScannerCommunicationException(string.Format("Could not find scanner id {0}.", id));
            if (sensors.Count == 1)
                return sensors[0];
            throw new ScannerCommunicationException(string.Format("Multiple scanners responded to id {0}.", id));
        }
        /// <summary>
        /// Find one or more scanners on the network.
        /// Each discovered scanner calls the ScannerResponseDelegate
        /// The network must not include JCamNetLib simulators when calling this method.
        /// </summary>
        /// <param name="id">-1: all scanners.  0..127 scanner id.  128... scanner serial</param>
        static List<DiscoveryResponse> FindScanners(int id)
        {
            List<DiscoveryResponse> responses = new List<DiscoveryResponse>();
            FindScanners(id, (response) => responses.Add(response));
            return responses;
        }
        /// <summary>
        /// Find all scanners on the network.
        /// Each discovered scanner calls the ScannerResponseDelegate
        /// </summary>
        /// <param name="srh">Callback function to handle each response during find operation</param>
        public static void FindAllScanners(ScannerResponseDelegate srh)
        {
            FindScanners(-1, srh);
        }
        /// <summary>
        /// id below 0 asks all scanners, 0..127 asks by id, 128 and above asks by serial. The
        /// callback may be null, in which case replies are read and dropped.
        /// </summary>
        internal static void FindScanners(int id, ScannerResponseDelegate srh)
        {
            QueryType queryType;
            if (id < 0)
            {
                queryType = QueryType.Global;
                // A global query carries 0 in its id field.
                id = 0;
            }
            else if (id < 128)
                queryType = QueryType.ID;
            else queryType = QueryType.Serial;
            // Taking the local endpoint reads ListeningHelper first, so the receiver is bound and
            // has its port before the query goes out.
            IPEndPoint sender = ListeningHelper.LocalEndpoint();
            QueryPacket query = new QueryPacket(queryType, id);
            query.ResponsePort = sender.Port;
            byte[] data = query.GetBytes();
            BroadcastHelper.Send(data, data.Length);
            try
            {
                while (true)
                {
                    //wait up to ReceiveTimeout for a scanner to respond
                    IPEndPoint epOrphan = new IPEndPoint(IPAddress.Any, 0);
                    // Replies are taken from any sender; the sender's address is not checked
                    // against the query.
                    byte[] response = ListeningHelper.Receive(ref epOrphan);
                    try
                    {
                        //response can throw InvalidDataException
                        if (srh != null)
                            srh(new DiscoveryResponse(response));
                        // A serial query expects a single scanner, so it stops at the first valid
                        // reply instead of waiting for the timeout.
                        if (queryType == QueryType.Serial) break;
                    }
                    catch (InvalidDataException) { }
                }
            }
            catch (SocketException e)
            {
                // 10060 is the Winsock timeout code: no reply arrived within ReceiveTimeout, which
                // is the normal end of a search. Any other socket error is rethrown.
                if (e.ErrorCode == 10060)
                    return;
                throw;
            }
        }
        /// <summary>Used with FindAllScanners method</summary>
        /// <param name="response"></param>
        public delegate void ScannerResponseDelegate(DiscoveryResponse response);

        /// <summary>
        /// Set key network parameters for the sensor.
        /// POE scanners only.
        /// </summary>
        /// <param name="idNumber">Unique id of scanner.  Ids can be between 0 and 127</param>
        /// <param name="ipMode">Indicates the IP assignment is static or by CableId</param>
        /// <param name="ipAddress">The polled IP address</param>
        /// <param name="netMask">The associated netmask of the ipAddress</param>
        public static void SetScannerIpAddress(int idNumber, ScannerIpSetup ipMode, IPAddress ipAddress, IPAddress netMask)
        {
            // Sent by broadcast without waiting for an acknowledgement, so nothing confirms the
            // scanner applied the settings.
            ConfigPacket config = new ConfigPacket(idNumber, ipMode, ipAddress, netMask);
            byte[] data = config.GetBytes();
            BroadcastHelper.Send(data, data.Length);
        }
    }

    internal enum PacketType : byte
    {
        Query = 0,
        Response,
        Config,
        CableID,
    }
    /// <summary>Used internally with ScannerConfig</summary>
    internal enum QueryType : byte
    {
        Global = 0,
        Serial = 2,
        ID = 1
    }
}

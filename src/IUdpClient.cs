/*
 * Covers the UdpClient operations ScannerConfig uses, namely connect, send, receive, raw Socket
 * access, the broadcast switch and the local endpoint, so its static helpers can hold either
 * LocalUdpClient or a test substitute.
 */
using System.Net;
using System.Net.Sockets;

namespace CyreTo.JCamNet
{
    /// <summary>NOT PART OF PUBLIC API!  
    /// Interface for testing purposes.  We can mock a UDP listener for our tests this way.</summary>
    public interface IUdpClient
    {
        /// <summary>don't remember why there is a connect rather than passing IP to send.
        /// don't think it is supported by mocked class.</summary>
        /// <param name="endpoint"></param>
        void Connect(IPEndPoint endpoint);

        int Send(byte[] buffer, int length);

        byte[] Receive(ref IPEndPoint endpoint);

        Socket Client();

        void EnableBroadcast(bool b);

        /// <summary>
        /// FindScanners sends this endpoint's port as the reply port, so a substitute must return a
        /// non-null endpoint.
        /// </summary>
        IPEndPoint LocalEndpoint();
    }
}

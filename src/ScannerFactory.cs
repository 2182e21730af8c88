/*
 * Connect forwards to the static connector delegate, which starts as Scanner.Connect and can be
 * replaced to supply other IProfileProvider arrays.
 */
using System.Net;

namespace CyreTo.JCamNet
{
    public delegate IProfileProvider[] Connector(IPAddress baseIp, params short[] CableIds);

    public class ScannerFactory
    {
        /// <summary>
        /// A new assignment to this field changes every later Connect call in the process.
        /// </summary>
        public static Connector connector = new Connector(Scanner.Connect);

        public static IProfileProvider[] Connect(IPAddress baseIp, params short[] CableIds)
        {
            return connector(baseIp, CableIds);
        }
    }
}

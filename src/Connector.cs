/*
 * Delegate taking a base IPAddress and any number of short cable ids, and returning an
 * IProfileProvider array.
 */
using System.Net;

namespace CyreTo.JCamNet
{
    public delegate IProfileProvider[] Connector(IPAddress baseIp, params short[] CableIds);
}

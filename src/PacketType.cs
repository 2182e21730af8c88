/*
 * Byte codes for discovery packets: FindScanners picks a QueryType from the id, and PacketType
 * marks the kind of each packet. QueryType is declared out of numeric order.
 */
using System.Net.Sockets;

namespace CyreTo.JCamNet
{
    internal enum QueryType : byte
    {
        Global = 0,
        Serial = 2,
        ID = 1
    }

/// <summary>
/// This is the type of data structure sent or received by a CyreTo device defined at the beginning of every packet.
/// </summary>
    internal enum PacketType : byte
    {
        Query = 0,
        Response = 1,
        Config = 2,
        CableID = 3
    }
}

/*
 * Builds the discovery query datagram: magic number, query type, the serial number or cable id to
 * match, and the port for the reply. The fields are written little-endian at the start of a
 * 538-byte buffer. The constructor rejects negative ids only for Serial and ID queries, so other
 * query types accept the default -1. Both settable properties can be changed before GetBytes is
 * called.
 */
using System;
using System.IO;

namespace CyreTo.JCamNet
{
    internal class QueryPacket
    {
        internal readonly QueryType queryType;

        internal int serialNumberOrCableId;
        internal int responsePort;

        public QueryPacket(QueryType queryType, int serialNumberOrCableId = -1)
        {
            // Only negative values are checked, so 0 is accepted for Serial and ID queries.
            if (serialNumberOrCableId < 0)
            {
                if (queryType == QueryType.Serial)
                {
                    throw new ArgumentException(string.Format("For query type {0}, a Serial Number >0 is required.", queryType));
                }
                if (queryType == QueryType.ID)
                {
                    throw new ArgumentException(string.Format("For query type {0}, a Cable Id > 0 is required.", queryType));
                }
            }
            this.serialNumberOrCableId = serialNumberOrCableId;
            this.queryType = queryType;
        }

        public int SerialNumberOrCableId { get { return serialNumberOrCableId; } set { serialNumberOrCableId = value; } }
        public int ResponsePort { get { return responsePort; } set { responsePort = value; } }
        public byte[] GetBytes()
        {
            // Bytes after the four fields stay zero, padding the datagram to its fixed length.
            byte[] packetBuffer = new byte[538];
            BinaryWriter writer = new BinaryWriter(new MemoryStream(packetBuffer));

            writer.Write(Constants.IPSETUP_MAGIC);
            writer.Write((byte)PacketType.Query);
            writer.Write((byte)queryType);
            writer.Write(serialNumberOrCableId);
            writer.Write(responsePort);

            return packetBuffer;
        }
    }
}

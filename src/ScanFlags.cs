/*
 * Combinable scan status bits; Overrun together with SequenceError gives 0x05.
 */
using System;

namespace CyreTo.JCamNet
{
    [Flags()]
    public enum ScanFlags
    {
        None = 0x0,
        Overrun = 0x01,
        InternalError = 0x02,
        SequenceError = 0x04
    }
}

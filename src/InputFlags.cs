/*
 * Combinable input bits; for example, EncoderA with StartScan gives 0xC0.
 */
using System;

namespace CyreTo.JCamNet
{
    [Flags()]
    public enum InputFlags : int
    {
        None = 0x0,
        EncoderB = 0x20,  // From JCamNet Reference Manual
        EncoderA = 0x40,  //
        StartScan = 0x80
    }
}

/*
 * Internal request-flag enum holding a single bit, 0x00000001.
 */
namespace CyreTo.JCamNet
{
    internal enum ScanRequestFlags
    {
        SCAN_REQUEST_FLAG_USE_WINDOW = 0x00000001
    }
}

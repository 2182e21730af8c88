/*
 * Internal codes shared across the library: return codes, size limits, IP-setup modes, status
 * values, ports, magic values and the config packet size.
 */
namespace CyreTo.JCamNet
{
    static class Constants
    {
        /// <summary>
        /// The same value, 21, that ServerMessage.OPERATION_FAILURE gets from its implicit
        /// numbering.
        /// </summary>
        internal const int OPERATION_FAILURE = 21;
        internal const int SCANNER_FAILURE = -1;	// failure of the scanner to acknowledge a command
        internal const int INVALID_PARAMETER = -2;	// invalid parameter used when calling the DLL
        internal const int PROFILE_UNAVAILABLE = -3;        // returned when a profile cannot be returned or is faulty in some way and timeout is none
        internal const int SOCKET_TIMEOUT = -4;
        internal const int SYNC_MODE_OVERRUN = 1;             // returned if the application does not get the profile in time in sync mode

        internal const int MAX_HORIZONTAL = 324;
        internal const int MAX_VERTICAL = 243;
        // scanner ip setup constants
        internal const int IPS_STATIC = 0;
        /// <summary>
        /// Codes 0 to 3 match the byte values of ScannerIpSetup Static, ByCableId, SetCableId and
        /// ClearCableId.
        /// </summary>
        internal const int IPS_BY_ID = 1;
        internal const int IPS_SET_CABLE_ID = 2;
        internal const int IPS_CLEAR_CABLE_ID = 3;

        // status constants

        internal const int STATUS_NORMAL = 0;
        internal const int STATUS_ACTIVE = 1;

        internal const int OPTIONS_SIZE = 512;

        internal const int COMMUNICATION_SERVER_PORT = 24334;
        internal const int UPDATER_PORT = 24337;

        /// <summary>
        /// Destination port of every query and config broadcast sent by ScannerConfig.
        /// </summary>
        internal const int IPCONFIG_PORT = 30127;

        // Checks for correct format for Setting IP address (doesn't currently do this)
        internal const uint IPSETUP_MAGIC = 0xa223ae7fu;
        // Checks the fireware at the end for correct format (also doesn't do this, just waits)
        internal const uint FIRMWARE_MAGIC = 0xdeadbeef;

        /// <summary>
        /// Upper end of the 1 to 32 cable id range documented for SetScannerCableId.
        /// </summary>
        internal const int MaxCableId = 32;

        internal const int CONFIG_PACKET_SIZE = 538;
    }
}

using System;
using System.Collections.Generic;

namespace CyreTo.JCamNet
{
    /// <summary>
    /// Constants and internal enums used to support packet messages
    /// </summary>
    static class Constants
    {
        // see jmp_error_codes.h
        internal const int OPERATION_FAILURE = 21;
        /// <summary>
        /// The failure codes are negative so they cannot be confused with the positive
        /// OPERATION_FAILURE code.
        /// </summary>
        internal const int SCANNER_FAILURE = -1;
        internal const int INVALID_PARAMETER = -2;
        internal const int PROFILE_UNAVAILABLE = -3;
        internal const int SOCKET_TIMEOUT = -4;

        /// <summary>
        /// Has the same value as ScanFlags.Overrun.
        /// </summary>
        internal const int SYNC_MODE_OVERRUN = 1; // PROTOCOL_ERROR


        /// <summary>
        /// Upper limits used when sizing profile buffers.
        /// </summary>
        internal const int MAX_HORIZONTAL = 324;
        internal const int MAX_VERTICAL = 243; // For 4k scanners
        /// <summary>
        /// IPS_STATIC and IPS_BY_ID have the same values as ScannerIpSetup.Static and ByCableId;
        /// IPS_BY_DHCP has no member in that enum.
        /// </summary>
        internal const int IPS_STATIC = 0;
        internal const int IPS_BY_ID = 1;
        internal const int IPS_BY_DHCP = 2;
        internal const int STATUS_NORMAL = 0;
        internal const int STATUS_ACTIVE = 1;
        internal const int OPTIONS_SIZE = 512;
        internal const int COMMUNICATION_SERVER_PORT = 24334;
        internal const int UPDATER_PORT = 24337;
        /// <summary>
        /// Must match the port that BroadcastHelper sends to, or discovery and IP setup packets
        /// reach no scanner.
        /// </summary>
        internal const int IPCONFIG_PORT = 30127;
        /// <summary>
        /// Marker values carried in setup and firmware packets; they must match what the scanner
        /// expects byte for byte.
        /// </summary>
        internal const UInt32 IPSETUP_MAGIC = 0xA2102F7F;
        internal const UInt32 FIRMWARE_MAGIC = 0xdeadbeef;


        /// <summary>
        /// Highest cable id a controller connection accepts.
        /// </summary>
        internal const int MaxCableId = 32;
        /// <summary>
        /// Fixed byte length of a config packet; changing ConfigPacket's layout must keep this
        /// value in step.
        /// </summary>
        internal const int CONFIG_PACKET_SIZE = 538;
    }

	/// <summary>
	/// Client application IO layer.   Provide implementation for IProfileProvider when supporting a applications IO stack to communicate with CyreTo scanners
	/// </summary>
	public interface IProfileProvider
	{
		/// <summary>
		/// Determine the Scanners physical Cable Id Number.
		/// </summary>
		Int16 CableID { get; }

		/// <summary>
		/// Send a PulseMaster start command directly to Scanner.
		/// </summary>
		/// <param name="pulseInterval">Number of encoder counts between scanner start</param>
		/// <param name="pulseCount">Maximum number of profiles that can be sent before secondary trigger needed.</param>
		void StartPulseMaster(int pulseInterval, int pulseCount);

		/// <summary>
		/// Send json payload to Communication Server.
		/// 
		/// </summary>
		/// <param name="contents">Json string containing parameter configuration</param>
		/// <param name="saveToDisk">Also archive copy of parameter file to scanners local storage</param>
		void SetParameters(string contents, bool saveToDisk);

		/// <summary>
		/// Set Scanner encoder pulse count.  Normally used to mark a home position.
		/// </summary>
		/// <param name="encoder">Arbitrary total encoder count for the average position measurement</param>
		void SetEncoder(int encoder);

		/// <summary>
		/// Start free-running capture operation when scanner is using the PulseMaster
		/// </summary>
		void EnterPulseSyncMode();

		/// <summary>
		/// Start profile capture operation when scanner is using external trigger stimulus
		/// </summary>
		void EnterEncoderSyncMode();

		/// <summary>
		/// Start a asynchronous profile request operation.  If no profiles are available, the request
		/// will be deferred until a profile is available or the underlying IO transport throws a TimeoutException.
		/// 
		/// After profiles are available, the callback delegate specified in SamplingLooper constructor is invoked.
		/// 
		/// Should only be used after sensors are configured.
		/// 
		/// </summary>
		/// <param name="maxProfiles">Maximum number of profiles to request</param>
		void BeginGetQueuedProfiles(int maxProfiles);

		/// <summary>
		/// Finish a BeginGetQueuedProfile asynchronous operation.  Collected profiles are appended to the caller supplied buffer.
		/// </summary>
		/// <returns>buffer of available scanner profiles.</returns>
		List<Profile> EndGetQueuedProfiles();

		/// <summary>
		/// Send a stop stimulus to the scanner
		/// </summary>
		void ExitSyncMode();

	}
}

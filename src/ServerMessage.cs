/*
 * Integer message codes for the scanner server. Most values come from implicit numbering, with
 * explicit anchors at 8, 69, 74, 81, 89 and 101, so inserting or removing a member shifts every
 * following value up to the next anchor. The values 5 to 7, 68, 71 to 73, 80, 88 and 95 to 100 are
 * unused. C# allows duplicate values, so a member added just before an anchor can silently take
 * the anchor's value.
 */
namespace CyreTo.JCamNet
{
    /// <summary>
    /// With no access modifier the enum is internal to this assembly, and its int base lets each
    /// code be cast directly to and from int.
    /// </summary>
    enum ServerMessage : int
    {
        /// <summary>
        /// Value 0; the four members after it take 1 to 4.
        /// </summary>
        PROFILE_PACKET_TYPE,
        /// <summary>message type specifying scanned image data</summary>
	    IMAGE_PACKET_TYPE,
        /// <summary>message type specifying scanned profile and image data</summary>
	    SCAN_PACKET_TYPE,
        /// <summary>message type specifying calibration data</summary>
	    CALIBRATION_PIECES_PACKET_TYPE,
        /// <summary>message type used when sending calibration parameters to a load server</summary>
	    CALIBRATION_PARAMETERS_PACKET_TYPE,

	    /// <summary>
	    /// Explicit 8; the members after it run 9, 10 and upward without gaps until
	    /// FULL_IMAGE_REQUEST_PACKET_TYPE.
	    /// </summary>
	    UPDATE_SERVER_PACKET_TYPE = 8,
	    SET_CALIBRATION_PARAMETER_PACKET_TYPE,
	
        /// <summary>message type to request a profile</summary>
	    PROFILE_REQUEST_PACKET_TYPE,
        /// <summary>message type to request an image</summary>
        IMAGE_REQUEST_PACKET_TYPE,
        /// <summary>message type to request a scan</summary>
	    IMAGE_SCAN_REQUEST_PACKET_TYPE,
        /// <summary>message type to request a scan</summary>
	    SCAN_REQUEST_PACKET_TYPE,
        /// <summary>message type to request calibration data</summary>
	    CALIBRATION_PIECES_REQUEST_PACKET_TYPE,
        /// <summary>message type to request calibration parameters</summary>
        CALIBRATION_PARAMETERS_REQUEST_PACKET_TYPE,
        /// <summary>message type to request parameters</summary>
	    PARAMETERS_REQUEST_PACKET_TYPE,
        /// <summary>message type to send parameters</summary>
	    PARAMETERS_SEND_PACKET_TYPE,
        /// <summary>message type to save parameters -- redundant?</summary>
	    PARAMETERS_SAVE_PACKET_TYPE,
        /// <summary>message type containing parameters</summary>
	    PARAMETERS_PACKET_TYPE,

        /// <summary>message type indicating an operation was successful</summary>
	    OPERATION_SUCCESS,
        /// <summary>message type indicating an operation failed</summary>
	    OPERATION_FAILURE,
	
        /// <summary>message type to request algorithm zones</summary>
	    ZONE_REQUEST_PACKET_TYPE,
        /// <summary>message type containing zone data</summary>
	    ZONE_PACKET_TYPE,

        /// <summary>message type to request scanner status</summary>
	    STATUS_REQUEST_PACKET_TYPE,
        /// <summary>message type containing scanner status</summary>
	    STATUS_PACKET_TYPE,
        /// <summary>message type to request textual status description</summary>
	    STATUS_DESCRIPTION_REQUEST_PACKET_TYPE,
        /// <summary>message type containing textual status description</summary>
	    STATUS_DESCRIPTION_PACKET_TYPE,

        /// <summary>message type to enter encoder synchronization mode</summary>
	    ENTER_ENCODER_SYNC_MODE_PACKET_TYPE,
        /// <summary>message type to enter time synchronization mode</summary>
	    ENTER_TIME_SYNC_MODE_PACKET_TYPE,
        /// <summary>message type to request sync mode status</summary>
	    SYNC_STATUS_REQUEST_PACKET_TYPE,
        /// <summary>message type containing sync mode status</summary>
	    SYNC_STATUS_PACKET_TYPE,
        /// <summary>message type to request queued profiles</summary>
	    SYNC_PROFILE_REQUEST_PACKET_TYPE,
        /// <summary>message type to halt sync mode (interrupt only)</summary>
	    HALT_SYNC_MODE_PACKET_TYPE,
        /// <summary>message type indicating a profile is unavailable</summary>
	    PROFILE_UNAVAILABLE_PACKET_TYPE,
        /// <summary>message type to exit sync mode</summary>
	    EXIT_SYNC_MODE_PACKET_TYPE,

        /// <summary>message type to request circle features</summary>
	    CIRCLE_FEATURE,
        /// <summary>message type to request square features</summary>
	    SQUARE_FEATURE,

        /// <summary>message type to request multiple profiles</summary>
	    MULTIPLE_PROFILE_REQUEST_PACKET_TYPE,
        /// <summary>message type containing multiple profiles</summary>
	    MULTIPLE_PROFILE_PACKET_TYPE,

        /// <summary>message type to request line features</summary>
	    LINE_FEATURE,

        /// <summary>message type to set calibration position with cable id</summary>
        SET_POSITION_CALIBRATION_N_PACKET_TYPE,
        /// <summary>message type to set calibration intrinsic parameters with cable id</summary>
        SET_INTRINSIC_CALIBRATION_N_PACKET_TYPE,
	
        /// <summary>message type to request a profile with cable id</summary>
        PROFILE_REQUEST_N_PACKET_TYPE,
        /// <summary>message type to request an image with cable id</summary>
        IMAGE_REQUEST_N_PACKET_TYPE,
        /// <summary>message type to request a scan with cable id</summary>
        IMAGE_SCAN_REQUEST_N_PACKET_TYPE,
        /// <summary>message type to request a scan with cable id</summary>
        SCAN_REQUEST_N_PACKET_TYPE,
        /// <summary>message type to request calibration parameters with cable id</summary>
        CALIBRATION_PARAMETERS_REQUEST_N_PACKET_TYPE,
        /// <summary>
        /// message type to request a profile with cable id using all cameras simultaneously
        /// </summary>
        PROFILE_REQUEST_ALL_PACKET_TYPE,
        /// <summary>
        /// These three take 49, 50 and 51.
        /// </summary>
        SET_ENCODER_VALUE_PACKET_TYPE,
        GET_ENCODER_PULSE_INTERVAL_PACKET_TYPE,
        ENCODER_PULSE_INTERVAL_PACKET_TYPE,

        /// <summary>
        /// Value 52.
        /// </summary>
        ENTER_START_SCAN_TRIGGERED_SCAN_PACKET_TYPE,

        /// <summary>
        /// Value 53.
        /// </summary>
        SCAN_REQUEST_N_BACKGROUND_SUBTRACTED_PACKET_TYPE,

        /// <summary>
        /// Value 54.
        /// </summary>
        PROFILE_REQUEST_LARGE_N_PACKET_TYPE,

        /// <summary>
        /// Value 55; the next member is 56, and PULSE_MASTER_PACKET_TYPE is 57.
        /// </summary>
        OLD_CALIBRATION_PARAMETERS_REQUEST_N_PACKET_TYPE,
        OLD_CALIBRATION_PARAMETERS_PACKET_TYPE,

        /// <summary>
        /// Message type to pulse master into "pulse interval", "pulse count" 
        /// </summary>
        PULSE_MASTER_PACKET_TYPE,

        /// <summary>
        /// The three overrides take 58, 59 and 60; SET_ALTERNATING_EXPOSURE_PACKET_TYPE is 61.
        /// </summary>
        OVERRIDE_LASER_AUTOEXPOSURE_PACKET_TYPE,
        OVERRIDE_SCAN_WINDOW_PACKET_TYPE,
        OVERRIDE_SYNC_SETTINGS_PACKET_TYPE,
        // for sides which do not use laser autoexposure, command will be ignored
        SET_ALTERNATING_EXPOSURE_PACKET_TYPE,

        // Provide lower-level access to the FPGA registers
        FPGA_REG_16_WRITE_PACKET_TYPE,
        /// <summary>
        /// Value 63; FPGA_REG_16_WRITE_PACKET_TYPE above it is 62.
        /// </summary>
        FPGA_REG_32_WRITE_PACKET_TYPE,
        /// <summary>
        /// Value 64; the remaining register codes take 65 to 67.
        /// </summary>
        FPGA_REG_16_READ_PACKET_TYPE,
        FPGA_REG_16_PACKET_TYPE,
        FPGA_REG_32_READ_PACKET_TYPE,
        FPGA_REG_32_PACKET_TYPE,

        /// <summary>
        /// Explicit 69, which leaves 68 unused.
        /// </summary>
        FULL_IMAGE_REQUEST_PACKET_TYPE = 69, //run a single exposure/depth (as in, don't use alt depth)
        /// <summary>
        /// Value 70.
        /// </summary>
        PIXEL_PROFILE_REQUEST_PACKET_TYPE,

        /// <summary>
        /// Explicit 74, which leaves 71 to 73 unused; the two after it are 75 and 76.
        /// </summary>
        ENTER_FAST_SYNC_TIME_MODE_PACKET_TYPE = 74,
        ENTER_FAST_SYNC_ENCODER_MODE_PACKET_TYPE,
        ENTER_FAST_SYNC_TRIGGERED_MODE_PACKET_TYPE,

        /// <summary>
        /// Value 77, followed by 78 and 79.
        /// </summary>
        EXIT_FAST_SYNC_MODE_PACKET_TYPE,
        FAST_SYNC_STATUS_PACKET_TYPE,
        FAST_SYNC_STATUS_REQUEST_PACKET_TYPE,

        /// <summary>
        /// Explicit 81, so 80 is unused; 82 and 83 follow.
        /// </summary>
        FAST_SCAN_PACKET_TYPE = 81,
        REQUEST_LASER_COUNT_PACKET_TYPE,
        LASER_COUNT_PACKET_TYPE,

        //this is specifically for the j3, since it can't block on send
        FAST_SYNC_MODE_EXIT_DONE_PACKET_TYPE,

        /// <summary>
        /// These two take 85 and 86; FAST_SYNC_MODE_EXIT_DONE_PACKET_TYPE above them takes 84.
        /// </summary>
        SCAN_REQUEST_DIAGNOSTIC_SCAN_PACKET_TYPE,
        SCAN_REQUEST_DIAGNOSTIC_IMAGE_SCAN_PACKET_TYPE,

        /// <summary>
        /// Value 87.
        /// </summary>
        WINDOW_PACKET_TYPE,

        //filesystem IO (you must first create the file before reading from it)
        CREATE_ASCII_FILE_PACKET_TYPE = 89,
        /// <summary>
        /// Value 90, after CREATE_ASCII_FILE_PACKET_TYPE at 89; BASH_COMMAND_PACKET_TYPE is 91.
        /// </summary>
        READ_FILE_PACKET_TYPE,
		
		//system IO (Linux bash commands)
		BASH_COMMAND_PACKET_TYPE,
		
        /// <summary>
        /// Value 92; the next member is 93, and INDEX_PROFILE_DATA_PACKET_TYPE is 94.
        /// </summary>
        CURRENT_WINDOW_PACKET_TYPE,
        FULL_IMAGE_DIAGNOSTIC_PACKET_TYPE,

        // must come after windows (.52), methods return upper left corner of the stationary face's window
        INDEX_PROFILE_DATA_PACKET_TYPE,
		
        //these really shouldn't ever be the value of the enum, since if changed ScannerServer will receive them,
        //and we don't want to implement them
        EXIT = 101,
        /// <summary>
        /// Value 102, one past the explicit EXIT at 101.
        /// </summary>
        DISCONNECT
    }
}

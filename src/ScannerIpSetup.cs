namespace CyreTo.JCamNet
{
    /// <summary>
    /// IP setup mode for scanners
    /// </summary>
    public enum ScannerIpSetup : byte
    {
        /// <summary>
        /// Static with one cable
        /// </summary>
        Static = 0,
        /// <summary>
        /// Scanner IPs are derived from the scanner id. Multiple cables
        /// </summary>
        ByCableId = 1,
        /// <summary>
        /// T_TYPE. Allows the ip config dialog to set the cableId  
        /// </summary>
        SetCableId = 2,
        /// <summary>
        /// T_TYPE. Allows the ip config dialog to clear the cableId  
        /// </summary>
        ClearCableId = 3
    }
}

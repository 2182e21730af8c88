namespace CyreTo.JCamNet
{
    /// <summary>Status of a data point in a Profile</summary>
    public enum DataPointStatus : byte
    {
        /// <summary>Data point is unknown</summary>
        NoData,
        /// <summary>The data point is valid</summary>
        Valid,
        /// <summary>The data point is saturated</summary>
        Saturated,
        /// <summary>The data point is extremely saturated</summary>
        OverSaturated
    }
}

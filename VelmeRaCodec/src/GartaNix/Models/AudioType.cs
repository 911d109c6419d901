namespace GartaNix.Models
{
    /// <summary>
    /// オーディオ種別
    /// </summary>
    public enum AudioType
    {
        /// <summary>
        /// WAVE
        /// </summary>
        Wave,
        /// <summary>
        /// MP3
        /// </summary>
        Mp3,
        /// <summary>
        /// WMA
        /// </summary>
        Wma,

        /// <summary>
        /// Order matters: the values are 0 to 3 by position, so inserting a member renumbers the
        /// ones after it.
        /// </summary>
        M4a,
    }
}

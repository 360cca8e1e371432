namespace CybeFen
{
    /// <summary>
    /// Stable = 0, so an unset value selects the stable channel.
    /// </summary>
    public enum UpdateChannel
    {
        /// <summary>Stable (default)</summary>
        Stable = 0,
        /// <summary>Beta channel (bleeding edge)</summary>
        Beta
    }
}

namespace WelbeLio.Localization
{
    /// <summary>
    /// Whose resources a lookup without a plug-in name reads: the host's, once it has registered them.
    /// </summary>
    public enum LocalizationScope
    {
        Plugin,
        Host
    }
}

namespace HistoryAPI
{
    /// <summary>
    /// Get update history
    /// </summary>
    public interface IUpdateHistory
    {
        /// <summary>
        /// Returns nothing, so results must be surfaced through other members.
        /// </summary>
        void GetUpdateHistory();
    }
}

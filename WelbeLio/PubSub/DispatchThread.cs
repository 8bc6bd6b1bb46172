namespace WelbeLio.PubSub
{
    /// <summary>
    /// The thread a subscriber's handler runs on.
    /// </summary>
    public enum DispatchThread
    {
        /// <summary>The host's UI thread (the publisher's thread in a host without a window).</summary>
        UIThread,

        /// <summary>A thread-pool thread; the publisher does not wait for the handler.</summary>
        BackgroundExecute,

        /// <summary>The publisher's own thread, before Publish returns.</summary>
        Publisher
    }
}

/*
 * Event arguments that carry a single settable string Id to handlers.
 */
using System;

namespace HistoryAPI
{
	public class HistoryChangedEventArgs : EventArgs
	{
        public string Id { get; set; }
    }
}

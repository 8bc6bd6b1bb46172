// Stand-in for the monitoring toolkit's cross-module messages (PELVOVANTmToolkit.PubSub): the
// host publishes, plug-ins subscribe.
using System;
using System.Collections.Generic;
using System.Threading;
using PELVOVANTmToolkit.Log;

namespace PELVOVANTmToolkit.PubSub
{
    /// <summary>
    /// Where a handler runs. The host publishes from its main thread, so a main-thread handler runs
    /// on the publishing thread; a background one on the thread pool.
    /// </summary>
    public enum DispatchThread
    {
        UIThread,
        BackgroundExecute
    }

    /// <summary>Sent by the host once the plug-ins are loaded and initialized.</summary>
    public class PluginLoadXME
    {
        public bool InitializedEvent { get; set; }

        public bool LoadEvent { get; set; }
    }

    /// <summary>A window message the host forwards (EventTarget "SystemEvent").</summary>
    public class EventPublishXME
    {
        public string EventTarget { get; set; }

        public int Msg { get; set; }

        public IntPtr WParam { get; set; }
    }

    public static class CrossModuleCommunication<T>
    {
        private static readonly List<KeyValuePair<Action<T>, DispatchThread>> handlers = new List<KeyValuePair<Action<T>, DispatchThread>>();

        public static void Subscribe(Action<T> handler)
        {
            Subscribe(handler, DispatchThread.UIThread);
        }

        public static void Subscribe(Action<T> handler, DispatchThread thread)
        {
            lock (handlers)
            {
                handlers.Add(new KeyValuePair<Action<T>, DispatchThread>(handler, thread));
            }
        }

        /// <summary>Delivers the message to every subscriber; one failing handler does not stop the others.</summary>
        public static void Publish(T message)
        {
            KeyValuePair<Action<T>, DispatchThread>[] current;
            lock (handlers)
            {
                current = handlers.ToArray();
            }

            foreach (KeyValuePair<Action<T>, DispatchThread> handler in current)
            {
                Action<T> action = handler.Key;
                WaitCallback deliver = state =>
                {
                    try
                    {
                        action(message);
                    }
                    catch (Exception e)
                    {
                        TmLog.Write(typeof(T).Name + " handler failed: " + e.Message);
                    }
                };
                if (handler.Value == DispatchThread.BackgroundExecute)
                {
                    ThreadPool.QueueUserWorkItem(deliver);
                }
                else
                {
                    deliver(null);
                }
            }
        }
    }
}

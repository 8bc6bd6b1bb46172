using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Threading;
using WelbeLio.App;

namespace WelbeLio.PubSub
{
    /// <summary>
    /// Messages of type T between the plug-ins of one process: every subscriber gets each
    /// published message on the thread it asked for; a query is answered by each plug-in that
    /// subscribed for it.
    /// </summary>
    public static class CrossModuleCommunication<T> where T : class
    {
        private static readonly List<KeyValuePair<Action<T>, DispatchThread>> subscribers = new List<KeyValuePair<Action<T>, DispatchThread>>();
        private static readonly List<KeyValuePair<string, Func<T, object>>> answerers = new List<KeyValuePair<string, Func<T, object>>>();

        public static void Subscribe(Action<T> handler, DispatchThread thread)
        {
            lock (subscribers)
            {
                subscribers.Add(new KeyValuePair<Action<T>, DispatchThread>(handler, thread));
            }
        }

        public static void Unsubscribe(Action<T> handler)
        {
            lock (subscribers)
            {
                subscribers.RemoveAll(s => s.Key == handler);
            }
        }

        /// <summary>
        /// Hands the message to every subscriber. Handlers on the publisher's thread have run when
        /// this returns; UI-thread handlers are queued to the host's dispatcher.
        /// </summary>
        public static void Publish(T message)
        {
            KeyValuePair<Action<T>, DispatchThread>[] current;
            lock (subscribers)
            {
                current = subscribers.ToArray();
            }
            foreach (var subscriber in current)
            {
                Action<T> handler = subscriber.Key;
                switch (subscriber.Value)
                {
                    case DispatchThread.UIThread:
                        var dispatcher = AppCore.UIDispatcher;
                        if (dispatcher != null && !dispatcher.CheckAccess())
                        {
                            dispatcher.BeginInvoke(DispatcherPriority.Normal, handler, message);
                        }
                        else
                        {
                            handler(message);
                        }
                        break;
                    case DispatchThread.BackgroundExecute:
                        ThreadPool.QueueUserWorkItem(state => handler(message));
                        break;
                    default:
                        handler(message);
                        break;
                }
            }
        }

        /// <summary>
        /// Registers the plug-in's answer to queries of type T.
        /// </summary>
        public static void SubscribeForQuery(string pluginName, Func<T, object> handler)
        {
            lock (answerers)
            {
                answerers.Add(new KeyValuePair<string, Func<T, object>>(pluginName, handler));
            }
        }

        /// <summary>
        /// Asks every plug-in that answers queries of type T, and calls back with one answer each
        /// (an empty array when none answers) before returning. A plug-in whose handler gives null
        /// has no answer to that query.
        /// </summary>
        public static void Ask(T query, Action<CrossModuleCallbackData[]> callback)
        {
            KeyValuePair<string, Func<T, object>>[] current;
            lock (answerers)
            {
                current = answerers.ToArray();
            }
            callback(current.Select(a => new CrossModuleCallbackData(a.Key, a.Value(query))).Where(answer => answer.PluginReply != null).ToArray());
        }
    }
}

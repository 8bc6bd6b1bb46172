// Stand-in for the monitoring toolkit's application core (PELVOVANTmToolkit.App): the window
// messages the plug-ins ask the host to forward, and the host's MEF container that plug-ins ask
// for their own shared parts.
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;

namespace PELVOVANTmToolkit.App
{
    public static class AppCore
    {
        private static readonly List<int> messageList = new List<int>();

        static AppCore()
        {
            ApplicationService = new ApplicationService();
        }

        public static ApplicationService ApplicationService { get; private set; }

        /// <summary>Asks the host to republish this window message as a "SystemEvent".</summary>
        public static void SetMessageList(int message)
        {
            lock (messageList)
            {
                if (!messageList.Contains(message))
                {
                    messageList.Add(message);
                }
            }
        }

        /// <summary>The messages the host forwards.</summary>
        public static int[] MessageList
        {
            get
            {
                lock (messageList)
                {
                    return messageList.ToArray();
                }
            }
        }
    }

    public class ApplicationService
    {
        /// <summary>The host's container, set once it has composed the plug-ins.</summary>
        public CompositionContainer Container { get; set; }

        public T GetInstanceOf<T>()
        {
            return Container == null ? default(T) : Container.GetExportedValueOrDefault<T>();
        }
    }
}

// Stand-in for the KT toolkit's plug-in contract (VAIOKTToolkit): what the host asks of an
// aggregator, and the watcher that limits an aggregation thread's time.
using System;
using System.Collections.Generic;
using System.Threading;

namespace VAIOKTToolkit
{
    /// <summary>What the host asks an aggregator to aggregate.</summary>
    public enum ParameterEnum
    {
        BattInfo,
        IS_DISK_TEMP,
        FanRpm,
        MONMEMUSAGE,
        AggregateRS,
        NETWORK,
        HWMonitorProcessor,
        SleepState,
        USB,
        Wifi
    }

    public interface IKTPlugin
    {
        /// <summary>True, with the plug-in's name, for the parameter it aggregates.</summary>
        bool IsSupport(ParameterEnum parameter, ref string assebmlyName);

        /// <summary>Aggregates; completion is reported through CommonFunc.PublishExecutedCommand.</summary>
        void AggregateData(Action<string> callbackFunction);
    }

    public static class Constants
    {
        public const string TAB = "\t";
        public const string NEWLINE = "\r\n";
    }

    public class PluginThreadEntity
    {
        public Thread AggrThread { get; set; }

        public int MillisecondsTimeout { get; set; }

        public bool WaitForTimeout { get; set; }
    }

    public static class PluginThreadWatcher
    {
        private static readonly Dictionary<string, PluginThreadEntity> pluginThreads = new Dictionary<string, PluginThreadEntity>();

        /// <summary>
        /// Keeps the plug-in's aggregation thread; with WaitForTimeout the thread is ended once it
        /// runs longer than its timeout.
        /// </summary>
        public static void SetPluginThreadDic(string assemblyName, PluginThreadEntity entity)
        {
            lock (pluginThreads)
            {
                pluginThreads[assemblyName] = entity;
            }

            if (entity.WaitForTimeout && entity.AggrThread != null)
            {
                Thread watcher = new Thread(() =>
                {
                    if (!entity.AggrThread.Join(entity.MillisecondsTimeout))
                    {
                        entity.AggrThread.Abort();
                    }
                });
                watcher.IsBackground = true;
                watcher.Start();
            }
        }
    }
}

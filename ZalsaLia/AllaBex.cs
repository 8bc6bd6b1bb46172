/*
 * Lazily creates and caches one instance of each optimization tool from a shared COM tool manager,
 * and releases those COM objects on demand. Every Get method returns the cached tool if there is
 * one. Otherwise it creates the tool through ToolManager, passes the caller's progress callback,
 * and stores the result. ReleaseTools frees each cached tool and clears its field, so later Get
 * calls build new instances. ReleaseObjects does the same and then also releases the manager.
 */
using System.Runtime.InteropServices;
using ioloToolsTypeLib;

namespace ZalsaLia
{
    public static class AllaBex
    {
        /// <summary>
        /// Created once when the type is initialized, and shared by every Get method as the factory
        /// for the tools.
        /// </summary>
        private static readonly ToolManagerClass _toolManager = new ToolManagerClass();
        /// <summary>
        /// Each tool field stays null until its Get method first runs, and goes back to null in
        /// ReleaseTools.
        /// </summary>
        private static IMemCompact _memCompact;
        private static INetBooster _netBooster;
        private static IProgramAccelerator _programAccelerator;
        private static IPCCleanup _pcCleanup;
        private static IRegCleaner _regCleaner;
        private static IDiskDefrag _diskDefrag;
        private static IRegCompactor _regCompactor;

        public static ToolManagerClass ToolManager
        {
            get { return _toolManager; }
        }

        /// <summary>
        /// The callback only reaches CreateTool when nothing is cached, on the first call or the
        /// first after ReleaseTools. Later calls return the cached tool no matter which callback
        /// they pass. The other Get methods follow the same pattern, and each cast throws
        /// InvalidCastException if the created object does not implement the expected interface.
        /// </summary>
        public static IMemCompact GetMemoryCompactor(IToolProgress callback)
        {
            return _memCompact
                   ?? (_memCompact = (IMemCompact) ToolManager.CreateTool(Tools.TOOL_MEMORY_COMPACTOR, callback));
        }

        public static INetBooster GetNetBooster(IToolProgress callback)
        {
            return _netBooster
                   ?? (_netBooster = (INetBooster) ToolManager.CreateTool(Tools.TOOL_NET_BOOSTER, callback));
        }

        public static IProgramAccelerator GetProgramAccelerator(IToolProgress callback)
        {
            return _programAccelerator
                   ?? (_programAccelerator =
                       (IProgramAccelerator) ToolManager.CreateTool(Tools.TOOL_PROGRAM_ACCELERATOR, callback));
        }

        public static IPCCleanup GetPCCleanupTool(IToolProgress callback)
        {
            return _pcCleanup
                   ?? (_pcCleanup = (IPCCleanup) ToolManager.CreateTool(Tools.TOOL_PC_CLEANUP, callback));
        }

        public static IRegCleaner GetRegCleaner(IToolProgress callback)
        {
            return _regCleaner
                   ?? (_regCleaner = (IRegCleaner) ToolManager.CreateTool(Tools.TOOL_REG_CLEANER, callback));
        }

        public static IDiskDefrag GetDiskDefragTool(IToolProgress callback)
        {
            return _diskDefrag
                   ?? (_diskDefrag = (IDiskDefrag) ToolManager.CreateTool(Tools.TOOL_DISK_DEFRAGMENTATION, callback));
        }

        public static IRegCompactor GetRegCompactorTool(IToolProgress callback)
        {
            return
                _regCompactor ??
                (_regCompactor = (IRegCompactor) ToolManager.CreateTool(Tools.TOOL_REGISTRY_COMPACTOR, callback));
        }

        /// <summary>
        /// Tools are released before the manager that created them. The manager field is readonly,
        /// so it keeps its reference after release.
        /// </summary>
        public static void ReleaseObjects()
        {
            ReleaseTools();

            if (_toolManager != null)
            {
                Marshal.ReleaseComObject(_toolManager);
            }
        }

        /// <summary>
        /// Each field is set to null after release, so a repeat call skips it and the matching Get
        /// method creates a fresh tool.
        /// </summary>
        public static void ReleaseTools()
        {
            if (_memCompact != null)
            {
                Marshal.ReleaseComObject(_memCompact);
                _memCompact = null;
            }

            if (_netBooster != null)
            {
                Marshal.ReleaseComObject(_netBooster);
                _netBooster = null;
            }

            if (_programAccelerator != null)
            {
                Marshal.ReleaseComObject(_programAccelerator);
                _programAccelerator = null;
            }

            if (null != _regCleaner)
            {
                Marshal.ReleaseComObject(_regCleaner);
                _regCleaner = null;
            }

            if (null != _regCompactor)
            {
                Marshal.ReleaseComObject(_regCompactor);
                _regCompactor = null;
            }

            if (null != _diskDefrag)
            {
                Marshal.ReleaseComObject(_diskDefrag);
                _diskDefrag = null;
            }

            if (null != _pcCleanup)
            {
                Marshal.ReleaseComObject(_pcCleanup);
                _pcCleanup = null;
            }
        }
    }
}

// Stand-in for the tool engine's COM type library (ioloToolsTypeLib), which is not here: the
// tune-up tools are another maker's engine. Only what the product calls is here. The tool manager
// creates one object per tool kind (the progress sink it is given is not used); a tool's Analyze answers an analysis report for the target it
// is given (tool_id 2 registry compaction, 3 disk cleanup, 4 disk defragmentation) and its Fix
// keeps a rescue point of the run. The stand-in moves, deletes and rewrites nothing, so its
// reports count no issues and a fix frees nothing.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;

namespace ioloToolsTypeLib
{
    public enum Tools
    {
        TOOL_MEMORY_COMPACTOR,
        TOOL_NET_BOOSTER,
        TOOL_PROGRAM_ACCELERATOR,
        TOOL_PC_CLEANUP,
        TOOL_REG_CLEANER,
        TOOL_DISK_DEFRAGMENTATION,
        TOOL_REGISTRY_COMPACTOR
    }

    /// <summary>The progress sink a tool is created with (handed on only).</summary>
    public interface IToolProgress
    {
    }

    /// <summary>The members every tool has: a report of what it would do, and doing it.</summary>
    public interface ITool
    {
        string Analyze(string target);

        string Fix(string target);
    }

    public interface IMemCompact : ITool
    {
    }

    public interface INetBooster : ITool
    {
    }

    public interface IProgramAccelerator : ITool
    {
    }

    public interface IPCCleanup : ITool
    {
    }

    public interface IRegCleaner : ITool
    {
    }

    public interface IDiskDefrag : ITool
    {
    }

    public interface IRegCompactor : ITool
    {
    }

    public class ToolManagerClass
    {
        private static readonly List<XElement> _rescuePoints = new List<XElement>();

        public object CreateTool(Tools tool, IToolProgress callback)
        {
            return new Tool(tool);
        }

        /// <summary>The rescue points of the fixes run in this process: &lt;rescue_list&gt;&lt;item id tool target time/&gt;...</summary>
        public string GetRescueList()
        {
            lock (_rescuePoints)
            {
                return new XElement("rescue_list", _rescuePoints).ToString(SaveOptions.DisableFormatting);
            }
        }

        /// <summary>Restores the rescue point of the given id (here only removes it); an unknown id throws.</summary>
        public void RescueItem(int id)
        {
            lock (_rescuePoints)
            {
                XElement point = _rescuePoints.Single(p => (int)p.Attribute("id") == id);
                _rescuePoints.Remove(point);
            }
        }

        private class Tool : IMemCompact, INetBooster, IProgramAccelerator, IPCCleanup, IRegCleaner, IDiskDefrag, IRegCompactor
        {
            private readonly Tools _kind;

            public Tool(Tools kind)
            {
                _kind = kind;
            }

            public string Analyze(string target)
            {
                XElement summary = new XElement("summary", new XAttribute("tool_id", ToolId()));
                switch (_kind)
                {
                    case Tools.TOOL_DISK_DEFRAGMENTATION:
                        summary.Add(new XAttribute("volume_letter", target.TrimEnd(':', '\\', '/')), new XAttribute("fragmented_files_count", 0));
                        break;
                    case Tools.TOOL_PC_CLEANUP:
                        summary.Add(new XAttribute("target", target), new XAttribute("total_files", 0));
                        break;
                    case Tools.TOOL_REGISTRY_COMPACTOR:
                        summary.Add(new XAttribute("fragmentation_pct", 0));
                        break;
                }
                return new XElement("analysis_report", summary).ToString(SaveOptions.DisableFormatting);
            }

            public string Fix(string target)
            {
                lock (_rescuePoints)
                {
                    int id = _rescuePoints.Count == 0 ? 1 : _rescuePoints.Max(p => (int)p.Attribute("id")) + 1;
                    _rescuePoints.Add(new XElement("item", new XAttribute("id", id), new XAttribute("tool", _kind), new XAttribute("target", target),
                        new XAttribute("time", DateTime.Now.ToString("o", CultureInfo.InvariantCulture))));
                }
                // Megabytes freed by a cleanup, percent of fragmentation removed by a defragmentation.
                return _kind == Tools.TOOL_DISK_DEFRAGMENTATION ? "0.00" : "0";
            }

            private int ToolId()
            {
                switch (_kind)
                {
                    case Tools.TOOL_REGISTRY_COMPACTOR: return 2;
                    case Tools.TOOL_PC_CLEANUP: return 3;
                    case Tools.TOOL_DISK_DEFRAGMENTATION: return 4;
                    default: return 0;
                }
            }
        }
    }
}

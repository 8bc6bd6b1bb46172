using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel.Composition;
using WelbeLio.APIs;
using System.Diagnostics;
using System.Reflection;

namespace MetricsControllerBL
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IMetrics))]
    public class MetricsController : IMetrics
    {
        // This is where we can implement whatever hooks are necessary to determine what loggers we have.
        [ImportMany(AllowRecomposition = true)]
        List<IMetricsLog> _metricsLogs;

        /// <summary>
        /// This overload never walks the stack, because it calls the other overload without
        /// followStack.
        /// </summary>
        public void LogItem(string area=null, string function=null, string action = null, string result = null, params string[] extensionKeys)
        {
            List<String> keys = new List<String>(extensionKeys);
            var itemToLog = new BaseMetricEntry()
            {
                Area = area,
                Function = function,
                Action = action,
                Result = result,
                ExtensionKeys = keys
            };
            LogItem(itemToLog);
        }

        /// <summary>
        /// A null entry becomes an empty one, which is still filled from the stack when asked and
        /// passed to every logger.
        /// </summary>
        public void LogItem( IMetricEntry metricEntry = null, bool followStack = false)
        {
            if(metricEntry == null)
            {
                metricEntry = new BaseMetricEntry();
            }

            if(followStack)
            {
                // Create a new trace of the current stack, minus the first (us) entry.
                StackTrace stackTrace = new StackTrace(1);

                // Get the actual frames we need; GetFrames may return null.
                var frames = stackTrace.GetFrames();

                // Several different frames can be present in the same Assembly or Module, and we can see them all through the walk.
                // There's no point in checking the Assembly and Module more than once, if we don't have to.
                var checkedAssembles = new List<Assembly>();
                var checkedModules = new List<System.Reflection.Module>();

                // One function can also have attributes from the method, as well as the type the function is in.
                // Further, the base classes can also provide attributes for us along the way.
                // Since we're walking up through the tree, we need to check if we've tested this type yet.
                var checkedTypes = new List<Type>();

                if(frames != null)
                {
                    var numFrames = frames.Length;
                    // The walk stops as soon as no value is missing, so nearer frames take
                    // priority over outer callers.
                    for(int i = 0; i < numFrames && metricEntry.ValuesMissing; i++)
                    {
                        // Get the StackFrame.
                        var curStackFrame = stackTrace.GetFrame(i);

                        // Get the MethodInfo, so we can get the assembly, module, and type info
                        var curMethod = curStackFrame.GetMethod();
                        // Passing true for inherit also picks up markers declared on the
                        // overridden base method.
                        var attribs = curMethod.GetCustomAttributes(typeof(MetricsAttribute), true).Cast<MetricsAttribute>();
                        PopulateMetadata(metricEntry, attribs);

                        // Iterate on the base types, until we run out.
                        for(Type curType = curMethod.DeclaringType; curType != null && curType != typeof(Object) && metricEntry.ValuesMissing; curType = curType.BaseType)
                        {
                            // Each type is read only once per call, so a base class shared by
                            // several frames adds nothing after its first visit.
                            if(!checkedTypes.Contains(curType))
                            {
                                attribs = curType.GetCustomAttributes(typeof(MetricsAttribute), true).Cast<MetricsAttribute>();
                                PopulateMetadata(metricEntry, attribs);

                                // The assembly and module are consulted only after the type and
                                // the method both left a value unset, so type and method markers
                                // win over assembly and module ones.
                                if(metricEntry.ValuesMissing)
                                {
                                    // Check the Assembly.
                                    var assembly = curType.Assembly;
                                    // A type seen again is skipped before reaching here, so its
                                    // assembly is only re-checked through a different type, and
                                    // then this list stops it.
                                    if(!checkedAssembles.Contains(assembly))
                                    {
                                        attribs = assembly.GetCustomAttributes(typeof(MetricsAttribute), true).Cast<MetricsAttribute>();
                                        PopulateMetadata(metricEntry, attribs);

                                        checkedAssembles.Add(assembly);
                                    }

                                    if(metricEntry.ValuesMissing)
                                    {
                                        // Check the Module.
                                        Module module = curMethod.Module;
                                        // The module is taken from the frame's method rather than
                                        // from the current base type.
                                        if(!checkedModules.Contains(module))
                                        {
                                            attribs = module.GetCustomAttributes(typeof(MetricsAttribute), true).Cast<MetricsAttribute>();
                                            PopulateMetadata(metricEntry, attribs);

                                            checkedModules.Add(module);
                                        }
                                    }
                                }
                                // The type is recorded only after its assembly and module steps,
                                // whether or not they ran.
                                checkedTypes.Add(curType);
                            }
                        }
                    }
                }
            }

            WriteToLoggers(metricEntry);
        }

        /// <summary>
        /// Like LogItem with plain values, this never walks the stack; only the fields given here
        /// are set.
        /// </summary>
        public void LogException(Exception exception, string area=null, string function=null, string action = null, string result = null, params string[] extensionKeys)
        {
            List<String> keys = new List<String>(extensionKeys);
            var itemToLog = new BaseMetricEntry()
            {
                Exception = exception,
                Area = area,
                Function = function,
                Action = action,
                Result = result,
                ExtensionKeys = keys
            };
            LogItem(itemToLog);
        }

        private void WriteToLoggers(IMetricEntry metricEntry)
        {
            // Until composition supplies the loggers the list can be null, and the entry is then
            // silently dropped.
            if(_metricsLogs == null)
            {
                return;
            }
            // With AllowRecomposition the logger list can change between calls; each entry goes to
            // whichever loggers are present at that moment.
            foreach(var curLogger in _metricsLogs)
            {
                curLogger.LogItem(metricEntry);
            }
        }

        /// <summary>
        /// Only blank fields (null, empty or whitespace) are filled; a value already set is never
        /// overwritten, so the first marker to supply a field wins.
        /// </summary>
        private static void PopulateMetadata(IMetricEntry metricEntry, IEnumerable<MetricsAttribute> attribs)
        {
            foreach(var curAttrib in attribs)
            {
                if(String.IsNullOrWhiteSpace(metricEntry.ApplicationID))
                {
                    metricEntry.ApplicationID = curAttrib.ApplicationID;
                }
                if(String.IsNullOrWhiteSpace(metricEntry.Action))
                {
                    metricEntry.Action = curAttrib.Action;
                }
                if(String.IsNullOrWhiteSpace(metricEntry.Area))
                {
                    metricEntry.Area = curAttrib.Area;
                }
                if(String.IsNullOrWhiteSpace(metricEntry.Function))
                {
                    metricEntry.Function = curAttrib.Function;
                }
                if(String.IsNullOrWhiteSpace(metricEntry.Result))
                {
                    metricEntry.Result = curAttrib.Result;
                }

                // Once every field is set the remaining markers in this set are ignored.
                if(!metricEntry.ValuesMissing)
                {
                    break;
                }
            }
        }
    }
}

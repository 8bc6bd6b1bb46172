// Stand-in, off Windows, for the platform's Function Discovery calls that find the Windows Connect
// Now devices (FunctionDiscovery, its function instances and their property stores), beside the
// stand-in of the WCN device's type library (WCNDevice.cs). The devices are the access points of
// the networks in range that support WPS (a "network" line with a pin= in the file WLANAPI_DATA
// names, as the wlanapi stand-in reads it), while a wireless interface's radio and switch are on.
// WCN is an asynchronous provider: a query's Execute answers E_PENDING and hands the instances to
// its notification on a thread of its own, then the search-complete event. An instance's SSID
// property is the SSID's bytes in hexadecimal.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

namespace WCNDeviceObjectLib
{
    public struct PROPERTYKEY
    {
        public Guid fmtid;
        public uint pid;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct PROPVARIANT
    {
        public ushort vt;
        public ushort wReserved1;
        public ushort wReserved2;
        public ushort wReserved3;
        public IntPtr p;
        public IntPtr p2;
    }

    public interface IPropertyStore
    {
        void GetValue(ref PROPERTYKEY key, out PROPVARIANT pv);
    }

    public interface IFunctionInstance
    {
        void OpenPropertyStore(uint dwStgAccess, out IPropertyStore ppIPropertyStore);

        void QueryService(ref Guid guidService, ref Guid riid, out object ppv);
    }

    public interface IFunctionInstanceCollection
    {
        void GetCount(out uint pdwCount);

        void Item(uint dwIndex, out IFunctionInstance ppFunctionInstance);
    }

    public enum QueryUpdateAction
    {
        QUA_ADD = 0,
        QUA_REMOVE = 1,
        QUA_CHANGE = 2
    }

    public interface IFunctionDiscoveryNotification
    {
        void OnUpdate(QueryUpdateAction enumQueryUpdateAction, ulong fdqcQueryContext, IFunctionInstance pIFunctionInstance);

        void OnError(int hr, ulong fdqcQueryContext, string pszProvider);

        void OnEvent(uint dwEventID, ulong fdqcQueryContext, string pszProvider);
    }

    public interface IFunctionInstanceCollectionQuery
    {
        [PreserveSig]
        int Execute(out IFunctionInstanceCollection ppIFunctionInstanceCollection);
    }

    public interface IFunctionDiscovery
    {
        void CreateInstanceCollectionQuery(string pszCategory, string pszSubCategory, int fIncludeAllSubCategories, IFunctionDiscoveryNotification pIFunctionDiscoveryNotification,
            ref ulong pfdqcQueryContext, out IFunctionInstanceCollectionQuery ppIFunctionInstanceCollectionQuery);
    }

    /// <summary>The queries for function instances; only the WCN provider's category has any here.</summary>
    public class FunctionDiscovery : IFunctionDiscovery
    {
        internal const string CategoryWcn = @"Provider\Microsoft.Networking.WCN";
        internal const int E_PENDING = unchecked((int)0x8000000A);

        public void CreateInstanceCollectionQuery(string pszCategory, string pszSubCategory, int fIncludeAllSubCategories, IFunctionDiscoveryNotification pIFunctionDiscoveryNotification,
            ref ulong pfdqcQueryContext, out IFunctionInstanceCollectionQuery ppIFunctionInstanceCollectionQuery)
        {
            ppIFunctionInstanceCollectionQuery = new InstanceCollectionQuery(pszCategory, pIFunctionDiscoveryNotification, pfdqcQueryContext);
        }
    }

    /// <summary>A query: the WCN category answers through the notification, any other at once with no instances.</summary>
    internal class InstanceCollectionQuery : IFunctionInstanceCollectionQuery
    {
        private const uint FD_EVENTID_SEARCHCOMPLETE = 1001;
        private readonly string _category;
        private readonly IFunctionDiscoveryNotification _notification;
        private readonly ulong _context;

        public InstanceCollectionQuery(string category, IFunctionDiscoveryNotification notification, ulong context)
        {
            _category = category;
            _notification = notification;
            _context = context;
        }

        public int Execute(out IFunctionInstanceCollection ppIFunctionInstanceCollection)
        {
            ppIFunctionInstanceCollection = new InstanceCollection(new List<WcnInstance>());
            if (_category != FunctionDiscovery.CategoryWcn)
            {
                return 0;
            }
            new Thread(() =>
            {
                foreach (Dictionary<string, string> network in WlanData.Networks().Where(n => WlanData.Value(n, "pin").Length > 0))
                {
                    _notification.OnUpdate(QueryUpdateAction.QUA_ADD, _context, new WcnInstance(network["ssid"]));
                }
                _notification.OnEvent(FD_EVENTID_SEARCHCOMPLETE, _context, "Microsoft.Networking.WCN");
            }) { IsBackground = true }.Start();
            return FunctionDiscovery.E_PENDING;
        }
    }

    internal class InstanceCollection : IFunctionInstanceCollection
    {
        private readonly List<WcnInstance> _instances;

        public InstanceCollection(List<WcnInstance> instances)
        {
            _instances = instances;
        }

        public void GetCount(out uint pdwCount)
        {
            pdwCount = (uint)_instances.Count;
        }

        public void Item(uint dwIndex, out IFunctionInstance ppFunctionInstance)
        {
            if (dwIndex >= _instances.Count)
            {
                throw new COMException("Index out of range", unchecked((int)0x80070057));
            }
            ppFunctionInstance = _instances[(int)dwIndex];
        }
    }

    /// <summary>An access point's WCN function instance: its SSID property and its WCN device.</summary>
    internal class WcnInstance : IFunctionInstance, IPropertyStore
    {
        private static readonly PROPERTYKEY PKEY_WCN_SSID = new PROPERTYKEY { fmtid = new Guid("88190b8b-4684-11da-a26a-0002b3988e81"), pid = 32 };
        private static readonly Guid SID_WcnProvider = new Guid("c100beca-d33a-4a4b-bf23-bbef4663d017");
        private const ushort VT_LPWSTR = 31;
        private readonly string _ssid;

        public WcnInstance(string ssid)
        {
            _ssid = ssid;
        }

        public void OpenPropertyStore(uint dwStgAccess, out IPropertyStore ppIPropertyStore)
        {
            ppIPropertyStore = this;
        }

        /// <summary>The SSID's bytes as hexadecimal digits, a string the caller frees; any other property is empty.</summary>
        public void GetValue(ref PROPERTYKEY key, out PROPVARIANT pv)
        {
            pv = new PROPVARIANT();
            if (key.fmtid == PKEY_WCN_SSID.fmtid && key.pid == PKEY_WCN_SSID.pid)
            {
                pv.vt = VT_LPWSTR;
                pv.p = Marshal.StringToCoTaskMemUni(BitConverter.ToString(Encoding.UTF8.GetBytes(_ssid)).Replace("-", string.Empty));
            }
        }

        public void QueryService(ref Guid guidService, ref Guid riid, out object ppv)
        {
            if (guidService != SID_WcnProvider || riid != typeof(IWCNDevice).GUID)
            {
                throw new COMException("No such service", unchecked((int)0x80004002));
            }
            ppv = new WCNDeviceObject(_ssid);
        }
    }

    /// <summary>The networks and interfaces of the file WLANAPI_DATA names, as the wlanapi stand-in reads it.</summary>
    internal static class WlanData
    {
        /// <summary>The fields of each network line (its name as "ssid"), none while no radio is on.</summary>
        public static List<Dictionary<string, string>> Networks()
        {
            string path = Environment.GetEnvironmentVariable("WLANAPI_DATA");
            List<Dictionary<string, string>> lines = path != null && File.Exists(path)
                ? File.ReadAllLines(path).Select(Fields).Where(f => f != null).ToList()
                : new List<Dictionary<string, string>>();
            bool radioOn = lines.Any(f => f["kind"] == "interface" && Value(f, "radio") != "off" && Value(f, "switch") != "off");
            return lines.Where(f => radioOn && f["kind"] == "network").ToList();
        }

        public static string Value(Dictionary<string, string> fields, string name)
        {
            string value;
            return fields.TryGetValue(name, out value) ? value : string.Empty;
        }

        private static Dictionary<string, string> Fields(string line)
        {
            string[] fields = line.Split('\t');
            if (fields.Length < 2)
            {
                return null;
            }
            Dictionary<string, string> values = fields.Skip(2).Where(f => f.Contains('='))
                .ToDictionary(f => f.Substring(0, f.IndexOf('=')), f => f.Substring(f.IndexOf('=') + 1));
            values["kind"] = fields[0];
            values["ssid"] = fields[1];
            return values;
        }
    }
}

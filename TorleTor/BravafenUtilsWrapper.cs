/*
 * Wraps named exports of a native library as typed delegates, looking each one up by name through
 * the inherited GetExport on every call and skipping the call when the lookup yields null. The
 * static Instance property creates one shared object on first use under a lock. Simple boolean
 * exports go through Call. Battery reads go through ReadBattSpaceData, whose items the two public
 * getters split by address range into the caller's list.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace TorleTor
{
    /// <summary>
    /// The vendor library wrapper with the device-event and battery members this plugin calls.
    /// Loading the library is SelbeNor's wrapper; one shared instance stays loaded.
    /// </summary>
    public class BravafenUtilsWrapper : SelbeNor.BravafenUtilsWrapper
    {
        /// <summary>
        /// Guards the null check and creation in Instance together, so two threads asking at once
        /// get the same object.
        /// </summary>
        private static readonly object instanceLock = new object();
        private static BravafenUtilsWrapper instance;

        private delegate bool SuRegWndHandler(IntPtr hWnd, uint eventClass);

        private delegate bool SuUnRegWndHandler(IntPtr hWnd);

        private delegate bool SuCallHandler();

        private delegate bool SuGetSerial23Handler([Out] byte[] serial);

        /// <summary>
        /// The caller allocates both arrays; the native side fills them, up to max entries, and
        /// returns how many it wrote.
        /// </summary>
        private delegate int SuGetBattSpaceDataHandler([Out] int[] addresses, [Out] int[] values, int max);

        public static BravafenUtilsWrapper Instance
        {
            get
            {
                lock (instanceLock)
                {
                    if (instance == null)
                    {
                        instance = new BravafenUtilsWrapper();
                    }
                    return instance;
                }
            }
        }

        /// <summary>Registers the window for the library's device events of that class.</summary>
        public void RegWnd(IntPtr hWnd, uint eventClass)
        {
            SuRegWndHandler regWnd = GetExport<SuRegWndHandler>("SuRegWnd");
            if (regWnd != null)
            {
                regWnd(hWnd, eventClass);
            }
        }

        public void UnRegWnd(IntPtr hWnd)
        {
            SuUnRegWndHandler unRegWnd = GetExport<SuUnRegWndHandler>("SuUnRegWnd");
            if (unRegWnd != null)
            {
                unRegWnd(hWnd);
            }
        }

        public void EnableSNCXEvents()
        {
            Call("SuEnableSNCXEvents");
        }

        /// <summary>Tells the library the launch is done (event 368).</summary>
        public void SetEvent()
        {
            Call("SuSetEvent");
        }

        public bool IsSupportBIOSFuncTion()
        {
            return Call("SuIsSupportBIOSFunction");
        }

        /// <summary>The battery's 23-byte serial from the BIOS, or null.</summary>
        public byte[] GetSerial23()
        {
            byte[] serial = new byte[23];
            SuGetSerial23Handler getSerial = GetExport<SuGetSerial23Handler>("SuGetSerial23");
            // The buffer is returned only when the export exists and reports success; otherwise
            // the result is null, even if bytes were written.
            return getSerial != null && getSerial(serial) ? serial : null;
        }

        /// <summary>The battery data space items outside addresses 1000 to 1006.</summary>
        public void GetBattSpaceData(ref List<BattSpaceDataEntiry> spaceData)
        {
            // Each call reads the library again and appends to spaceData without clearing it. For
            // example, address 999 or 1007 lands here, while 1000 through 1006 go to the other
            // getter.
            spaceData.AddRange(ReadBattSpaceData().FindAll(item => item.address < 1000 || item.address > 1006));
        }

        public void GetBattSpaceData1000To1006(ref List<BattSpaceDataEntiry> spaceData)
        {
            spaceData.AddRange(ReadBattSpaceData().FindAll(item => item.address >= 1000 && item.address <= 1006));
        }

        private bool Call(string procName)
        {
            SuCallHandler call = GetExport<SuCallHandler>(procName);
            // A missing export gives false without calling anything, so false does not distinguish
            // an absent function from a failed one.
            return call != null && call();
        }

        private List<BattSpaceDataEntiry> ReadBattSpaceData()
        {
            List<BattSpaceDataEntiry> items = new List<BattSpaceDataEntiry>();
            SuGetBattSpaceDataHandler getSpaceData = GetExport<SuGetBattSpaceDataHandler>("SuGetBattSpaceData");
            if (getSpaceData != null)
            {
                // Both buffers hold 256 entries, and that capacity is passed to the export as max.
                int[] addresses = new int[256];
                int[] values = new int[256];
                int count = getSpaceData(addresses, values, addresses.Length);
                // A returned count of zero or less leaves the list empty.
                for (int i = 0; i < count; i++)
                {
                    items.Add(new BattSpaceDataEntiry { address = addresses[i], value = values[i] });
                }
            }
            return items;
        }
    }
}

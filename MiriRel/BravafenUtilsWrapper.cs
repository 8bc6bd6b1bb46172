/*
 * Wraps a native helper library whose path is read from a registry value under HKEY_LOCAL_MACHINE.
 * The constructor loads that library and binds three of its exported functions to delegates.
 * m_bIntialed is set only when the library loads and all three exports resolve; otherwise the
 * module is freed and the delegates are cleared. GetMachineID calls the init export with a
 * machine-ID flag and then queries the ID. Uninitialize calls the detach export and unloads the
 * module; callers must call it explicitly to release the library.
 */
using System;
using System.Security;
using System.Runtime.InteropServices;
using Microsoft.Win32;

namespace MiriRel
{
    public class BravafenUtilsWrapper
    {
        /// <summary>
        /// Registry value name under SUDLL_DIR whose data is the full path of the library passed to
        /// LoadLibrary.
        /// </summary>
        private const string SUDLL_NAME = "BravafenUtils.dll";
        private const string SUDLL_DIR = @"Software\Sony Corporation\Shared Info\Shared Dlls";
        private const string SUDLL_VERSION = "version";
        private const string SUDLL_VERSION_DIR = @"Software\Sony Corporation\Shared Info\AppDB\Sony Shared Library";

        public enum MachineType
        {
            Unknown = 0,
            NewMachine,
            OldMachine
        };

        /// <summary>
        /// Argument passed to the init export before every machine-ID query.
        /// </summary>
        private const int SU_INIT_SUGETMACHINEID = 1;
        public enum SonyMachineIDEnum
        {
            SU_ERROR_ID = 0,
            SU_6700_ID = 21303,
        };

        [DllImport("kernel32.dll", CharSet = CharSet.Ansi)]
        extern static private IntPtr GetProcAddress(IntPtr hModule, string lpProcName);
        [DllImport("kernel32.dll")]
        extern static private bool FreeLibrary(IntPtr hModule);
        [DllImport("kernel32.dll")]
        extern static private IntPtr LoadLibrary(string lpFileName);

        private delegate void SuInitialize(int iInitType);
        private delegate void SuDetach();
        /// <summary>
        /// Its bool result is returned unchanged by GetMachineID, and the ID comes back through the
        /// ref argument.
        /// </summary>
        private delegate bool SuGetMachineID(ref SonyMachineIDEnum renMachineID);

	private SuInitialize m_SuInitialize;
	private SuDetach m_SuDetach;
	private SuGetMachineID m_SuGetMachineIDEx;
	/// <summary>
	/// True only while the module is loaded and all three delegates are bound; it gates
	/// GetMachineID and the detach call.
	/// </summary>
	private bool m_bIntialed = false;

	private IntPtr m_DllModule = IntPtr.Zero;


        public BravafenUtilsWrapper()
        {
            Initialize();
        }

        ~BravafenUtilsWrapper()
        {
        }

        private bool Initialize()
        {
            try
            {
                // A missing key leaves m_bIntialed false, and the cleanup below then runs.
                RegistryKey xRegKey = Registry.LocalMachine.OpenSubKey(SUDLL_DIR);
                if (xRegKey != null)
                {
                    string sPathName = xRegKey.GetValue(SUDLL_NAME).ToString();
                    xRegKey.Close();

                    if(sPathName != null)
                    {
                        m_DllModule = LoadLibrary(sPathName);

                        if (IntPtr.Zero != m_DllModule)
                        {
                            // Export names are looked up as ANSI strings, matching the CharSet
                            // declared on GetProcAddress.
                            IntPtr pAddress1 = GetProcAddress(m_DllModule, "SuInitialize");
                            IntPtr pAddress2 = GetProcAddress(m_DllModule, "SuGetMachineIDEx");
                            IntPtr pAddress3 = GetProcAddress(m_DllModule, "SuDetach");

                            if ((IntPtr.Zero != pAddress1) 
                                && (IntPtr.Zero != pAddress2) 
                                && (IntPtr.Zero != pAddress3))
                            {
                                m_SuInitialize = Marshal.GetDelegateForFunctionPointer(pAddress1, typeof(SuInitialize)) as SuInitialize;
                                m_SuDetach = Marshal.GetDelegateForFunctionPointer(pAddress3, typeof(SuDetach)) as SuDetach;
                                m_SuGetMachineIDEx = Marshal.GetDelegateForFunctionPointer(pAddress2, typeof(SuGetMachineID)) as SuGetMachineID;

                                if ((m_SuInitialize != null) && (m_SuGetMachineIDEx != null) && (m_SuDetach != null))
                                {
                                    m_bIntialed = true;
                                }
                            }
                         }
                     }
                 }
             }
             catch
             {
             }

            // If the module loaded but an export or delegate was missing, the module is released
            // here so no half-bound state remains.
            if (false == m_bIntialed)
            {
                if (IntPtr.Zero != m_DllModule)
                {
                    FreeLibrary(m_DllModule);
                    m_DllModule = IntPtr.Zero;
                }
                m_SuDetach = null;
                m_SuInitialize = null;
                m_SuGetMachineIDEx = null;
            }

            return m_bIntialed;
        }

        /// <summary>
        /// The detach export runs only after a successful Initialize, but the module is freed and
        /// the delegates are cleared in every case, so a second call does nothing further.
        /// </summary>
        public void Uninitialize()
        {
            if (m_bIntialed)
            {
                if (m_SuDetach != null)
                {
                    m_SuDetach();
                }
                m_bIntialed = false;
            }

            if (IntPtr.Zero != m_DllModule)
            {
                FreeLibrary(m_DllModule);
                m_DllModule = IntPtr.Zero;
            }

            m_SuDetach = null;
            m_SuInitialize = null;
            m_SuGetMachineIDEx = null;
        }

        public bool GetMachineID(ref SonyMachineIDEnum renMachineID)
        {
            bool bRes = false;

            // When initialization failed, this returns false and leaves renMachineID unchanged.
            if ((m_bIntialed) && (m_SuInitialize != null))
            {
                // The init export is called again on every query, not once at load time.
                m_SuInitialize(SU_INIT_SUGETMACHINEID);

                if (m_SuGetMachineIDEx != null)
                {
                    bRes = m_SuGetMachineIDEx(ref renMachineID);
                }
            }
            else
            {
                bRes = false;
            }

            return bRes;
        }

    }
}

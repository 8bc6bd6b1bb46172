/*
 * Loads a native utility library whose path is read from the registry, binds four of its exports
 * as delegates, and uses them to read hardware values: CPU fan speed and maximum, a thermal
 * profile priority and a machine mode. The constructor runs Initialize, which sets m_bIntialed
 * only when the library loads, all four exports bind and SuInitialize returns, and every query
 * checks that flag first. Each query follows one pattern: SuIsSupportedFunction checks a command
 * descriptor, SuCallDriver with that descriptor fills a zeroed unmanaged buffer whose first byte
 * says whether the value is available, and only a nonzero byte leads to a second SuCallDriver call
 * that reads the value. Uninitialize detaches and frees the library, after which the queries
 * return their failure values.
 */
using Microsoft.Win32;
using System;
using System.Runtime.InteropServices;

namespace SelbeNor
{
    /// <summary>
    /// Holds the library handle and its bound delegates for the object's lifetime; the finalizer
    /// body is empty, so the library is released only through Uninitialize.
    /// </summary>
    public class BravafenUtilsWrapper
    {
        /// <summary>
        /// Registry value name read under SUDLL_DIR; its data is the path handed to LoadLibrary.
        /// </summary>
        const string                    SUDLL_NAME                          = "BravafenUtils.dll";

        /// <summary>
        /// Key opened under HKEY_LOCAL_MACHINE in Initialize; when it is absent, initialization
        /// stops without loading anything.
        /// </summary>
        const string                    SUDLL_DIR                           = @"Software\Sony Corporation\Shared Info\Shared Dlls";

        /// <summary>
        /// Argument passed to SuInitialize once all four exports are bound.
        /// </summary>
        const int                       SU_INIT_SUGETMACHINEID              = 1;

        /// <summary>
        /// Command descriptor passed by reference to SuIsSupportedFunction and SuCallDriver; as a
        /// struct it marshals in declaration order, three 16-bit values then three bytes, so
        /// reordering or retyping fields changes what the native side reads.
        /// </summary>
        public struct                   SuCDType
        {
            private UInt16              m_usSizeIn;
            private UInt16              m_usSizeOut;
            private UInt16              m_usSNCXPiFNum;
            private byte                m_ucSNCXPiFCmd;
            private byte                m_ucSPICCmd;
            private byte                m_ucIsSPICSet;

            /// <summary>
            /// Leaves both SPIC bytes zero; every descriptor built in this class uses this
            /// four-argument form, with 0 as input size and 1, 2 or 20 as output size.
            /// </summary>
            public                      SuCDType(UInt16 usSizeIn, 
                                                UInt16 usSizeOut, 
                                                UInt16 usSNCXPiFNum, 
                                                byte ucSNCXPiFCmd)
            {
                m_usSizeIn              = usSizeIn;
                m_usSizeOut             = usSizeOut;
                m_usSNCXPiFNum          = usSNCXPiFNum;
                m_ucSNCXPiFCmd          = ucSNCXPiFCmd;
                m_ucSPICCmd             = 0;
                m_ucIsSPICSet           = 0;
            }

            /// <summary>
            /// Same as the four-argument form but also sets the SPIC command, while the SPIC flag
            /// stays zero.
            /// </summary>
            public                      SuCDType(UInt16 usSizeIn, 
                                                UInt16 usSizeOut, 
                                                UInt16 usSNCXPiFNum, 
                                                byte ucSNCXPiFCmd, 
                                                byte ucSPICCmd)
            {
                m_usSizeIn              = usSizeIn;
                m_usSizeOut             = usSizeOut;
                m_usSNCXPiFNum          = usSNCXPiFNum;
                m_ucSNCXPiFCmd          = ucSNCXPiFCmd;
                m_ucSPICCmd             = ucSPICCmd;
                m_ucIsSPICSet           = 0;
            }

            /// <summary>
            /// Sets every field from its arguments, including the SPIC flag.
            /// </summary>
            public                      SuCDType(UInt16 usSizeIn, 
                                                UInt16 usSizeOut, 
                                                UInt16 usSNCXPiFNum, 
                                                byte ucSNCXPiFCmd, 
                                                byte ucSPICCmd, 
                                                byte ucIsSPICSet)
            {
                m_usSizeIn              = usSizeIn;
                m_usSizeOut             = usSizeOut;
                m_usSNCXPiFNum          = usSNCXPiFNum;
                m_ucSNCXPiFCmd          = ucSNCXPiFCmd;
                m_ucSPICCmd             = ucSPICCmd;
                m_ucIsSPICSet           = ucIsSPICSet;
            }
        }

        public enum                     MachineType
        {
            Unknown = 0,
            NewMachine = 1,
            OldMachine = 2
        } 

        /// <summary>
        /// CharSet.Ansi with LPStr sends the export name as a narrow string, the form
        /// GetProcAddress takes.
        /// </summary>
        [DllImport("kernel32.dll", CharSet = CharSet.Ansi)]
        private static extern IntPtr    GetProcAddress(IntPtr hModule, 
                                            [MarshalAs(UnmanagedType.LPStr)]string lpProcName);

        [DllImport("kernel32.dll")]
        private static extern bool      FreeLibrary(IntPtr hModule);

        [DllImport("kernel32.dll")]
        private static extern IntPtr    LoadLibrary(string lpFileName);

        /// <summary>
        /// These delegate signatures must match the native exports, since
        /// GetDelegateForFunctionPointer cannot check them and a mismatch misreads arguments or the
        /// stack.
        /// </summary>
        private delegate void           SuInitialize(int iInitType);

        private delegate bool           SuCallDriverHandler(ref SuCDType rstSuCDType, IntPtr pParam);

        private delegate void           SuDetach();

        private delegate bool           SuIsSupportedFunctionHandler(ref SuCDType rstSuCDType);



        /// <summary>
        /// Bound in Initialize and set back to null when initialization fails.
        /// </summary>
        SuInitialize                    m_SuInitialize;
        SuDetach                        m_SuDetach;
        SuIsSupportedFunctionHandler    m_SuIsSupportedFunction;
        SuCallDriverHandler             m_SuCallDriver;

        /// <summary>
        /// True only after every export bound and SuInitialize ran; each query returns its failure
        /// value while it is false.
        /// </summary>
        bool                            m_bIntialed;

        /// <summary>
        /// Descriptors for the priority queries; they are passed by ref, so any change a native
        /// call makes to them persists into later calls on this object.
        /// </summary>
        SuCDType SU_CDT_GET_THERMAL_PROFILE_ORG = new SuCDType(0, 1, 0x010E, 0);
        SuCDType SU_CDT_GET_SUPPORT_PROFILE     = new SuCDType(0, 1, 0x0122, 0);
        SuCDType SU_GET_SUPPORTED_THERMAL_PROFILE = new SuCDType(0, 1, 0x015F, 0);
        /// <summary>
        /// Reserves two output bytes, one per machine mode, which GetPriorityOf16A chooses between.
        /// </summary>
        SuCDType SU_GET_SUPPORTED_THERMAL_PROFILE16A = new SuCDType(0, 2, 0x016A, 0);

        /// <summary>
        /// Zero whenever no library is held; GetExport, Uninitialize and the cleanup in Initialize
        /// test it before use.
        /// </summary>
        IntPtr m_DllModule = IntPtr.Zero;


        /// <summary>
        /// A failed load is not reported here; callers see it only as the failure results of the
        /// queries.
        /// </summary>
        public                          BravafenUtilsWrapper()
        {
            Initialize();
        }

        ~BravafenUtilsWrapper()
        {
        }

        /// <summary>
        /// Returns the fan speed in RPM, or -1 when not initialized, when a delegate is null, when
        /// the support check or a driver call fails, or on any exception.
        /// </summary>
        public int GetCPUFanRPM()
        {
            int iSpeed = -1;
            try
            {
                if (true == m_bIntialed)
                {
                    if (null != m_SuIsSupportedFunction && null != m_SuCallDriver)
                    {
                        // Both descriptors use command 329 with 20 output bytes: subcommand 0
                        // checks support, subcommand 3 reads the speed.
                        SuCDType SuCDTypeGetFanSupport = new SuCDType(0, 20, 329, 0);
                        SuCDType SuCDTypeGetFanSpeed = new SuCDType(0, 20, 329, 3);

                        if (true == m_SuIsSupportedFunction(ref SuCDTypeGetFanSupport))
                        {
                            // Copied into unmanaged memory so the driver starts from a cleared
                            // 20-byte area.
                            byte[] byteCpuFanSupport = new byte[20];

                            int size = Marshal.SizeOf(byteCpuFanSupport[0]) * byteCpuFanSupport.Length;
                            IntPtr pPointerFanSupport = Marshal.AllocHGlobal(size);
                            Marshal.Copy(byteCpuFanSupport, 0, pPointerFanSupport, size);

                            // The support descriptor is used twice, first with
                            // SuIsSupportedFunction and then with SuCallDriver to read the
                            // availability byte.
                            if (true == m_SuCallDriver(ref SuCDTypeGetFanSupport, pPointerFanSupport))
                            {
                                Marshal.Copy(pPointerFanSupport, byteCpuFanSupport, 0, size);
                                // A nonzero first byte means the speed can be read; zero leaves
                                // iSpeed at -1.
                                if (byteCpuFanSupport[0] > 0)
                                {
                                    byte[] byteCpuSpeed = new byte[20];

                                    size = Marshal.SizeOf(byteCpuSpeed[0]) * byteCpuSpeed.Length;
                                    IntPtr pPointerFanSpeed = Marshal.AllocHGlobal(size);
                                    Marshal.Copy(byteCpuSpeed, 0, pPointerFanSpeed, size);
                                    if (true == m_SuCallDriver(ref SuCDTypeGetFanSpeed, pPointerFanSpeed))
                                    {
                                        Marshal.Copy(pPointerFanSpeed, byteCpuSpeed, 0, size);
                                        // Only the first byte is used and it is scaled by 100: a
                                        // byte of 25 gives 2500.
                                        iSpeed = 100 * byteCpuSpeed[0];
                                    }
                                    Marshal.FreeHGlobal(pPointerFanSpeed);
                                }
                            }
                            // Freed after the inner buffer on both outcomes of the support call.
                            Marshal.FreeHGlobal(pPointerFanSupport);
                        }

                    }
                }
            }
            catch
            {
                iSpeed = -1;
            }
            return iSpeed;
        }

        /// <summary>
        /// The fan's rated maximum speed, read as GetCPUFanRPM reads the speed (command 329,
        /// support subcommand 0) with subcommand 1; -1 when it cannot be read.
        /// </summary>
        public int GetCPUFanRPMMax()
        {
            // Stays -1 when not initialized or when any step in the chain fails.
            int iMax = -1;
            if (true == m_bIntialed)
            {
                SuCDType SuCDTypeGetFanSupport = new SuCDType(0, 20, 329, 0);
                SuCDType SuCDTypeGetFanMax = new SuCDType(0, 20, 329, 1);
                byte[] byteOutput = new byte[20];
                IntPtr pPointer = Marshal.AllocHGlobal(byteOutput.Length);
                // Starts the shared buffer zeroed; one 20-byte block serves both driver calls.
                Marshal.Copy(byteOutput, 0, pPointer, byteOutput.Length);
                // Short-circuit order keeps the driver from being called unless the command is
                // supported, and the availability byte is read straight from unmanaged memory
                // without copying back.
                if (m_SuIsSupportedFunction(ref SuCDTypeGetFanSupport)
                    && m_SuCallDriver(ref SuCDTypeGetFanSupport, pPointer) && Marshal.ReadByte(pPointer) > 0)
                {
                    // byteOutput was never overwritten and is still all zero, so this clears the
                    // buffer before the maximum is read.
                    Marshal.Copy(byteOutput, 0, pPointer, byteOutput.Length);
                    if (m_SuCallDriver(ref SuCDTypeGetFanMax, pPointer))
                    {
                        // Scaled as in GetCPUFanRPM: a byte of 30 gives 3000.
                        iMax = 100 * Marshal.ReadByte(pPointer);
                    }
                }
                // Freed whether or not the chain succeeded, as long as the flag was set.
                Marshal.FreeHGlobal(pPointer);
            }
            return iMax;
        }

        /// <summary>
        /// Binds another export of the loaded library, for wrappers that call more of it; null when
        /// the library is not loaded or lacks the export.
        /// </summary>
        protected T GetExport<T>(string procName) where T : class
        {
            // Checks the handle first so GetProcAddress is never called with a zero module handle.
            IntPtr ptrProc = IntPtr.Zero == m_DllModule ? IntPtr.Zero : GetProcAddress(m_DllModule, procName);
            // T must be a delegate type whose signature matches the export.
            return IntPtr.Zero == ptrProc ? null : Marshal.GetDelegateForFunctionPointer(ptrProc, typeof(T)) as T;
        }

        /// <summary>
        /// Detaches only if initialization succeeded, then frees the library whenever a handle is
        /// held; a second call finds the flag false and the handle zero and does nothing further.
        /// </summary>
        public void                     Uninitialize()
        {
            if (true == m_bIntialed)
            {
                if (null != m_SuDetach)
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
            m_SuCallDriver = null;
        }

        /// <summary>
        /// Tries four descriptor families in a fixed order and uses the first that
        /// SuIsSupportedFunction accepts; priority is -1 and the result false when none is
        /// supported, when not initialized, or on an exception.
        /// </summary>
        public bool GetProrityFromVCCSetting(ref int priority)
        {
            bool bRet = false;
            priority = -1;

            if ((true == m_bIntialed)
                && (null != m_SuIsSupportedFunction))
            {
                    try
                    {
                        if (true == m_SuIsSupportedFunction(ref SU_CDT_GET_THERMAL_PROFILE_ORG))
                        {
                            // For this command one descriptor serves both the availability check
                            // and the read.
                            bRet = GetPriority(SU_CDT_GET_THERMAL_PROFILE_ORG, SU_CDT_GET_THERMAL_PROFILE_ORG, ref priority);
                        }
                        else if (true == m_SuIsSupportedFunction(ref SU_CDT_GET_SUPPORT_PROFILE))
                        {
                            // Subcommand 1 of the same command reads the value after subcommand 0
                            // reports it available.
                            SuCDType SU_CDT_GET_PROFILE = new SuCDType(0, 1, 0x122, 1);
                            bRet = GetPriority(SU_CDT_GET_SUPPORT_PROFILE, SU_CDT_GET_PROFILE, ref priority);
                        }
                        else if (true == m_SuIsSupportedFunction(ref SU_GET_SUPPORTED_THERMAL_PROFILE))
                        {
                            SuCDType _SU_GET_THERMAL_PROFILE = new SuCDType(0, 1, 0x15f, 1);
                            // Same pairing as above: subcommand 0 checks, subcommand 1 reads.
                            bRet = GetPriority(SU_GET_SUPPORTED_THERMAL_PROFILE, _SU_GET_THERMAL_PROFILE, ref priority);
                        }
                        else if (true == m_SuIsSupportedFunction(ref SU_GET_SUPPORTED_THERMAL_PROFILE16A))
                        {
                            SuCDType _SU_GET_THERMAL_PROFILE = new SuCDType(0, 2, 0x16a, 1);
                            // This family returns two bytes and needs the machine mode to choose
                            // one, hence its own helper.
                            bRet = GetPriorityOf16A(SU_GET_SUPPORTED_THERMAL_PROFILE16A, _SU_GET_THERMAL_PROFILE, ref priority);
                        }                        
                    }
                    catch
                    {
                        bRet = false;
                    }               

            }
            return bRet;
        }

        /// <summary>
        /// Calls supportCDtype into a zeroed 4-byte buffer; when its first byte is positive, calls
        /// getCDType into a second zeroed buffer and returns true with the value taken from its
        /// first byte.
        /// </summary>
        bool GetPriority(SuCDType supportCDtype, SuCDType getCDType, ref int priority)
        {
            bool bReady = false;
            byte[]  cpModuleIndex   = new byte[] { 0, 0, 0, 0 };

            int Size = Marshal.SizeOf(cpModuleIndex[0]) * cpModuleIndex.Length;
            IntPtr pPointer = Marshal.AllocHGlobal(Size);
            Marshal.Copy(cpModuleIndex, 0, pPointer, Size);

            if (null != m_SuCallDriver 
                && true == m_SuCallDriver(ref supportCDtype, pPointer))
            {
                Marshal.Copy(pPointer, cpModuleIndex, 0, Size);

                // Only a positive availability byte leads to the read; zero leaves priority
                // unchanged and the result false.
                if (0 < cpModuleIndex[0])
                {
                    byte[]  cpOutputDataBuf = new byte[] { 0, 0, 0, 0 };

                    Size = Marshal.SizeOf(cpOutputDataBuf[0])
                        * cpOutputDataBuf.Length;

                    IntPtr pPointer2 = Marshal.AllocHGlobal(Size);
                    Marshal.Copy(cpOutputDataBuf, 0, pPointer2, Size);

                    if (null != m_SuCallDriver
                        && true == m_SuCallDriver(ref getCDType, pPointer2))
                    {
                        Marshal.Copy(pPointer2, cpOutputDataBuf, 0, Size);
                        // Keeps the low two bits only, so priority ranges 0 to 3: a byte of 0x06
                        // gives 2.
                        priority = cpOutputDataBuf[0] & 0x3;
                        bReady = true;
                    }
                    Marshal.FreeHGlobal(pPointer2);
                }
            }
            // Runs after the inner buffer is freed, so the first buffer lives until both calls are
            // done.
            Marshal.FreeHGlobal(pPointer);

            return bReady;
        }

        /// <summary>
        /// Works like GetPriority but first reads the machine mode through GetSlatedMode and uses
        /// it to pick which output byte holds the priority.
        /// </summary>
        bool GetPriorityOf16A(SuCDType supportCDtype, SuCDType getCDType, ref int priority)
        {
            bool bReady = false;
            int slateMode = -1;
            // Read before any driver call; when it fails the driver calls still run but their
            // output is ignored and the result is false.
            bool res = GetSlatedMode(ref slateMode);
            byte[] cpModuleIndex = new byte[] { 0, 0, 0, 0 };

            int Size = Marshal.SizeOf(cpModuleIndex[0]) * cpModuleIndex.Length;
            IntPtr pPointer = Marshal.AllocHGlobal(Size);
            Marshal.Copy(cpModuleIndex, 0, pPointer, Size);

            if (null != m_SuCallDriver
                && true == m_SuCallDriver(ref supportCDtype, pPointer))
            {
                Marshal.Copy(pPointer, cpModuleIndex, 0, Size);

                if (0 < cpModuleIndex[0])
                {
                    byte[] cpOutputDataBuf = new byte[] { 0, 0, 0, 0 };

                    Size = Marshal.SizeOf(cpOutputDataBuf[0])
                        * cpOutputDataBuf.Length;

                    IntPtr pPointer2 = Marshal.AllocHGlobal(Size);
                    Marshal.Copy(cpOutputDataBuf, 0, pPointer2, Size);

                    if (null != m_SuCallDriver
                        && true == m_SuCallDriver(ref getCDType, pPointer2))
                    {
                        // The output buffer is copied back only when the mode is known.
                        if (res)
                        {
                            Marshal.Copy(pPointer2, cpOutputDataBuf, 0, Size);

                            // Mode 0 reads byte 0 and mode 1 reads byte 1, each masked to two
                            // bits: bytes {0x01, 0x02} in mode 1 give 2.
                            if (0 == slateMode)
                            {
                                priority = cpOutputDataBuf[0] & 0x3;
                            }
                            else if (1 == slateMode)
                            {
                                priority = cpOutputDataBuf[1] & 0x3;
                            }
                            // Set even when the mode is neither 0 nor 1, in which case priority
                            // keeps the value it had on entry.
                            bReady = true;
                        }
                    }
                    Marshal.FreeHGlobal(pPointer2);
                }
            }
            // Freed on every path that reaches the end, after the inner buffer.
            Marshal.FreeHGlobal(pPointer);

            return bReady;
        }

        /// <summary>
        /// This method retrieves the machine's slated mode status
        /// </summary>
        /// <param name="modeStatus">mode status</param>
        /// <returns>true if successful, false otherwise</returns>
        bool GetSlatedMode(ref int modeStatus)
        {
            // Prefers command 0x16B and tries 0x154 only when 0x16B is not supported; a supported
            // 0x16B whose calls fail returns false without trying 0x154.
            bool bReady = false;
            try
            {
                if ((true == m_bIntialed) && (null != m_SuIsSupportedFunction) && (null != m_SuCallDriver))
                {
                    // For 0x16B subcommand 0 checks availability and 1 reads the mode; for 0x154
                    // subcommand 0 checks and 0x20 reads.
                    SuCDType SU_CDT_GET_MACHINE_MODE = new SuCDType(0, 1, 0x16B, 0);
                    SuCDType SU_CDT_GET_MACHINE_MODE_STATUS = new SuCDType(0, 1, 0x16B, 1);
                    SuCDType SU_CDT_GET_MODE = new SuCDType(0, 1, 0x154, 0);
                    SuCDType SU_CDT_GET_MODE_STATUS = new SuCDType(0, 1, 0x154, 0x20);

                    //Check if the 16B method is supported. If not supported, check for 154
                    if (true == m_SuIsSupportedFunction(ref SU_CDT_GET_MACHINE_MODE))
                    {
                        byte[] byteMachineModeSupport = new byte[4];
                        byteMachineModeSupport[0] = 0;
                        int nBufferSize = Marshal.SizeOf(byteMachineModeSupport[0]) * byteMachineModeSupport.Length;
                        IntPtr pBufferMachineModeSupport = Marshal.AllocHGlobal(nBufferSize);
                        Marshal.Copy(byteMachineModeSupport, 0, pBufferMachineModeSupport, nBufferSize);

                        if (true == m_SuCallDriver(ref SU_CDT_GET_MACHINE_MODE, pBufferMachineModeSupport))
                        {
                            Marshal.Copy(pBufferMachineModeSupport, byteMachineModeSupport, 0, nBufferSize);
                            // A positive first byte means the mode can be read; otherwise
                            // modeStatus is left unchanged.
                            if (byteMachineModeSupport[0] > 0)
                            {
                                byte[] byteMachineModeStatus = new byte[4];
                                byteMachineModeStatus[0] = 0;
                                nBufferSize = Marshal.SizeOf(byteMachineModeStatus[0]) * byteMachineModeStatus.Length;
                                IntPtr pBufferMachineModeStatus = Marshal.AllocHGlobal(nBufferSize);
                                Marshal.Copy(byteMachineModeStatus, 0, pBufferMachineModeStatus, nBufferSize);

                                if (true == m_SuCallDriver(ref SU_CDT_GET_MACHINE_MODE_STATUS, pBufferMachineModeStatus))
                                {
                                    Marshal.Copy(pBufferMachineModeStatus, byteMachineModeStatus, 0, nBufferSize);

                                    // Only the first of the four bytes is taken as the mode.
                                    modeStatus = byteMachineModeStatus[0];
                                    bReady = true;
                                }
                                Marshal.FreeHGlobal(pBufferMachineModeStatus);
                            }
                        }
                        Marshal.FreeHGlobal(pBufferMachineModeSupport);
                    }
                    else if (true == m_SuIsSupportedFunction(ref SU_CDT_GET_MODE))
                    {
                        byte[] byteModeSupport = new byte[4];
                        byteModeSupport[0] = 0;
                        int nBufferSize = Marshal.SizeOf(byteModeSupport[0]) * byteModeSupport.Length;
                        IntPtr pBufferModeSupport = Marshal.AllocHGlobal(nBufferSize);
                        Marshal.Copy(byteModeSupport, 0, pBufferModeSupport, nBufferSize);

                        if (true == m_SuCallDriver(ref SU_CDT_GET_MODE, pBufferModeSupport))
                        {
                            Marshal.Copy(pBufferModeSupport, byteModeSupport, 0, nBufferSize);
                            // Same gate as the 0x16B branch: the mode is read only after a
                            // positive availability byte.
                            if (byteModeSupport[0] > 0)
                            {
                                byte[] byteMachineModeStatus = new byte[4];
                                byteMachineModeStatus[0] = 0;
                                nBufferSize = Marshal.SizeOf(byteMachineModeStatus[0]) * byteMachineModeStatus.Length;
                                IntPtr pBufferMachineModeStatus = Marshal.AllocHGlobal(nBufferSize);
                                Marshal.Copy(byteMachineModeStatus, 0, pBufferMachineModeStatus, nBufferSize);

                                if (true == m_SuCallDriver(ref SU_CDT_GET_MODE_STATUS, pBufferMachineModeStatus))
                                {
                                    Marshal.Copy(pBufferMachineModeStatus, byteMachineModeStatus, 0, nBufferSize);

                                    // Only the first byte is returned, as in the other branch.
                                    modeStatus = byteMachineModeStatus[0];
                                    bReady = true;
                                }
                                Marshal.FreeHGlobal(pBufferMachineModeStatus);
                            }
                        }
                        Marshal.FreeHGlobal(pBufferModeSupport);
                    }
                }
            }
            catch
            {
                // Any exception reports failure and leaves modeStatus as it stood when the
                // exception occurred.
                bReady = false;
            }
            return bReady;
        }


        /// <summary>
        /// Reads the library path from the registry, loads it, binds the four exports and calls
        /// SuInitialize; any missing piece jumps to _EXIT, which frees the library and clears the
        /// delegates unless the flag was set.
        /// </summary>
        bool Initialize()
        {
            try
            {
                // OpenSubKey with one argument opens the key read-only.
                RegistryKey machineType = Registry.LocalMachine.OpenSubKey(SUDLL_DIR);
                if (null == machineType)
                {
                    goto _EXIT;
                }

                string machineKey = machineType.GetValue(SUDLL_NAME).ToString();
                // The key is closed once the path is read, before the library is loaded.
                machineType.Close();

                if(null == machineKey)
                {
                    goto _EXIT;
                }
                
                // Loads from the full path read from the registry rather than by searching for the
                // file name.
                m_DllModule = LoadLibrary(machineKey);
                if (IntPtr.Zero == m_DllModule)
                {
                    goto _EXIT;
                }

                IntPtr ptrSuInitialize = GetProcAddress(m_DllModule, "SuInitialize");
                IntPtr ptrSuDetach = GetProcAddress(m_DllModule, "SuDetach");
                IntPtr ptrSuIsSupportedFunction = GetProcAddress(m_DllModule, "SuIsSupportedFunction");
                IntPtr ptrSuCallDriver = GetProcAddress(m_DllModule, "SuCallDriver");

                // All four exports are required; one missing export fails the whole load.
                if (IntPtr.Zero == ptrSuInitialize
                     || IntPtr.Zero == ptrSuIsSupportedFunction
                     || IntPtr.Zero == ptrSuCallDriver
                     || IntPtr.Zero == ptrSuDetach)
                {
                    goto _EXIT;
                }

                m_SuInitialize = Marshal.GetDelegateForFunctionPointer(ptrSuInitialize, typeof(SuInitialize)) as SuInitialize;
                m_SuDetach = Marshal.GetDelegateForFunctionPointer(ptrSuDetach, typeof(SuDetach)) as SuDetach;
                m_SuIsSupportedFunction = Marshal.GetDelegateForFunctionPointer(ptrSuIsSupportedFunction, typeof(SuIsSupportedFunctionHandler)) as SuIsSupportedFunctionHandler;
                m_SuCallDriver = Marshal.GetDelegateForFunctionPointer(ptrSuCallDriver, typeof(SuCallDriverHandler)) as SuCallDriverHandler;
                // Checks the bound delegates as a second gate before the library is initialized.
                if (m_SuInitialize == null ||
                    m_SuIsSupportedFunction == null ||
                    m_SuCallDriver == null ||
                    m_SuDetach == null)
                {
                    goto _EXIT;                    
                }
                else
                {
                    // The flag is set only after SuInitialize returns, so an exception inside it
                    // leaves the flag false and the cleanup below releases the library.
                    m_SuInitialize(SU_INIT_SUGETMACHINEID);
                    m_bIntialed = true;
                }
            }
            catch
            {
                
            }

// Also reached by falling out of the try block or the empty catch, so exceptions get the same
// cleanup as the explicit jumps.
_EXIT:
            if (false == m_bIntialed)
            {
                // Frees a library that loaded but could not be bound or initialized, and zeroes
                // the handle so Uninitialize does not free it again.
                if (IntPtr.Zero != m_DllModule)
                {
                    FreeLibrary(m_DllModule);
                    m_DllModule = IntPtr.Zero;
                }

                m_SuDetach              = null;
                m_SuInitialize          = null;
                m_SuIsSupportedFunction = null;
                m_SuCallDriver          = null;
            }

            // The return value mirrors m_bIntialed; the constructor discards it.
            return m_bIntialed;
        }

    }
}

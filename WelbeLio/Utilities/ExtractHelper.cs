/*
 * Checks a plug-in file before a host loads it. VerifyDigitalSignature copies a WINTRUST_FILE_INFO
 * and a WINTRUST_DATA into unmanaged memory and asks WinVerifyTrust; if wintrust.dll cannot be
 * loaded, it falls back to AuthenticodeFileCheck, which only looks for a certificate table.
 * IsSpecialDLLs matches the file name against assemblies already loaded. The two checks share no
 * state.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

namespace WelbeLio.Utilities
{
    /// <summary>
    /// Checks on the plug-in assemblies a host is about to load.
    /// </summary>
    public static class ExtractHelper
    {
        /// <summary>
        /// Passed as pgActionID, this selects the Authenticode policy provider for the check.
        /// </summary>
        private static readonly Guid WintrustActionGenericVerifyV2 = new Guid("00AAC56B-CD44-11d0-8CC2-00C04FC295EE");

        /// <summary>
        /// Whether the file carries a valid Authenticode signature, as the platform (WinVerifyTrust)
        /// judges it; off Windows, AuthenticodeFileCheck answers from the file.
        /// </summary>
        public static bool VerifyDigitalSignature(string path)
        {
            IntPtr fileInfo = IntPtr.Zero;
            IntPtr trustData = IntPtr.Zero;
            try
            {
                WINTRUST_FILE_INFO file = new WINTRUST_FILE_INFO { cbStruct = (uint)Marshal.SizeOf(typeof(WINTRUST_FILE_INFO)), pcwszFilePath = path };
                // The file info goes to unmanaged memory because WINTRUST_DATA points to it
                // through pFile, not by value.
                fileInfo = Marshal.AllocHGlobal(Marshal.SizeOf(file));
                Marshal.StructureToPtr(file, fileInfo, false);
                WINTRUST_DATA data = new WINTRUST_DATA
                {
                    cbStruct = (uint)Marshal.SizeOf(typeof(WINTRUST_DATA)),
                    dwUIChoice = 2,           // WTD_UI_NONE
                    fdwRevocationChecks = 0,  // WTD_REVOKE_NONE
                    dwUnionChoice = 1,        // WTD_CHOICE_FILE
                    pFile = fileInfo,
                    dwStateAction = 0,
                    dwProvFlags = 0x10        // WTD_SAFER_FLAG
                };
                trustData = Marshal.AllocHGlobal(Marshal.SizeOf(data));
                Marshal.StructureToPtr(data, trustData, false);
                // A result of 0 means the signature verified; any other return code (unsigned,
                // untrusted, bad digest) gives false.
                return WinVerifyTrust(IntPtr.Zero, WintrustActionGenericVerifyV2, trustData) == 0;
            }
            catch (DllNotFoundException)
            {
                // Reached when wintrust.dll cannot be loaded, as on platforms without it.
                return AuthenticodeFileCheck.HasSignature(path);
            }
            finally
            {
                // Each pointer stays IntPtr.Zero until its allocation succeeds, so only buffers
                // actually allocated are freed.
                if (trustData != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(trustData);
                }
                if (fileInfo != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(fileInfo);
                }
            }
        }

        /// <summary>
        /// Whether the file is on the special list: an assembly of the host itself, already loaded
        /// in this process, which is never loaded again as a plug-in.
        /// </summary>
        public static bool IsSpecialDLLs(string path)
        {
            string name = Path.GetFileNameWithoutExtension(path);
            // For example, "C:\plugins\WelbeLio.Utilities.dll" becomes "WelbeLio.Utilities" and
            // matches any loaded assembly of that simple name, ignoring case; the folder plays no
            // part.
            return AppDomain.CurrentDomain.GetAssemblies().Any(a => string.Equals(a.GetName().Name, name, StringComparison.OrdinalIgnoreCase));
        }

        [DllImport("wintrust.dll", CharSet = CharSet.Unicode)]
        private static extern int WinVerifyTrust(IntPtr hwnd, [MarshalAs(UnmanagedType.LPStruct)] Guid pgActionID, IntPtr pWVTData);

        /// <summary>
        /// Field order and widths must match the native struct, since cbStruct tells WinVerifyTrust
        /// the size it reads.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct WINTRUST_FILE_INFO
        {
            public uint cbStruct;
            public string pcwszFilePath;
            public IntPtr hFile;
            public IntPtr pgKnownSubject;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct WINTRUST_DATA
        {
            public uint cbStruct;
            public IntPtr pPolicyCallbackData;
            public IntPtr pSIPClientData;
            public uint dwUIChoice;
            public uint fdwRevocationChecks;
            /// <summary>
            /// With value 1, WinVerifyTrust reads pFile as the file choice of its union.
            /// </summary>
            public uint dwUnionChoice;
            public IntPtr pFile;
            public uint dwStateAction;
            public IntPtr hWVTStateData;
            public IntPtr pwszURLReference;
            public uint dwProvFlags;
            public uint dwUIContext;
        }
    }
}

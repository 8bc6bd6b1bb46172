using System;
using System.Runtime.InteropServices;

namespace ZalvaTec.KnownPath
{
    /// <summary>
    /// KnownPathManager class to handle the operation added in vista OS for obtain a path for installing program deaults.
    /// </summary>
    public class KnownPathManager
    {
        /// <summary>
        /// Pathes that avaiable for using in software of PELVOVAN Care Recovery 
        /// </summary>
        public enum PathEnum
        {
            ProgramFiles = 0,
            ProgramFilesX86,
            ProgramData,
            windir,
            Temp,
            system32,
            LocalAppData,
            CommonAppDataFolder
        }

        /// <summary>
        /// Get known path by enum num 
        /// </summary>
        /// <param name="pathNum">use to check the path that you need</param>
        /// <returns></returns>
        public string GetKnownPath(PathEnum pathNum) 
        {
            // Every unmatched case, and every failed lookup, leaves the result as an empty string,
            // so callers must test for empty before building paths on it.
            string pathString = String.Empty;

            switch (pathNum) 
            {
                case PathEnum.ProgramFiles:
                    pathString = GetPathById(new Guid("905e63b6-c1bf-494e-b29c-65b732d3d21a"));
                    break;
                case PathEnum.ProgramFilesX86:
                    pathString = GetPathById(new Guid("7C5A40EF-A0FB-4BFC-874A-C0F2E0B9FA8E"));
                    break;
                case PathEnum.ProgramData:
                case PathEnum.CommonAppDataFolder:
                    pathString = GetPathById(new Guid("62AB5D82-FDC1-4DC3-A9DD-070D1D495D97"));
                    break;
                case PathEnum.windir:
                    pathString = GetPathById(new Guid("F38BF404-1D43-42F2-9305-67DE0B28FC23"));
                    break;

                case PathEnum.Temp:
                    // The path is built by appending a fixed user-profile suffix to the folder
                    // this GUID returns, so it is only right if that folder is the profile root.
                    string localAppData = GetPathById(new Guid("5E6C858F-0E22-4760-9AFE-EA3317B67173"));
                    // localAppData is ""C:\Users\{user account}"
                    pathString = localAppData + "\\AppData\\Local\\Temp";
                    break;

                case PathEnum.system32:
                    pathString = GetPathById(new Guid("1AC14E77-02E7-4E5D-B744-2EB1AE5198B7"));
                    break;
                case PathEnum.LocalAppData:
                    pathString = GetPathById(new Guid("F1B32785-6FBA-4FCF-9D55-7B8E7F157091"));
                    break;
                default:
                    break;
            }

            return pathString;

        }

        /// <summary>
        /// The ProgramData folder, without a trailing separator.
        /// </summary>
        public string GetProgramDataPath()
        {
            return GetKnownPath(PathEnum.ProgramData);
        }

        /// <summary>
        /// The Windows folder.
        /// </summary>
        public string GetWindir()
        {
            return GetKnownPath(PathEnum.windir);
        }

        /// <summary>
        /// The System32 folder.
        /// </summary>
        public string GetSystem32Path()
        {
            return GetKnownPath(PathEnum.system32);
        }

        [DllImport("Shell32.dll", CharSet = CharSet.Unicode)]
        private static extern int SHGetKnownFolderPath([MarshalAs(UnmanagedType.LPStruct)] Guid rfid, uint dwFlags, IntPtr hToken, out IntPtr pszPath);

        /// <summary>
        /// Returns the folder path for a known-folder GUID, or an empty string when the shell call
        /// returns anything but zero.
        /// </summary>
        private string GetPathById(Guid rfid)
        {
            int hr = 0;
            IntPtr outPath;

            // Flags 0 and a zero token ask for the default path of the calling user.
            if ((hr = SHGetKnownFolderPath(rfid, 0, IntPtr.Zero, out outPath)) == 0) 
            {
                string path = Marshal.PtrToStringUni(outPath);
                // The shell allocates the returned string with the COM task allocator, so it is
                // freed only after being copied into a managed string.
                Marshal.FreeCoTaskMem(outPath);
                return path;
            }
            return String.Empty;
        }

    }
}

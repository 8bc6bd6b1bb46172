/*
 * Places or removes an empty CRMflag.vcmdat flag file in one app package's LocalState folder for
 * every local user account. Main runs only on OS version 6.2 or later. IsDeployFiles then requires
 * both Version.txt files under Program Files, a VC version of at least 8.4, and a false result
 * from IsVA8UUpgrade. If all of these pass, DeployFiles creates the folders and flags; otherwise
 * DeleteFiles removes any existing flags. Exceptions are caught and swallowed everywhere, so a
 * failing check counts as false, and a failing file operation stops the per-user loop without any
 * report.
 */
using System;
using Microsoft.Win32;
using System.IO;
using ZalvaTec.KnownPath;
using DeployCRMflag.Properties;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace DeployCRMflag
{
    static class Process
    {
        /// <summary>
        /// Subkey of HKEY_LOCAL_MACHINE from which GetVA8URegisterKeyValue reads the UpgradeFlag
        /// value.
        /// </summary>
        private const string REGISTRY_SUB_KEY_MITEVEL = @"SOFTWARE\Sony Corporation\PELVOVAN Care";

        /// <summary>
        /// Matches the level-0 entry that NetUserEnum returns, a single pointer to a Unicode name,
        /// so PtrToStructure can copy each entry into a managed string.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct USER_INFO_0
        {
            public string UserName;
        }

        [DllImport("Netapi32.dll")]
        extern static int NetUserEnum([MarshalAs(UnmanagedType.LPWStr)] string servername, int level, int filter, out IntPtr bufptr, int prefmaxlen, out int entriesread, out int totalentries, out int resume_handle);
        [DllImport("Netapi32.dll")]
        extern static int NetApiBufferFree(IntPtr Buffer);

        [STAThread]
        static void Main()
        {
            // Below version 6.2 the program exits without deploying or deleting anything.
            bool DoNext = IsOSWin8();
            
            if (DoNext)
            {
                // Deploy and delete are exclusive, so any failed check removes flags that were
                // placed on an earlier run.
                DoNext = IsDeployFiles();
                if (DoNext)
                    DeployFiles();
                else
                    DeleteFiles();
            }
        }

        #region Check Deloy or Not

        private static bool IsDeployFiles()
        {
            bool bDeploy = false;

            string vcVersionFilePath = GetVCVersionPath();
            string vcrVersionFilePath = GetVCRIVersionPath();

            try
            {
                // The checks short-circuit in order, so the version file is parsed only when both
                // paths exist, and IsVA8UUpgrade is consulted last. A true result from it blocks
                // deployment.
                if(!string.IsNullOrEmpty(vcVersionFilePath) 
                    && !string.IsNullOrEmpty(vcrVersionFilePath) 
                    && File.Exists(vcrVersionFilePath) 
                    && IsVCVersionHigherThan84(vcVersionFilePath)
                    && !IsVA8UUpgrade())
                {
                    bDeploy = true;
                }   
            }
            catch (Exception)
            {
                bDeploy = false;
            }

            return bDeploy;
        }

        private static string GetVCVersionPath()
        {
            string resultPath = string.Empty; ;
            try
            {

                KnownPathManager kPathManagerVC = new KnownPathManager();
                string programFileX86PathVC = kPathManagerVC.GetKnownPath(KnownPathManager.PathEnum.ProgramFiles);

                //Get VC version
                resultPath = programFileX86PathVC + "\\Sony\\PELVOVAN Care\\Version.txt";

                // An empty string is how callers learn that the file is missing.
                if (!File.Exists(resultPath))
                {
                    resultPath = string.Empty;
                }
            }
            catch (Exception) 
            {
                resultPath = string.Empty;
            }

            return resultPath;
        }

        //Criteria: VC is upgraded as version 8.4 or higher
        private static bool IsVCVersionHigherThan84(string versionPath)
        {
            bool bDeploy = false;

            try
            {
                if (!string.IsNullOrEmpty(versionPath) && File.Exists(versionPath))
                {
                    // Only the first line is read. Text such as "8" or "abc" makes Version.Parse
                    // throw, which the catch turns into false.
                    string vcVersion = File.OpenText(versionPath).ReadLine();
                    // Comparison is by component, so "8.10" is higher than "8.4"; "8.4" and
                    // "8.4.0" both pass, since an unset build number sorts lower than zero.
                    if (Version.Parse(vcVersion) >= Version.Parse("8.4"))
                    {
                        bDeploy = true;
                    }
                }

            }
            catch (Exception)
            {
                bDeploy = false;
            }

            return bDeploy;
        }

        private static string GetVCRIVersionPath()
        {
            string resultPath = string.Empty;
            
            try
            {

                KnownPathManager kPathManagerVC = new KnownPathManager();
                string programFileX86PathVC = kPathManagerVC.GetKnownPath(KnownPathManager.PathEnum.ProgramFiles);

                //Get VCR version
                resultPath = programFileX86PathVC + "\\Sony\\PELVOVAN Care Recovery\\Version.txt";

                if (!File.Exists(resultPath))
                {
                    resultPath = string.Empty;
                }
            }
            catch (Exception) 
            {
                resultPath = string.Empty;
            }

            return resultPath;
        }

        /// <summary>
        /// Returns true when the OS check passes and the .dat file exists under ProgramData, or
        /// when UpgradeFlag equals "1". In IsDeployFiles, a true result here means "do not deploy".
        /// </summary>
        private static bool IsVA8UUpgrade()
        {
            bool bDeploy = false;
            
            try
            {
                KnownPathManager pgMgr = new KnownPathManager();
                string path_ProgramDate = pgMgr.GetKnownPath(KnownPathManager.PathEnum.ProgramData);
                string path_Va8URegFile = path_ProgramDate + "\\Sony Corporation\\PELVOVAN Care\\9326DD50-86F1-44FA-B8FA-3032B74BEB5A.dat";

                // A missing key yields an empty string and a non-string value yields null.
                // IsNullOrEmpty below treats both as "no flag".
                string va8URegVal = GetVA8URegisterKeyValue();

                // Criteria: OS is Win8 / Win8.1 and VA8U registry file exist, or UpgradeFlag is 1
                if ((IsOSWin8() && File.Exists(path_Va8URegFile)) ||
                    (!string.IsNullOrEmpty(va8URegVal) &&
                    string.Equals("1", va8URegVal.ToLowerInvariant())))
                {
                    bDeploy = true;
                }
            }
            catch (Exception)
            {
            }
            
            return bDeploy;
        }

        private static List<string> GetAllUsersOfSystem()
        {
            List<string> allUsersNameList = new List<string>();

            // Call NetUserEnum to get the users on the computer
            IntPtr pBuf = IntPtr.Zero;
            int tempCount;
            int totalCount;
            int resume;
            // A null server name means the local computer. Filter 2 requests normal user accounts,
            // and -1 asks for all entries in one buffer. Only the returned entry count, tempCount,
            // drives the loop below.
            NetUserEnum(null, 0, 2, out pBuf, -1, out tempCount, out totalCount, out resume);

            try
            {
                // Get all user info entity
                if (tempCount > 0)
                {
                    USER_INFO_0[] uif = new USER_INFO_0[tempCount];
                    IntPtr pt = pBuf;
                    for (int i = 0; i < tempCount; i++)
                    {
                        uif[i] = (USER_INFO_0)Marshal.PtrToStructure(pt, typeof(USER_INFO_0));
                        // The entries are contiguous, so the pointer moves by one struct size,
                        // which is the pointer width: 8 bytes in a 64-bit process and 4 in a
                        // 32-bit one. ToInt64 keeps the arithmetic correct for 64-bit addresses.
                        pt = new IntPtr(pt.ToInt64() + Marshal.SizeOf(typeof(USER_INFO_0)));
                        allUsersNameList.Add(uif[i].UserName);
                    }
                    // Each name was already copied into a managed string, so freeing the native
                    // buffer leaves the list intact.
                    NetApiBufferFree(pBuf);
                }
            }
            catch (Exception)
            {
            }

            return allUsersNameList;
        }

        private static void DeployFiles()
        {

            try
            {
                List<string> allUsersNameList = GetAllUsersOfSystem();
                // Takes one letter, for example "C", which is used for the Users root of every
                // account.
                string rootDriveName = GetRootDriveName();

                foreach (string currentUserName in allUsersNameList)
                {
                    string vaPackagePath = rootDriveName + ":\\Users\\CurrentUserName\\AppData\\Local\\Packages\\BD9B8345.MiteVel_05bme2bjq6sag\\LocalState".Replace("CurrentUserName", currentUserName);
                    string vaFlagFilePath = vaPackagePath + "\\CRMflag.vcmdat";

                    if (!Directory.Exists(vaPackagePath))
                    {
                        // CreateDirectory also creates every missing parent, so the full chain
                        // appears even for an account with no profile folder yet.
                        Directory.CreateDirectory(vaPackagePath);
                    }

                    if (!File.Exists(vaFlagFilePath))
                    {
                        // Creates a zero-length file. An existing flag is left untouched.
                        File.Create(vaFlagFilePath);
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        private static void DeleteFiles()
        {
            try
            {
                List<string> allUsersNameList = GetAllUsersOfSystem();
                string rootDriveName = GetRootDriveName();

                foreach (string currentUserName in allUsersNameList)
                {
                    string vaPackagePath = rootDriveName + ":\\Users\\CurrentUserName\\AppData\\Local\\Packages\\BD9B8345.MiteVel_05bme2bjq6sag\\LocalState".Replace("CurrentUserName", currentUserName);
                    string vaFlagFilePath = vaPackagePath + "\\CRMflag.vcmdat";

                    // Only the flag file is removed. The package folder stays.
                    if (Directory.Exists(vaPackagePath) && File.Exists(vaFlagFilePath))
                    {
                        File.Delete(vaFlagFilePath);
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        private static string GetRootDriveName()
        {
            // This default is kept when the lookup throws. For example, an empty Program Files
            // path makes Substring(0,1) throw ArgumentOutOfRangeException, and "C" is returned.
            string resultPath = "C";
            try
            {

                KnownPathManager kPathManagerVC = new KnownPathManager();
                string programFileX86PathVC = kPathManagerVC.GetKnownPath(KnownPathManager.PathEnum.ProgramFiles);
                resultPath = programFileX86PathVC.Substring(0,1);

            }
            catch (Exception) { }

            return resultPath;
        }

        #endregion

        #region Registry check etc operations


        private static bool IsOSWin8()
        {
            bool bWin8 = false;

            try
            {
                Version osVer = Environment.OSVersion.Version; // OS version

                // Check OS, must Win8
                Version minVer = new Version("6.2");
                // Version 6.3 passes because 6.3 >= 6.2, while 6.1 fails.
                if (osVer >= minVer)
                {
                    bWin8 = true;
                }
            }
            catch (Exception)
            {
                bWin8 = false;
            }

            return bWin8;
        }

        private static string GetVA8URegisterKeyValue()
        {
            string regKeyVal = string.Empty;

            try
            {
                // Passing false opens the key read-only.
                RegistryKey key = Registry.LocalMachine.OpenSubKey(REGISTRY_SUB_KEY_MITEVEL, false);

                if (key != null)
                {
                    regKeyVal = key.GetValue("UpgradeFlag") as string;
                    key.Close();
                }
            }
            catch (Exception)
            {
            }

            return regKeyVal;
        }

        #endregion
    }
}

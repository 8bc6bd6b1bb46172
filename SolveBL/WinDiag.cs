/*
 * Reads the display name and description of a diagnostic package into static fields. Create takes
 * the Name and Description resource numbers from the package XML. When the package folder is
 * listed under the Windows diagnostics folder, Create then picks a culture subfolder of it, and it
 * loads DiagPackage.dll.mui from the chosen folder as a data file. EnumRes walks that module's
 * string-table blocks and fills StringTable up to the larger of the two numbers, and GetName and
 * GetDesc then return the found texts. All fields are static, so every instance shares one table
 * and the latest successful result.
 */
using System;
using System.Runtime.InteropServices;
using System.IO;
using System.Resources;
using System.Globalization;
using System.Collections.Generic;
using System.Text;
using ZalvaTec.KnownPath;
using MiteVel.Utilities.KeyUtilities;
using MiteVel.Utilities.VCUtilities;

namespace SolveBL
{
    /// <summary>
    /// 診断タイトルのマッピングラッパークラス
    /// </summary>
    public class WinDiag
    {
        /// <summary>
        /// With LOAD_LIBRARY_AS_DATAFILE the module is mapped only so its resources can be read;
        /// its code is not run.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "LoadLibraryEx", SetLastError = true)]
        private static extern IntPtr LoadLibraryEx(string lpFileName, IntPtr hFile, uint dwFlags);

        [DllImport("kernel32.dll", EntryPoint = "FreeLibrary", SetLastError = true)]
        static extern bool FreeLibrary(IntPtr hModule);

        [DllImport("kernel32.dll", EntryPoint = "EnumResourceNamesW", SetLastError = true, CharSet = CharSet.Unicode)]
        static extern bool EnumResourceNamesWithName(IntPtr hModule,
            string lpszType, EnumResNameDelegate lpEnumFunc, IntPtr lParam);

        [DllImport("kernel32.dll", EntryPoint = "EnumResourceNamesW", SetLastError = true, CharSet = CharSet.Unicode)]
        static extern bool EnumResourceNamesWithID(IntPtr hModule,
            uint lpszType, EnumResNameDelegate lpEnumFunc, IntPtr lParam);

        [DllImport("kernel32.dll", EntryPoint = "FindResource")]
        static extern IntPtr FindResource(IntPtr hModule, IntPtr lpName, IntPtr lpType);

        [DllImport("kernel32.dll", EntryPoint = "LoadResource", SetLastError = true)]
        static extern IntPtr LoadResource(IntPtr hModule, IntPtr hResInfo);

        private delegate bool EnumResNameDelegate(IntPtr hModule, IntPtr lpszType, IntPtr lpszName, IntPtr lParam);

        /// <summary>
        /// 6 is the standard Win32 resource type for string tables, and each of their blocks holds
        /// 16 strings.
        /// </summary>
        private const uint RT_STRING = 6;
        private const uint LOAD_LIBRARY_AS_DATAFILE = 0x2;

        /// <summary>
        /// The highest string number wanted. EnumRes skips blocks beyond it and stops reading
        /// entries once it is passed.
        /// </summary>
        static private int MaxIndex;

        static private UTF8Encoding utf8 = new System.Text.UTF8Encoding();
        /// <summary>
        /// Maps string number to text. Create clears it first, then EnumRes fills it.
        /// </summary>
        static private Dictionary<int, string> StringTable = new Dictionary<int, string>();

        /// <summary>
        /// Only a successful Create sets these, so after a failed Create the getters return the
        /// earlier values, or null before any success.
        /// </summary>
        static private String Name;
        static private String Desc;

        /// <summary>
        /// Cached full paths of every folder under the Windows diagnostics folder.
        /// </summary>
        static private List<string> _systemDiagnosticList = new List<string>();

        private bool isExist(int number)
        {
            return StringTable.ContainsKey(number);
        }

        /// <summary>
        /// Callers check isExist first, because TryGetValue would set ret to null for a missing
        /// number.
        /// </summary>
        private String GetString(int number)
        {
            String ret = "";
            StringTable.TryGetValue(number, out ret);
            return ret;
        }

        /// <summary>
        /// パッケージ名を取得
        /// </summary>
        /// <returns></returns>
        public String GetName()
        {
            return Name;
        }

        /// <summary>
        /// パッケージ情報を取得
        /// </summary>
        /// <returns></returns>
        public String GetDesc()
        {
            return Desc;
        }

        /// <summary>
        /// メッセージテーブル生成
        /// </summary>
        /// <param name="idx">インデックスファイル名</param>
        /// <returns></returns>
        public bool Create(String idx)
        {
            //初期化
            StringTable.Clear();

            //Windows取得
            KnownPathManager kpm = WelbeLio.App.AppCore.ApplicationService.GetInstanceOf<KnownPathManager>();

            String Windows = kpm.GetWindir();
            // The package path is the Windows folder path followed directly by idx, with no
            // separator added.
            String IdxFilePath = Windows + idx;
            if (!System.IO.File.Exists(IdxFilePath))
            {
                return false;
            }

            // Removing the package file name leaves its folder, e.g.
            // "\\x\\Foo\\DiagPackage.diagpkg" becomes "\\x\\Foo\\".
            String diagDir = Windows + idx.Replace("DiagPackage.diagpkg", "");



            //idxファイル解析
            int TitleIdx;
            int DescIdx;
            String Buff;
            XMLWrapper xmlDoc = new XMLWrapper();
            XMLWrapper xmlEle;
            try
            {
                xmlDoc.LoadXmlFile(IdxFilePath);

                xmlEle = xmlDoc.FindChild("DisplayInformation");
                Buff = xmlEle.GetChildContent("Name");
                // Parses the text after the first hyphen, so "abc-12" gives 12. With no hyphen,
                // IndexOf returns -1 and the whole text is parsed. Non-numeric text throws, and
                // Create then fails.
                TitleIdx = Convert.ToInt32(Buff.Substring(Buff.IndexOf("-") + 1));


                Buff = xmlEle.GetChildContent("Description");
                DescIdx = Convert.ToInt32(Buff.Substring(Buff.IndexOf("-") + 1));
            }
            catch
            {
                return false;
            }

            try
            {

                // If the package folder is not among the known diagnostics folders, diagDir stays
                // unchanged and the .mui file is read straight from it.
                bool bDirSelect = false;
                string normalPath = string.Empty;
                string checkedPath = "";
                // systemDiagnosticフォルダのファイルが記載されていないことがあるので、
                // もう一段階下へ移動するようにする
                if (IsCorrectSystemDiagnosticFolder(diagDir, ref checkedPath))
                {
                    // Only culture-named subfolders such as "en-US" are examined. A match for
                    // VCCommonFunc.Instance.CultureFolder is taken at once. Otherwise the last
                    // match for the current UI culture becomes the fallback.
                    foreach (string folderName in Directory.GetDirectories(checkedPath, "??-??"))
                    {
                        if (folderName.Contains(CultureInfo.CurrentUICulture.ToString()))
                        {
                            normalPath = folderName;
                        }
                        if (folderName.Contains(VCCommonFunc.Instance.CultureFolder))
                        {
                            diagDir = folderName;
                            bDirSelect = true;
                            break;
                        }
                    }

                    if (!bDirSelect)
                    {
                        if (!string.IsNullOrEmpty(normalPath))
                        {
                            diagDir = normalPath;
                        }
                        else
                        {
                            // With neither match, the first culture-named subfolder is used. If
                            // there is none, indexing [0] throws and Create returns false.
                            checkedPath = "";
                            if (IsCorrectSystemDiagnosticFolder(diagDir, ref checkedPath))
                            {
                                diagDir = Directory.GetDirectories(checkedPath, "??-??")[0];
                            }
                        }
                    }
                }
            }
            catch { return false; }

            //多言語リソースを解析
            if (!CreateTable(diagDir + "\\DiagPackage.dll.mui", Math.Max(TitleIdx, DescIdx)))
            {
                return false;
            }

            // CreateTable reads only up to the larger number, and a number absent from every
            // loaded block still fails here.
            if (!isExist(TitleIdx) || !isExist(DescIdx))
            {
                return false;
            }

            Name = GetString(TitleIdx);
            Desc = GetString(DescIdx);

            return true;
        }

        /// <summary>
        /// Loads the .mui file as a data module and lets EnumRes fill StringTable from its
        /// string-table blocks. Returns true only when the enumeration call reports success.
        /// </summary>
        private bool CreateTable(String Path, int number)
        {
            // The callback receives IntPtr.Zero as lParam, so the upper bound reaches it through
            // this static field.
            MaxIndex = number;

            if (!String.IsNullOrEmpty(Path))
            {
                IntPtr hInst = LoadLibraryEx(Path, IntPtr.Zero, LOAD_LIBRARY_AS_DATAFILE);
                if (EnumResourceNamesWithID(hInst, RT_STRING, new EnumResNameDelegate(EnumRes), IntPtr.Zero))
                {
                    FreeLibrary(hInst);
                    return true;
                }
            }
            return false;
        }


        /// <summary>
        /// Called once per string-table block. Block N holds strings (N-1)*16 to (N-1)*16+15,
        /// stored in sequence, each as a length character followed by that many UTF-16 characters.
        /// </summary>
        private static bool EnumRes(IntPtr hModule, IntPtr lpszType, IntPtr lpszName, IntPtr lParam)
        {
            // For example, block 3 starts at string 32. A block starting above MaxIndex is
            // skipped, and returning true keeps the enumeration going.
            int id = (lpszName.ToInt32() - 1) * 16;
            if (MaxIndex < id)
            {
                return true;
            }

            int pos = 0;
            byte len = 0;
            bool bNext = false;
            String str = "";
            try
            {
                // Reads 1024 characters with the length given, so zero-length entries (NUL
                // characters) inside the block are kept.
                str = Marshal.PtrToStringUni(LoadResource(hModule, FindResource(hModule, lpszName, lpszType)), 1024);
            }
            catch
            {
                // On failure, the empty text with id 15 makes the loop run once: len is 0 and id
                // becomes 16, whose low four bits are zero, so the loop stops.
                str = "\0";
                id = 15;
            }

            do
            {
                try
                {
                    // Convert.ToByte throws for a length above 255, and so does reading past the
                    // end of the text. The catch then ends this block.
                    len = Convert.ToByte(str[pos]);
                    if (len > 0)
                    {
                        byte[] utf8Val = utf8.GetBytes(str.Substring(pos + 1, len));
                        StringTable.Add(id, utf8.GetString(utf8Val));
                    }

                    // Skips the length character and the text. A zero-length slot stores nothing
                    // but still advances pos and id by one.
                    pos += len + 1;

                    id++;
                    // Stops when id reaches the next block (low four bits zero, e.g. 48 after 47)
                    // or passes MaxIndex.
                    bNext = !((id & 0xF) != 0 && MaxIndex >= id);
                }
                catch
                {
                    // This also catches StringTable.Add throwing for a number that is already
                    // present.
                    bNext = true;
                }

            } while (!bNext);

            return true;
        }

        /// <summary>
        /// 診断情報格納フォルダのパスなのか
        /// </summary>
        /// <returns>true:存在する false:存在しない</returns>
        private bool IsCorrectSystemDiagnosticFolder(string path, ref string checkedPath)
        {
            bool ret = false;
            // The list is rebuilt only while the cache is empty, so an empty result is rebuilt on
            // every call.
            if (_systemDiagnosticList.Count == 0)
            {
                _systemDiagnosticList = GetWindowsFolders("");
            }
            // For a path ending in a separator, GetDirectoryName returns that same folder without
            // the separator, so the folder built in Create can match its list entry.
            string target = Path.GetDirectoryName(path);
            for (int idx = 0; idx < _systemDiagnosticList.Count; idx++)
            {
                if (_systemDiagnosticList[idx].Equals(target))
                {
                    checkedPath = _systemDiagnosticList[idx];
                    ret = true;
                    break;
                }
            }
            return ret;
        }

        /// <summary>
        /// Lists full folder paths depth-first, each folder followed by all its descendants. It
        /// starts under directory, or under the Windows diagnostics folder when directory is empty.
        /// </summary>
        private List<string> GetWindowsFolders(string directory)
        {
            string target = "";
            
            List<string> names = new List<string>();
            //Windows直下に存在しているフォルダの取得
            if (string.IsNullOrEmpty(directory))
            {
                ZalvaTec.KnownPath.KnownPathManager pathmanager = new ZalvaTec.KnownPath.KnownPathManager();
                target = Path.Combine(pathmanager.GetWindir(), "diagnostics");
            }
            else
            {
                target = directory;
            }

            // Any exception, such as denied access, ends the listing at this level and returns the
            // folders gathered so far.
            try
            {
                string[] windowsFolders = Directory.GetDirectories(target);
                foreach (string folder in windowsFolders)
                {
                    names.Add(folder);
                    // Recursion happens only for folders that have subfolders, and the recursive
                    // call lists those subfolders itself.
                    string[] nextDirectories = Directory.GetDirectories(folder);
                    if (nextDirectories.Length != 0)
                    {
                        foreach (string nextFolder in GetWindowsFolders(folder))
                        {
                            names.Add(nextFolder);
                        }
                    }
                }
            }
            catch
            {
                //何もしない
            }

            return names;
        }
    }
}

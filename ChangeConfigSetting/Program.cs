/*
 * Command-line tool that takes one switch and changes the product's installed configuration. It
 * can rewrite feature flags in encrypted features.xml files, restore a region features.xml into
 * the ProgramData folder, encrypt report and message XML files that are still plain text, or stop
 * and then disable or delete scheduled tasks. Main picks the action from the first argument and
 * returns 0 in every case, because each action catches its own exceptions. The two flag-editing
 * actions share _listResultPath: each one clears it, fills it with the recursive GetAllPathList
 * scan of the langregion folder under the executable's directory, and then decrypts, edits, saves
 * and re-encrypts each file in turn. The task actions read task names from a native export and run
 * schtasks.exe through LaunchProgram, waiting for each call to finish.
 */
#region << Using >>

using System;
using System.IO;
using System.Collections.Generic;
using System.Xml;

using System.Diagnostics;

using System.Runtime.InteropServices;

using MiteVel.Utilities;
using KeyUtilities = MiteVel.Utilities.KeyUtilities;
using ZalvaTec.KnownPath;

using WelbeLio.Localization;

#endregion << Using >>

namespace ChangeConfigSetting
{
    /// <summary>
    /// Program Class
    /// </summary>
    class Program
    {
        #region << Variable >>

        /// <summary>
        /// Holds the features.xml paths found by GetAllPathList. It is shared by both flag-editing
        /// methods, so each clears it before scanning, or paths from an earlier scan would be
        /// edited twice.
        /// </summary>
        private static List<string> _listResultPath = new List<string>();

        private static bool enableCollect = true;

        private const string SettingNodeName = @"RunIntelMonitor";

        private const string SettingNewNodeName = @"RunPerfMonitor";

        private const string MetricsValue = @"value";

        /// <summary>
        /// Cache of the accepted region features.xml paths. IsCorrectFeaturesPath fills it on first
        /// use only, and it stays filled for the rest of the process.
        /// </summary>
        private static List<String> _featureFolderList = new List<string>();
        #endregion << Variable >>

        #region << DLL Import >>

        /// <summary>
        /// Native export that returns a pointer to a UTF-16 string. The callers read it as a
        /// comma-separated list of task names.
        /// </summary>
        [DllImport("TaskScheduler.dll", EntryPoint = "GetAllTaskName")]
        private static extern IntPtr GetAllTaskName();

        #endregion << DLL Import >>

        /// <summary>
        /// Main method to change configuration settings according to the argument
        /// </summary>
        /// <param name="args">Arguments</param>
        /// <returns>Always 0</returns>
        static int Main(string[] args)
        {
            // With no arguments, nothing runs and the process still exits with 0. Any arguments
            // after the first are ignored.
            if (args.Length > 0)
            {
                // The switch is lowercased with the invariant culture, so "/METRICS" and
                // "/metrics" both match. An unknown switch falls through every branch and does
                // nothing.
                if (args[0].ToLowerInvariant().Equals("/metrics"))
                {
                    ModifyFeaturesSetting();
                }
                else if (args[0].ToLowerInvariant().Equals("/vudisable"))
                {
                    CopyFeaturesXml();
                }
                else if (args[0].ToLowerInvariant().Equals("/disablevaioupdate"))
                {
                    ModifyFeaturesSettingForNonGURU();
                }
                else if (args[0].ToLowerInvariant().Equals("/security"))
                {
                    // Reports are encrypted first and then the message file. The two calls catch
                    // their exceptions separately, so a failure in the first does not stop the
                    // second.
                    EncryptStatusReport();
                    EncryptMessage();
                }
                else if (args[0].ToLowerInvariant().Equals("/disable"))
                {
                    DisableVKTask();
                }
                else if (args[0].ToLowerInvariant().Equals("/delete"))
                {
                    DeleteVKTask();
                }
            }

            return 0;
        }


        /// <summary>
        /// Copy back PELVOVAN Care 4.x Features.xml file
        /// </summary>
        private static void CopyFeaturesXml()
        {
            try
            {
                // The target is the features.xml in the product's ProgramData folder. This copy is
                // what gets replaced.
                KnownPathManager pathMgr = new KnownPathManager();
                String pathExist = pathMgr.GetProgramDataPath() + @"\Sony Corporation\PELVOVAN Care\features.xml";

                //Copy Features.xml to folder "C:\ProgramData\Sony Corporation\PELVOVAN Care"
                ILocalizationSupport langSupport = new LocalizationSupport();
                // Candidate region file under the current language folder. It is copied only if it
                // matches one of the known paths exactly.
                String filePathRegion = langSupport.GetLangPath() + @"\features.xml";
                // This is only a starting value for the ref argument. On a match,
                // IsCorrectFeaturesPath overwrites it with the matched list entry, and the copy
                // runs only after a match, so the copy source is always that matched region path
                // and never this literal.
                string fileDefault = @"C:\Program Files\Sony\PELVOVAN Care\langregion\Default\en-US\features.xml";

                if (File.Exists(filePathRegion) && IsCorrectFeaturesPath(filePathRegion, ref fileDefault))
                {
                    //Delete Features.xml in folder "C:\ProgramData\Sony Corporation\PELVOVAN Care"
                    // The installed copy is deleted only when a region file replaces it, because
                    // File.Copy without overwrite throws when the target exists.
                    if (File.Exists(pathExist))
                    {
                        File.Delete(pathExist);
                    }

                    // Any failure here or above (missing folder, access denied) is swallowed, so
                    // the switch ends quietly and may leave the old file deleted.
                    File.Copy(fileDefault, pathExist);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Check file Features.xml is correct path
        /// </summary>
        /// <param name="filePath">File Path</param>
        /// <param name="checkedFileName">File name checked</param>
        /// <returns>True if correct</returns>
        private static bool IsCorrectFeaturesPath(string filePath, ref string checkedFileName)
        {
            // Returns true only when filePath equals one of the 30 built-in paths. In that case
            // checkedFileName is set to that entry; otherwise checkedFileName is left as the
            // caller passed it.
            bool isCorrect = false;

            //Add all features.xml path to ArrayList.
            if (_featureFolderList.Count == 0)
            {
                // BaseDirectory normally ends with a separator, so the format yields, for example,
                // "C:\App\" plus "langregion\JP\ja-JP\features.xml" as
                // "C:\App\langregion\JP\ja-JP\features.xml".
                String baseDirectory = AppDomain.CurrentDomain.BaseDirectory;

                _featureFolderList.Add(string.Format("{0}langregion\\{1}", baseDirectory, @"AP\en-US\features.xml"));
                _featureFolderList.Add(string.Format("{0}langregion\\{1}", baseDirectory, @"AP\fr-FR\features.xml"));
                _featureFolderList.Add(string.Format("{0}langregion\\{1}", baseDirectory, @"AP\ko-KR\features.xml"));
                _featureFolderList.Add(string.Format("{0}langregion\\{1}", baseDirectory, @"AP\th-TH\features.xml"));
                _featureFolderList.Add(string.Format("{0}langregion\\{1}", baseDirectory, @"AP\tr-TR\features.xml"));
                _featureFolderList.Add(string.Format("{0}langregion\\{1}", baseDirectory, @"AP\zh-CN\features.xml"));
                _featureFolderList.Add(string.Format("{0}langregion\\{1}", baseDirectory, @"AP\zh-TW\features.xml"));
                _featureFolderList.Add(string.Format("{0}langregion\\{1}", baseDirectory, @"CN\zh-CN\features.xml"));
                _featureFolderList.Add(string.Format("{0}langregion\\{1}", baseDirectory, @"Default\en-US\features.xml"));
                _featureFolderList.Add(string.Format("{0}langregion\\{1}", baseDirectory, @"EU\bg-BG\features.xml"));
                _featureFolderList.Add(string.Format("{0}langregion\\{1}", baseDirectory, @"EU\cs-CZ\features.xml"));
                _featureFolderList.Add(string.Format("{0}langregion\\{1}", baseDirectory, @"EU\de-DE\features.xml"));
                _featureFolderList.Add(string.Format("{0}langregion\\{1}", baseDirectory, @"EU\el-GR\features.xml"));
                _featureFolderList.Add(string.Format("{0}langregion\\{1}", baseDirectory, @"EU\en-GB\features.xml"));
                _featureFolderList.Add(string.Format("{0}langregion\\{1}", baseDirectory, @"EU\es-ES\features.xml"));
                _featureFolderList.Add(string.Format("{0}langregion\\{1}", baseDirectory, @"EU\fr-FR\features.xml"));
                _featureFolderList.Add(string.Format("{0}langregion\\{1}", baseDirectory, @"EU\hu-HU\features.xml"));
                _featureFolderList.Add(string.Format("{0}langregion\\{1}", baseDirectory, @"EU\it-IT\features.xml"));
                _featureFolderList.Add(string.Format("{0}langregion\\{1}", baseDirectory, @"EU\nl-NL\features.xml"));
                _featureFolderList.Add(string.Format("{0}langregion\\{1}", baseDirectory, @"EU\pl-PL\features.xml"));
                _featureFolderList.Add(string.Format("{0}langregion\\{1}", baseDirectory, @"EU\ro-RO\features.xml"));
                _featureFolderList.Add(string.Format("{0}langregion\\{1}", baseDirectory, @"EU\ru-RU\features.xml"));
                _featureFolderList.Add(string.Format("{0}langregion\\{1}", baseDirectory, @"EU\sk-SK\features.xml"));
                _featureFolderList.Add(string.Format("{0}langregion\\{1}", baseDirectory, @"EU\tr-TR\features.xml"));
                _featureFolderList.Add(string.Format("{0}langregion\\{1}", baseDirectory, @"JP\ja-JP\features.xml"));
                _featureFolderList.Add(string.Format("{0}langregion\\{1}", baseDirectory, @"US\en-CA\features.xml"));
                _featureFolderList.Add(string.Format("{0}langregion\\{1}", baseDirectory, @"US\en-US\features.xml"));
                _featureFolderList.Add(string.Format("{0}langregion\\{1}", baseDirectory, @"US\es-MX\features.xml"));
                _featureFolderList.Add(string.Format("{0}langregion\\{1}", baseDirectory, @"US\fr-CA\features.xml"));
                _featureFolderList.Add(string.Format("{0}langregion\\{1}", baseDirectory, @"US\pt-BR\features.xml"));
            }

            // A null or empty path returns false without scanning.
            if (!string.IsNullOrEmpty(filePath))
            {
                for (int i = 0; i < _featureFolderList.Count; i++)
                {
                    // String.Equals is ordinal and case-sensitive. A path that differs only in
                    // letter case or separator style from the built-in entry therefore does not
                    // match.
                    if (_featureFolderList[i].Equals(filePath))
                    {
                        checkedFileName = _featureFolderList[i];
                        isCorrect = true;
                        break;
                    }
                }
            }

            return isCorrect;
        }

        /// <summary>
        /// Recursive Function to Find all Features.xml path
        /// </summary>
        /// <param name="pathSearch">Directory Path to search</param>
        private static void GetAllPathList(string pathSearch)
        {
            // The test is a case-insensitive suffix on the full path, so any file whose name ends
            // in "features.xml" is collected, not only files with exactly that name.
            string filterFile = @"features.xml";

            // Each recursion level has its own try. A directory that cannot be listed is skipped
            // along with its subtree, while its sibling directories are still scanned.
            try
            {
                DirectoryInfo dirInfo = new DirectoryInfo(pathSearch);

                DirectoryInfo[] childDirs = dirInfo.GetDirectories();
                FileInfo[] filesInDir = dirInfo.GetFiles();

                // Files in a directory are added before its subdirectories are visited, so the
                // list is in pre-order: for example, a\features.xml comes before a\b\features.xml.
                foreach (FileInfo foundFile in filesInDir)
                {
                    if (foundFile.FullName.ToLowerInvariant().EndsWith(filterFile))
                    {
                        _listResultPath.Add(foundFile.FullName.Trim());
                    }
                }

                foreach (DirectoryInfo dir in childDirs)
                {
                    GetAllPathList(dir.FullName);
                }
            }
            catch
            {
                //Consume ex.Message
            }
        }

        /// <summary>
        /// Modify Features.xml and enable Sw Metrics
        /// </summary>
        /// <returns>Always false</returns>
        private static bool ModifyFeaturesSetting()
        {
            // Nothing ever sets this to true, so the method returns false whatever it changes.
            bool isEnable = false;

            // One XmlDocument is reused for every file. Each Load replaces the previous content,
            // so the edits from one file never carry into the next.
            XmlDocument xmlDoc = new XmlDocument();
            XmlNode xnlFeaturesNode, rootNode;

            string pathDir = System.AppDomain.CurrentDomain.BaseDirectory.ToString();
            // GetAllPathList appends to the shared list, so it is cleared first to avoid
            // processing paths from an earlier scan.
            _listResultPath.Clear();

            //find and keep all path of feature.xml in ArrayList object
            GetAllPathList(pathDir + @"langregion");

            string filePath = string.Empty;

            // The try wraps the whole loop. One exception, from a failed decryption, bad XML or a
            // missing attribute, ends processing of that file and every file after it.
            try
            {
                // loop for update all path of featues.xnl
                for (int i = 0; i < _listResultPath.Count; i++)
                {
                    filePath = _listResultPath[i];

                    //Check file feature is exist or not exist
                    if (!string.IsNullOrEmpty(filePath) && File.Exists(filePath))
                    {
                        // Decrypt file previously
                        MemoryStream decryptOutputStream = new MemoryStream();
                        // The file on disk is encrypted, so it is decrypted into memory and parsed
                        // from there; the plain XML never exists as a separate file.
                        KeyUtilities.Aes.DecryptFile(filePath, ref decryptOutputStream);
                        xmlDoc.Load(decryptOutputStream);
                        decryptOutputStream.Dispose();

                        rootNode = xmlDoc.DocumentElement;

                        if (rootNode != null && rootNode.HasChildNodes)
                        {
                            // Each direct child of the root is treated as a feature node.
                            xnlFeaturesNode = rootNode.FirstChild;
                            do
                            {
                                // A child without a Name or Enabled attribute, or a non-element
                                // child such as a comment (whose Attributes is null), throws here.
                                if (xnlFeaturesNode.Attributes["Name"].Value.ToString() == "Metrics" && xnlFeaturesNode.Attributes["Enabled"].Value.ToString() == "false")
                                {
                                    // Appending an attribute with a name the node already has
                                    // replaces the existing one, so this effectively sets Enabled
                                    // from false to true.
                                    XmlAttribute enableMetricsAttribute = xmlDoc.CreateAttribute("Enabled");
                                    enableMetricsAttribute.Value = "true";
                                    xnlFeaturesNode.Attributes.Append(enableMetricsAttribute);
                                }
                                else if (xnlFeaturesNode.Attributes["Name"].Value.ToString() == "MetricsImprovement" && xnlFeaturesNode.Attributes["Enabled"].Value.ToString() == "true")
                                {
                                    // This switches the MetricsImprovement feature off. Metrics
                                    // and MetricsImprovement end up in opposite states only when
                                    // they start out as false and true.
                                    XmlAttribute disableMetricsAttribute = xmlDoc.CreateAttribute("Enabled");
                                    disableMetricsAttribute.Value = "false";
                                    xnlFeaturesNode.Attributes.Append(disableMetricsAttribute);
                                }

                                // The loop visits every sibling; it does not stop at the first
                                // match.
                                xnlFeaturesNode = xnlFeaturesNode.NextSibling;
                            }
                            while (xnlFeaturesNode != null);

                            // Save to XML
                            xmlDoc.Save(filePath);

                            // Encrypt file to prevent hacking
                            KeyUtilities.Aes.EncryptFile(filePath, filePath);
                        }
                    }
                }
            }
            catch
            {
                //Consume Exception 
            }

            return isEnable;
        }

        /// <summary>
        /// Disable Key, GUI for VC in Non-GURU
        /// </summary>
        /// <returns>True if function pass</returns>
        private static bool ModifyFeaturesSettingForNonGURU()
        {
            bool isEnable = false;

            XmlDocument xmlDoc = new XmlDocument();
            XmlNode xnlFeaturesNode, rootNode;

            string pathDir = System.AppDomain.CurrentDomain.BaseDirectory.ToString();
            _listResultPath.Clear();

            //find and keep all path of feature.xml in ArrayList object
            GetAllPathList(pathDir + @"langregion");

            string filePath = string.Empty;

            try
            {
                // loop for update all path of featues.xnl
                for (int i = 0; i < _listResultPath.Count; i++)
                {
                    filePath = _listResultPath[i];

                    //Check file feature is exist or not exist
                    if (!string.IsNullOrEmpty(filePath) && File.Exists(filePath))
                    {
                        // Decrypt file previously
                        MemoryStream decryptOutputStream = new MemoryStream();
                        KeyUtilities.Aes.DecryptFile(filePath, ref decryptOutputStream);
                        xmlDoc.Load(decryptOutputStream);
                        decryptOutputStream.Dispose();

                        rootNode = xmlDoc.DocumentElement;

                        if (rootNode != null && rootNode.HasChildNodes)
                        {
                            xnlFeaturesNode = rootNode.FirstChild;
                            do
                            {
                                // Only a MiteVelUpdate feature that has child nodes is examined.
                                // Its ConfigOptions child must exist and have a first child
                                // carrying a Value attribute, or the next lines throw and the
                                // outer catch ends the run.
                                if (xnlFeaturesNode.Attributes["Name"].Value.ToString().Equals("MiteVelUpdate") && xnlFeaturesNode.HasChildNodes)
                                {
                                    XmlNode configOptions = xnlFeaturesNode.SelectSingleNode("ConfigOptions");
                                    // Only the first option under ConfigOptions is checked. Any
                                    // later options are never changed.
                                    configOptions = configOptions.FirstChild;

                                    // The value is switched from "true" to "false" by replacing
                                    // the attribute, the same way as in ModifyFeaturesSetting.
                                    if (configOptions.Attributes["Value"].Value.ToString().Equals("true"))
                                    {
                                        XmlAttribute configOptionsValue = xmlDoc.CreateAttribute("Value");
                                        configOptionsValue.Value = "false";
                                        configOptions.Attributes.Append(configOptionsValue);

                                        // The break leaves the do-while, so no further features in
                                        // this file are scanned. Saving and re-encryption below
                                        // still run for this file.
                                        break;
                                    }
                                }

                                xnlFeaturesNode = xnlFeaturesNode.NextSibling;
                            }
                            while (xnlFeaturesNode != null);

                            // Save to XML
                            xmlDoc.Save(filePath);

                            // Encrypt file to prevent hacking
                            KeyUtilities.Aes.EncryptFile(filePath, filePath);
                        }
                    }
                }

                // This is reached only when every found file was handled without an exception. An
                // empty langregion folder also returns true.
                isEnable = true;
            }
            catch (Exception)
            {
                //Consume Exception 
            }

            return isEnable;
        }

        /// <summary>
        /// launch program for process log
        /// </summary>
        /// <param name="command">command as process information</param>
        /// <param name="cmdLine">arguments</param>
        /// <returns>Always an empty string</returns>
        private static string LaunchProgram(string command, string cmdLine, string startupPath, bool waitForWindow)
        {
            // Nothing assigns result, so callers always get an empty string back.
            string result = string.Empty;

            try
            {
                string pathDir = System.AppDomain.CurrentDomain.BaseDirectory.ToString();

                using (Process process = new Process())
                {
                    // With UseShellExecute set to true, output cannot be redirected.
                    // CreateNoWindow only applies without shell execution, so the hidden window
                    // style is what hides the console.
                    ProcessStartInfo processStartInfo = new ProcessStartInfo(command)
                    {
                        WorkingDirectory = string.IsNullOrEmpty(startupPath) ? pathDir : startupPath,
                        Arguments = cmdLine,
                        UseShellExecute = true,
                        RedirectStandardOutput = false,
                        CreateNoWindow = true,
                        WindowStyle = ProcessWindowStyle.Hidden
                    };
                    process.StartInfo = processStartInfo;
                    process.Start();
                    // Callers pass true so that each command finishes before the next starts.
                    // Without the wait, the process keeps running after the Process object is
                    // disposed.
                    if (waitForWindow)
                    {
                        process.WaitForExit();
                    }
                }
            }
            catch
            {
            }

            return result;
        }

        /// <summary>
        /// Encrypt Report before upgrade
        /// </summary>
        private static void EncryptStatusReport()
        {
            try
            {
                KnownPathManager pathMgr = new KnownPathManager();
                // Reports are read from the "report" subfolder of the product's ProgramData
                // folder.
                String reportPath = pathMgr.GetProgramDataPath() + "\\Sony Corporation\\PELVOVAN Care\\";

                string folderReport = reportPath + @"report";

                if (Directory.Exists(folderReport))
                {
                    // Only files at the top level named like "Report*.xml" are considered;
                    // subfolders are not searched.
                    string[] arrReport = Directory.GetFiles(folderReport, "Report*.xml", SearchOption.TopDirectoryOnly);

                    for (int iReport = 0; iReport < arrReport.Length; iReport++)
                    {
                        // A file that still parses as XML is plain text and gets encrypted. A file
                        // that fails to parse is assumed to be encrypted already and is skipped,
                        // which keeps a file from being encrypted twice.
                        if (VerifyXmlFormat(arrReport[iReport]))
                        {
                            // Source and target are the same path, with UTF-8 text encoding. If
                            // one file fails, the catch ends the loop, so the remaining reports
                            // are not encrypted.
                            KeyUtilities.Aes.EncryptFile(arrReport[iReport], arrReport[iReport], System.Text.Encoding.UTF8);
                        }
                    }
                }
            }
            catch
            {
                //Consume Exception if cannot encrypt
            }
        }

        /// <summary>
        /// Encrypt message before upgrade
        /// </summary>
        private static void EncryptMessage()
        {
            try
            {
                KnownPathManager pathMgr = new KnownPathManager();
                String messagePath = pathMgr.GetProgramDataPath() + "\\Sony Corporation\\PELVOVAN Care\\";

                string folderMessage = messagePath + @"Message.xml";

                // The same parse test as for reports keeps an already-encrypted Message.xml from
                // being encrypted again.
                if (File.Exists(folderMessage) && VerifyXmlFormat(folderMessage))
                {
                    KeyUtilities.Aes.EncryptFile(folderMessage, folderMessage, System.Text.Encoding.UTF8);
                }
            }
            catch
            {
                //Consume Exception if cannot encrypt
            }
        }

        /// <summary>
        /// Verify Xml Format to see if encrypt or not
        /// </summary>
        /// <param name="fileName">File name</param>
        /// <returns>True if file is XML Format</returns>
        private static bool VerifyXmlFormat(String fileName)
        {
            // Despite its name, this variable is true when the file loads as well-formed XML,
            // which means the file is still plain text.
            bool isEncrypt = false;

            // A null, empty or missing path returns false, so callers treat it as nothing to
            // encrypt.
            if (!String.IsNullOrEmpty(fileName) && File.Exists(fileName))
            {
                try
                {
                    XmlDocument doc = new XmlDocument();
                    doc.Load(fileName);

                    isEncrypt = true;
                }
                catch
                {
                    isEncrypt = false;
                }
            }

            return isEncrypt;
        }

        /// <summary>
        /// Disable all sony service scheduler task containing VKSvc
        /// </summary>
        private static void DisableVKTask()
        {
            try
            {
                // Both task actions get their names from this native call.
                IntPtr taskName = GetAllTaskName();
                string schdName = Marshal.PtrToStringUni(taskName);

                if (!string.IsNullOrEmpty(schdName))
                {
                    // Splitting on commas keeps empty entries, for example "A,,B" gives "A", "",
                    // "B". The empty ones are filtered out below.
                    string[] arrName = schdName.Split(',');
                    KnownPathManager pathMgr = new KnownPathManager();
                    // schtasks.exe is run by full path from the System32 folder.
                    String schtasks = pathMgr.GetSystem32Path() + @"\schtasks.exe";
                    string cmd = string.Empty;

                    // Task names are placed inside a quoted /TN path under the product's task
                    // folder.
                    string stringFormatDis = "/change /TN \"Sony Corporation\\PELVOVAN Care\\{0}\" /disable";
                    string stringFormatEnd = "/end /TN \"Sony Corporation\\PELVOVAN Care\\{0}\"";

                    foreach (string s in arrName)
                    {
                        // Only names containing "VKSvc" are handled. A name with a double quote is
                        // skipped because it would close the quoted /TN argument early.
                        if (!string.IsNullOrEmpty(s) && s.Contains("VKSvc") && !s.Contains("\""))
                        {
                            //Stop task
                            cmd = string.Format(stringFormatEnd, s);
                            // The running instance is ended first and then the task is disabled.
                            // Each schtasks call finishes before the next starts, and its exit
                            // code is not checked.
                            LaunchProgram(schtasks, cmd, string.Empty, true);

                            //Disable task
                            cmd = string.Format(stringFormatDis, s);
                            LaunchProgram(schtasks, cmd, string.Empty, true);
                        }
                    }
                }
            }
            catch
            {
                //Consume Exception
            }
        }

        /// <summary>
        /// Delete all sony service scheduler task containing VKSvc
        /// </summary>
        private static void DeleteVKTask()
        {
            try
            {
                IntPtr taskName = GetAllTaskName();
                string schdName = Marshal.PtrToStringUni(taskName);

                if (!string.IsNullOrEmpty(schdName))
                {
                    // The names are split and filtered here the same way as in DisableVKTask.
                    string[] arrName = schdName.Split(',');
                    KnownPathManager pathMgr = new KnownPathManager();
                    String schtasks = pathMgr.GetSystem32Path() + @"\schtasks.exe";
                    string cmd = string.Empty;

                    // /F makes schtasks delete the task without asking for confirmation, which a
                    // hidden, non-interactive run needs.
                    string stringFormatDis = "/delete /TN \"Sony Corporation\\PELVOVAN Care\\{0}\" /F";
                    string stringFormatEnd = "/end /TN \"Sony Corporation\\PELVOVAN Care\\{0}\"";

                    foreach (string s in arrName)
                    {
                        if (!string.IsNullOrEmpty(s) && s.Contains("VKSvc") && !s.Contains("\""))
                        {
                            //Stop task
                            cmd = string.Format(stringFormatEnd, s);
                            // The running instance is ended before the task is deleted, one
                            // schtasks call at a time. A failure in either call is neither
                            // detected nor reported.
                            LaunchProgram(schtasks, cmd, string.Empty, true);

                            //Delete task
                            cmd = string.Format(stringFormatDis, s);
                            LaunchProgram(schtasks, cmd, string.Empty, true);
                        }
                    }
                }
            }
            catch
            {
                //Consume Exception
            }
        }
    }    
}

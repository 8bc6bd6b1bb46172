/*
 * Downloads user-guide patches that an update server lists, unpacks them with a helper executable
 * and copies the unpacked guide into two local folders. ExecuteUpdate drives the whole run: it
 * reads the server URL from a configuration file, fetches the patch configuration URLs and patch
 * info, turns the patches that need downloading into download requests, then blocks until the
 * download manager's completion event has marked which patches arrived. Extraction runs only after
 * the power-cord check passes, and copying runs only when ShouldMoveFile accepts at least one
 * downloaded patch. Every exit goes through CleanUpAndReturn, which removes the extraction folder
 * and the downloaded zip files. The patch info collection is shared by ExecuteUpdate, the
 * completion handler and the helpers, and is updated in place.
 */
namespace HttpUpdate.ManualUpdate
{
    using System;
    using System.Linq;
    using ZalvaTec.KnownPath;
    using WelbeLio.APIs;
    using System.Threading;
    using static WelbeLio.App.AppCore;
    using WelbeLio.Metrics;
    using System.Diagnostics;
    using System.IO;

    /// <summary>
    /// Excute Http update
    /// </summary>
    public class ExecuteManualUpdate : System.IDisposable
    {
        /// <summary>
        /// All paths are built in the constructor from Utilities.DataPath; if DataPath is null or
        /// empty, ExecuteUpdate reports failure without contacting the server.
        /// </summary>
        private readonly string basePath = string.Empty;
        private readonly string localConfigurationPath = string.Empty;
        private readonly string downloadPath = string.Empty;
        private readonly string desPathLocalSite = string.Empty;
        private readonly string desPathLocalFolder = string.Empty;
        /// <summary>
        /// Filled by GetDownloadPatchInfo, then updated by ChangeBack (Downloaded and
        /// LocalDownloadPatch), and read by extraction, ShouldMoveFile and CleanUpAndReturn;
        /// ChangeBack may replace it with an empty collection.
        /// </summary>
        private System.Collections.ObjectModel.Collection<HttpUpdate.ManualUpdate.RuleManager.PatchInfo> patchInfoList;
        /// <summary>
        /// Resolved from the application services and may be null, in which case no handler is
        /// attached and ExecuteUpdate fails before any download.
        /// </summary>
        private IDownloadManager dm;
        /// <summary>
        /// Starts unsignaled, so WaitOne in ExecuteUpdate blocks until
        /// DownLoadComplete_EventHandler calls Set; auto-reset means each Set releases one wait and
        /// the event returns to unsignaled.
        /// </summary>
        private EventWaitHandle downloadSycnEvent = new EventWaitHandle(false, EventResetMode.AutoReset);

        /// <summary>
        /// Execute Manual Update
        /// </summary>
        public ExecuteManualUpdate()
        {
            this.basePath = Utilities.DataPath;
            this.localConfigurationPath = this.basePath + @"\Sony Corporation\VAIO Care\UpdateServerConfiguration.xml";
            downloadPath = this.basePath + @"\Sony Corporation\VAIO Care";
            desPathLocalSite = this.basePath + @"\Sony Corporation\VAIO Care\LocalSite\VAIO User Guide";
            desPathLocalFolder = this.basePath + @"\Sony Corporation\VAIO Care\UpdatedManual\VAIO User Guide";
            patchInfoList = new System.Collections.ObjectModel.Collection<HttpUpdate.ManualUpdate.RuleManager.PatchInfo>();
            dm = ApplicationService.GetInstanceOf<IDownloadManager>();

            if (dm != null)
            {
                // Attached once per instance; Dispose(true) and the finalizer detach it again.
                this.dm.DownLoadCompleted += this.DownLoadComplete_EventHandler;
            }
        }

        /// <summary>
        /// Destructor
        /// </summary>
        ~ExecuteManualUpdate()
        {
            if (dm != null)
            {
                try
                {
                    // Any exception from detaching the handler here is swallowed.
                    this.dm.DownLoadCompleted -= this.DownLoadComplete_EventHandler;
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Execute Update
        /// </summary>
        /// <param name="newUpdate">new update</param>
        /// <returns>whether executed successfully</returns>
        public bool ExecuteUpdate(out bool newUpdate)
        {
            bool result = true;
            // newUpdate is set to false only when the server offers nothing (no configuration
            // URLs, no patch info, or no patch needing download); every other failure leaves it
            // true.
            newUpdate = true;
            var knownPathManager = new KnownPathManager();
            var unzipTempPath = knownPathManager.GetProgramDataPath() + @"\Sony Corporation\VAIO Care\UnzippedFiles";

            // With no base path, result becomes false and control falls through to the final
            // CleanUpAndReturn.
            if (string.IsNullOrEmpty(basePath))
            {
                result = false;
            }
            else
            {
                // Obtain the server URL from the update server configuration file
                string serverUrl = string.Empty;
                UrlInfoManager urlManager = new UrlInfoManager();
                string remoteSitePath = Utilities.DataPath + @"\Sony Corporation\VAIO Care\UpdateServerConfiguration.xml";
                // The server URL comes from the same configuration file stored in
                // localConfigurationPath; an empty URL ends the run as a failure.
                serverUrl = urlManager.GetServerUrl(remoteSitePath);
                if (serverUrl.Length == 0)
                {
                    result = false;
                    return this.CleanUpAndReturn(unzipTempPath, result);
                }

                System.Collections.ObjectModel.Collection<string> urlInfo = new System.Collections.ObjectModel.Collection<string>();
                // The empty collection created above is replaced by the manager's result.
                urlInfo = urlManager.GetPatchConfigurationUrl(serverUrl);
                if (urlInfo == null || urlInfo.Count == 0)
                {
                    result = false;
                    newUpdate = false;
                    return this.CleanUpAndReturn(unzipTempPath, result);
                }

                this.patchInfoList = urlManager.GetDownloadPatchInfo(urlInfo, PatchCategory.System);
                if (patchInfoList == null || patchInfoList.Count == 0)
                {
                    result = false;
                    newUpdate = false;
                    return this.CleanUpAndReturn(unzipTempPath, result);
                }

                var normalPatchList = new System.Collections.ObjectModel.Collection<WelbeLio.APIs.Patch>();
                // Only entries with NeedToDownload become Patch requests; for example, three patch
                // infos with one needing download give a list of one.
                normalPatchList = ChangeToNorm();
                if (normalPatchList == null || normalPatchList.Count == 0)
                {
                    result = false;
                    newUpdate = false;
                    return this.CleanUpAndReturn(unzipTempPath, result);
                }

                WelbeLio.Metrics.MetricsController.LogItem("ManualUpdate", "Download", "Start");

                if (dm != null)
                {
                    //Registered Download complete event 'DownLoadComplete_EventHandler'
                    dm.Download(normalPatchList.ToList());
                    // By the time this returns, ChangeBack has either marked the delivered entries
                    // in patchInfoList or replaced the list with an empty one.
                    downloadSycnEvent.WaitOne();
                }
                else
                {
                    result = false;
                    return this.CleanUpAndReturn(unzipTempPath, result);
                }

                // Catches the case where ChangeBack emptied the list because no patch was reported
                // as installed.
                if (patchInfoList == null || patchInfoList.Count == 0)
                {
                    result = false;
                    return this.CleanUpAndReturn(unzipTempPath, result);
                }

                // Checked after downloading but before extracting, so a failure here still deletes
                // the downloaded zips during cleanup.
                if (Utilities.IsPlugInPowerCord() == false)
                {
                    result = false;
                    return this.CleanUpAndReturn(unzipTempPath, result);
                }

                // The helper must sit in the application base directory; if it is missing, the run
                // fails.
                string ZipHelperExename = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ZipHelper.exe");
                if (File.Exists(ZipHelperExename))
                {
                    try
                    {
                        string pathName = "";
                        // Only entries that were downloaded, exist on disk and pass
                        // IsCorrectFormatPath (a .zip directly in the download folder) are
                        // extracted, one helper process at a time.
                        for(int count = 0; count < patchInfoList.Count; count++)
                        {
                            if (patchInfoList[count].Downloaded && File.Exists(patchInfoList[count].LocalDownloadPatch) && IsCorrectFormatPath(patchInfoList[count].LocalDownloadPatch, ref pathName)) 
                            {
                                Process p = new Process();
                                p.StartInfo.FileName = ZipHelperExename;
                                // Two quoted arguments: the zip path and the extraction folder.
                                p.StartInfo.Arguments = " \"" + pathName + "\" \"" + unzipTempPath + "\"";
                                p.StartInfo.CreateNoWindow = true;
                                p.StartInfo.WorkingDirectory = System.AppDomain.CurrentDomain.BaseDirectory;
                                p.StartInfo.UseShellExecute = false;
                                p.Start();
                                // Success is judged only by whether starting and waiting throw;
                                // the helper's exit code is not read.
                                p.WaitForExit();
                                // Reset so that a stale path from this entry cannot be reused for
                                // a later entry that fails the check.
                                pathName = "";
                            }
                        }
                    }
                    catch
                    {
                        result = false;
                        return this.CleanUpAndReturn(unzipTempPath, result);
                    }
                }
                else
                {
                    result = false;
                    return this.CleanUpAndReturn(unzipTempPath, result);
                }

                // The copy source is the extracted guide folder inside the temporary extraction
                // directory.
                var sourceDir = unzipTempPath + @"\VAIO User Guide\";

                try
                {
                    // When no downloaded patch passes its apply condition, nothing is copied and
                    // result stays true.
                    if (ShouldMoveFile())
                    {
                        WelbeLio.Metrics.MetricsController.LogItem("ManualUpdate", "Update", "Start");
                        CopyFolder(sourceDir, this.desPathLocalSite);
                        // The same extracted tree is copied to both the local-site folder and the
                        // updated-manual folder, overwriting existing files.
                        CopyFolder(sourceDir, this.desPathLocalFolder);
                    }
                }
                catch
                {
                    // Only exceptions escaping ShouldMoveFile or CopyFolder reach here, because
                    // CopyFolder swallows its own creation and copy errors.
                    result = false;
                }
            }

            return this.CleanUpAndReturn(unzipTempPath, result);
        }

        /// <summary>
        /// IDisposable Dispose
        /// </summary>
        public void Dispose()
        {
            // Dispose method is intended to be called only once.
            this.Dispose(true);

            // This object will be cleaned up by the Dispose method.
            // Therefore, you should call GC.SupressFinalize to
            // take this object off the finalization queue
            // and prevent finalization code for this object
            // from executing a second time.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Dispose Method
        /// </summary>
        /// <param name="disposing">dispose flag</param>
        protected virtual void Dispose(bool disposing)
        {
            // The handler is detached and the wait handle closed only on explicit disposal; after
            // this, WaitOne on the closed handle would throw, so ExecuteUpdate must not run after
            // Dispose.
            if (disposing)
            {
                if (dm != null)
                {
                    this.dm.DownLoadCompleted -= this.DownLoadComplete_EventHandler;
                }

                downloadSycnEvent.Close();
            }
        }

        /// <summary>
        /// Returns result unchanged after deleting the extraction folder and every downloaded zip
        /// that IsCorrectFormatPath accepts; all deletion errors are ignored. The Downloaded flag
        /// is not consulted, only whether LocalDownloadPatch exists on disk.
        /// </summary>
        private bool CleanUpAndReturn(string unzipTempPath, bool result)
        {
            if (System.IO.Directory.Exists(unzipTempPath))
            {
                try
                {
                    System.IO.Directory.Delete(unzipTempPath, true);
                }
                catch
                {
                }
            }

            if (this.patchInfoList == null)
            {
                return result;
            }

            string deleteTargetEntirePathName = "";
            foreach (var item in this.patchInfoList)
            {
                if (File.Exists(item.LocalDownloadPatch) && IsCorrectFormatPath(item.LocalDownloadPatch, ref deleteTargetEntirePathName)) 
                {
                    try
                    {
                        System.IO.File.Delete(deleteTargetEntirePathName);
                        // If the delete throws, the path is not cleared here, but the next
                        // successful IsCorrectFormatPath call overwrites it.
                        deleteTargetEntirePathName = "";
                    }
                    catch
                    {
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Recursively copies a directory tree, appending a trailing backslash to both paths first.
        /// A missing source copies nothing, a destination that cannot be created silently stops
        /// that branch, and single file copy failures are skipped. For example, source "S\"
        /// containing "S\en\a.htm" goes to "D\en\a.htm".
        /// </summary>
        private void CopyFolder(string sourceDirName, string destDirName)
        {
            if (sourceDirName.Substring(sourceDirName.Length - 1) != @"\")
            {
                sourceDirName = sourceDirName + @"\";
            }

            if (destDirName.Substring(destDirName.Length - 1) != @"\")
            {
                destDirName = destDirName + @"\";
            }

            if (System.IO.Directory.Exists(sourceDirName))
            {
                if (System.IO.Directory.Exists(destDirName) == false)
                {
                    try
                    {
                        System.IO.Directory.CreateDirectory(destDirName);
                    }
                    catch
                    {
                        return;
                    }
                }

                foreach (var directory in System.IO.Directory.GetDirectories(sourceDirName))
                {
                    // GetDirectories returns paths without a trailing backslash, so the text after
                    // the last backslash is the subfolder name appended to the destination.
                    this.CopyFolder(directory, destDirName + directory.Substring(directory.LastIndexOf(@"\", System.StringComparison.Ordinal) + 1));
                }

                foreach (var file in System.IO.Directory.GetFiles(sourceDirName))
                {
                    try
                    {
                        System.IO.File.Copy(file, destDirName + System.IO.Path.GetFileName(file), true);
                    }
                    catch
                    {
                    }
                }
            }
        }
        /// <summary>
        /// Copies the installed patches, lets ChangeBack update patchInfoList, and only then
        /// signals the event, so the waiting ExecuteUpdate reads the updated list.
        /// </summary>
        private void DownLoadComplete_EventHandler(object sender, DownloadCompleteEventArgs e)
        {
            var installedPatchList = new System.Collections.ObjectModel.Collection<WelbeLio.APIs.Patch>();
            foreach (var item in e.InstalledPatchList)
            {
                installedPatchList.Add(item);
            }

            ChangeBack(installedPatchList);
            downloadSycnEvent.Set();
        }

        /// <summary>
        /// Builds one download request per patch info with NeedToDownload, saving each file under
        /// the download folder by the file-name part of its URL; for example, ".../guide_1.zip"
        /// becomes downloadPath\guide_1.zip, which is the location IsCorrectFormatPath accepts. An
        /// entry whose URL makes GetFileName throw is skipped.
        /// </summary>
        private System.Collections.ObjectModel.Collection<WelbeLio.APIs.Patch> ChangeToNorm()
        {
            if (patchInfoList == null)
            {
                return new System.Collections.ObjectModel.Collection<Patch>();
            }

            var normalPatchList = new System.Collections.ObjectModel.Collection<WelbeLio.APIs.Patch>();
            foreach (var item in patchInfoList)
            {
                if (item.NeedToDownload)
                {
                    try
                    {
                        var patch = new WelbeLio.APIs.Patch();
                        patch.UrlPath = item.DownloadUrl;
                        patch.DownLoadPath = downloadPath + @"\" + System.IO.Path.GetFileName(item.DownloadUrl);
                        normalPatchList.Add(patch);
                    }
                    catch
                    {
                    }
                }
            }

            return normalPatchList;
        }

        /// <summary>
        /// An empty installed list resets patchInfoList to an empty collection, which makes
        /// ExecuteUpdate fail its post-download check. Otherwise entries are matched by exact,
        /// case-sensitive URL equality; every matching entry is marked Downloaded with its local
        /// path, and unmatched entries keep their earlier values.
        /// </summary>
        private void ChangeBack(System.Collections.ObjectModel.Collection<WelbeLio.APIs.Patch> patchList)
        {
            if (patchList == null || patchList.Count == 0 || this.patchInfoList == null || patchInfoList.Count == 0)
            {
                patchInfoList = new System.Collections.ObjectModel.Collection<HttpUpdate.ManualUpdate.RuleManager.PatchInfo>();
                return;
            }

            foreach (var patch in patchList)
            {
                for (int count = 0; count < patchInfoList.Count; count++)
                {
                    if (patchInfoList[count].DownloadUrl.Equals(patch.UrlPath))
                    {
                        patchInfoList[count].Downloaded = true;
                        patchInfoList[count].LocalDownloadPatch = patch.DownLoadPath;
                    }
                }
            }
        }

        private bool ShouldMoveFile()
        {
            var isMoveFile = false;
            // The version file is looked up under the region-specific subfolder of the extracted
            // guide.
            string unzipTempPath = Utilities.DataPath + @"\Sony Corporation\VAIO Care\UnzippedFiles";
            var versionFile = unzipTempPath + @"\VAIO User Guide\" + LocalInfo.GetLocalRegion() + @"\version.txt";
            // The loop does not stop at the first match, so every downloaded entry gets its
            // ApplyJudgeConditionMatch stored.
            for (int count = 0; count < patchInfoList.Count; count++)
            {
                if (patchInfoList[count].Downloaded && File.Exists(patchInfoList[count].LocalDownloadPatch))
                {
                    patchInfoList[count].ApplyJudgeConditionMatch = HttpUpdate.ManualUpdate.RuleManager.RuleFactory.Instance.CheckCondition(patchInfoList[count].ApplyJudgeCondition, versionFile, PatchCategory.System);
                    // Null means the patch has no usable condition and is treated like True.
                    if (patchInfoList[count].ApplyJudgeConditionMatch == HttpUpdate.ManualUpdate.RuleManager.RuleFactory.DownloadConditionState.Null || patchInfoList[count].ApplyJudgeConditionMatch == HttpUpdate.ManualUpdate.RuleManager.RuleFactory.DownloadConditionState.True)
                    {
                        isMoveFile = true;
                    }
                }
            }

            return isMoveFile;
        }

        /// <summary>
        /// Accepts only an existing file whose directory equals the download folder by exact,
        /// case-sensitive string comparison and whose extension is .zip in any case; for example,
        /// folder\a.ZIP passes and folder\sub\a.zip fails. On success the ref receives the rebuilt
        /// path; on failure it is left unchanged, and an exception resets it to "".
        /// </summary>
        private bool IsCorrectFormatPath(string filePathName, ref string checkedFilePath)
        {
            bool isCorrectPath = false;
            try
            {
                if (string.IsNullOrEmpty(filePathName) == false && File.Exists(filePathName)) 
                {
                    string originalPath = Utilities.DataPath + @"\Sony Corporation\VAIO Care";
                    string path = System.IO.Path.GetDirectoryName(filePathName); //path = "C:\ProgramData\Sony Corporation\VAIO Care"
                    string fileName = System.IO.Path.GetFileName(filePathName);  //fileName = "PatchVersionInfo.txt"
                    string fileExt = System.IO.Path.GetExtension(filePathName);  //fileExt = ".txt"
                    if (path.Equals(originalPath) && fileExt.ToLowerInvariant().Equals(".zip"))
                    {
                        checkedFilePath = System.IO.Path.Combine(originalPath, fileName);
                        isCorrectPath = true;
                    }
                }
            }
            catch
            {
                checkedFilePath = "";
                isCorrectPath = false;
            }

            return isCorrectPath;
        }
    }
}

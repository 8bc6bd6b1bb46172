/*
 * Builds the learn list from the Learn folder under the language path and starts what it names.
 * GetLearnSoftwareList reads LearnList.xml and adds one SoftwareItem for each Software element
 * whose expanded Program file exists; file paths are resolved by InFolder, and size, creation time
 * and version are read from the program file itself. LaunchHelpFile opens the item's help file
 * through the shell, and LaunchApp starts the program directly and raises ProgramFinishEvent when
 * it exits. The class is exported as a shared part, so every importer of ISoftwareManager gets the
 * same instance and the same event.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.IO;
using System.Xml;
using LearnAPI;
using MiteVel.Utilities.VCUtilities;

namespace LearnBL
{
    /// <summary>
    /// The learn list of the language folder, Learn\LearnList.xml: one Software element a
    /// program (Name, Category, Program, and the Description, HelpFile, Screenshot, Demo and Icon
    /// files, relative to the Learn folder). A program is listed when its file is there.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(ISoftwareManager))]
    public class SoftwareManager : ISoftwareManager
    {
        /// <summary>
        /// Raised from the Process.Exited handler in LaunchApp; with no SynchronizingObject set,
        /// that handler runs on a thread-pool thread, so a subscriber that touches the user
        /// interface must marshal to its dispatcher.
        /// </summary>
        public event ExternalProgramFinishEventHandler ProgramFinishEvent;

        /// <summary>
        /// Only appends to the passed collection, in document order; it never clears or replaces
        /// it, so the caller hands in an empty collection. A missing list file leaves the
        /// collection unchanged.
        /// </summary>
        public void GetLearnSoftwareList(ref ObservableCollection<SoftwareItem> softwareList)
        {
            string folder = VCCommonFunc.Instance.LanguagePath + "\\Learn\\";
            string listPath = folder + "LearnList.xml";
            if (!File.Exists(listPath))
            {
                return;
            }
            // With no resolver set, no external DTD or entity referred to by the list is fetched
            // while loading.
            XmlDocument document = new XmlDocument { XmlResolver = null };
            // A malformed list throws an XmlException that is not caught here, so it reaches the
            // caller.
            document.Load(listPath);
            // Selects only direct children of the root named Software; deeper elements are
            // ignored. GetAttribute gives an empty string for a missing attribute.
            foreach (XmlElement software in document.DocumentElement.SelectNodes("Software"))
            {
                // Environment variables are expanded, so a value such as
                // %ProgramFiles%\App\app.exe becomes a full path before the existence check.
                string program = Environment.ExpandEnvironmentVariables(software.GetAttribute("Program"));
                if (program.Length == 0 || !File.Exists(program))
                {
                    continue;
                }
                // Size and creation time describe this one program file, not the whole
                // installation.
                FileInfo file = new FileInfo(program);
                // Each item gets exactly one category, which LearnView reads at index 0.
                softwareList.Add(new SoftwareItem
                {
                    Name = software.GetAttribute("Name"),
                    SoftwareCategory = new List<SoftwareCategory> { new SoftwareCategory { CategoryName = software.GetAttribute("Category") } },
                    PathExecutable = program,
                    PathLongDecription = InFolder(folder, software.GetAttribute("Description")),
                    PathHelpFile = InFolder(folder, software.GetAttribute("HelpFile")),
                    PathBackgroundImage = InFolder(folder, software.GetAttribute("Screenshot")),
                    PathMovie = InFolder(folder, software.GetAttribute("Demo")),
                    Icon = InFolder(folder, software.GetAttribute("Icon")),
                    InstalledSize = file.Length,
                    InstalledOn = file.CreationTime,
                    Version = FileVersionInfo.GetVersionInfo(program).FileVersion ?? string.Empty
                });
            }
        }

        /// <summary>
        /// Returns false for a null item, an empty or missing help path, or any exception from
        /// starting it. True means only that the shell accepted the file; it does not wait for the
        /// viewer.
        /// </summary>
        public bool LaunchHelpFile(SoftwareItem software)
        {
            if (software == null || string.IsNullOrEmpty(software.PathHelpFile) || !File.Exists(software.PathHelpFile))
            {
                return false;
            }
            try
            {
                Process.Start(new ProcessStartInfo(software.PathHelpFile) { UseShellExecute = true });
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Without the shell, PathExecutable must name a file that can run directly. The working
        /// directory is the program's own folder. EnableRaisingEvents is needed for Exited to fire.
        /// </summary>
        public void LaunchApp(SoftwareItem software)
        {
            Process process = new Process
            {
                StartInfo = new ProcessStartInfo(software.PathExecutable) { UseShellExecute = false, WorkingDirectory = Path.GetDirectoryName(software.PathExecutable) },
                EnableRaisingEvents = true
            };
            // Subscribed before Start, so an exit is not missed. The process is disposed first,
            // then the event is copied to a local so an unsubscribe between the check and the call
            // cannot cause a null call.
            process.Exited += (sender, e) =>
            {
                process.Dispose();
                ExternalProgramFinishEventHandler finished = ProgramFinishEvent;
                if (finished != null)
                {
                    finished();
                }
            };
            // If the file cannot be started, Start throws to the caller, and the Exited handler
            // never runs.
            process.Start();
        }

        /// <summary>
        /// A file named in the list: a relative name is in the Learn folder; none is empty.
        /// </summary>
        private static string InFolder(string folder, string name)
        {
            // A missing attribute yields an empty path, which LaunchHelpFile treats as no help
            // file.
            if (string.IsNullOrEmpty(name))
            {
                return string.Empty;
            }
            name = Environment.ExpandEnvironmentVariables(name);
            // A name containing a colon or starting with a slash is kept as is; any other name is
            // appended to the folder, which already ends with a backslash. For example, Help\a.chm
            // becomes <LanguagePath>\Learn\Help\a.chm, while C:\Docs\a.chm stays unchanged.
            return name.Contains(":") || name.StartsWith("\\") || name.StartsWith("/") ? name : folder + name;
        }
    }
}

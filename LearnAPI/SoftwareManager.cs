using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace LearnAPI
{
    /// <summary>
    /// Raised when a program started from the learn pages ends.
    /// </summary>
    public delegate void ExternalProgramFinishEventHandler();

    /// <summary>
    /// The learn list: the software the learn pages describe that is installed, its help and its
    /// start.
    /// </summary>
    public interface ISoftwareManager
    {
        event ExternalProgramFinishEventHandler ProgramFinishEvent;

        /// <summary>
        /// Fills the list with the installed software of the learn list.
        /// </summary>
        void GetLearnSoftwareList(ref ObservableCollection<SoftwareItem> softwareList);

        /// <summary>
        /// Opens the software's help file; false when it has none or it cannot be opened.
        /// </summary>
        bool LaunchHelpFile(SoftwareItem software);

        /// <summary>
        /// Starts the software; ProgramFinishEvent is raised when it ends.
        /// </summary>
        void LaunchApp(SoftwareItem software);
    }

    /// <summary>
    /// A category of the learn list.
    /// </summary>
    public class SoftwareCategory
    {
        public string CategoryName { get; set; }
    }

    /// <summary>
    /// An installed program of the learn list, with the files the learn pages show of it.
    /// </summary>
    public class SoftwareItem
    {
        public string Name { get; set; }

        public List<SoftwareCategory> SoftwareCategory { get; set; }

        /// <summary>
        /// The program file.
        /// </summary>
        public string PathExecutable { get; set; }

        /// <summary>
        /// The screenshot.
        /// </summary>
        public string PathBackgroundImage { get; set; }

        /// <summary>
        /// The demo video.
        /// </summary>
        public string PathMovie { get; set; }

        public string Icon { get; set; }

        /// <summary>
        /// The size of the program file in bytes.
        /// </summary>
        public long InstalledSize { get; set; }

        public DateTime InstalledOn { get; set; }

        public string Version { get; set; }

        /// <summary>
        /// The text file of the long description.
        /// </summary>
        public string PathLongDecription { get; set; }

        public string PathHelpFile { get; set; }
    }

    /// <summary>
    /// A program the flow page goes through.
    /// </summary>
    public class LearnSelection
    {
        public string Application { get; set; }
    }

    /// <summary>
    /// What the flow page is opened with: the programs it goes through and the one it shows first.
    /// </summary>
    public class SoftwareListHelper2
    {
        public List<LearnSelection> _softwareList;

        public string _selectedSoftwareName;

        public string _selectedCategory;
    }

    /// <summary>
    /// One program as the flow page shows it.
    /// </summary>
    public class FlowModel
    {
        public string LocalizedName { get; set; }

        public string ScreenShot { get; set; }

        public string Category { get; set; }

        public string Demo { get; set; }

        public string Icon { get; set; }

        public string InstalledSize { get; set; }

        public DateTime LastUsed { get; set; }

        public string Version { get; set; }

        public string LongDescription { get; set; }

        public string OpenAppDescription { get; set; }

        public string HelpFileLocation { get; set; }

        public SoftwareItem SoftwareItem { get; set; }
    }
}

/*
 * Drives the program walkthrough page. It builds an ordered list of FlowModel entries by matching
 * requested program names against the software manager's installed list, and tracks the current
 * entry through Position and SelectedItem. Selecting an entry loads that program's description
 * text into LongDescription, a FlowDocument the view must supply first. The next and previous
 * commands step Position through the list. OpenApplication launches the selected program and saves
 * the navigation state, and the finish event restores that state on the UI dispatcher. The
 * visibility properties carry the view's button states and raise PropertyChanged so the bindings
 * update.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Input;
using System.Windows.Documents;
using System.Windows;
using System.ComponentModel.Composition;
using LearnAPI;
using WelbeLio.Localization;
using WelbeLio.BaseClasses;
using WelbeLio.StateManager;
using System.ComponentModel;
using WelbeLio;
using System.Collections.ObjectModel;
using System.Windows.Interop;
using System.Runtime.InteropServices;
using WelbeLio.App;


namespace LearnPL.ViewModel
{
    [Export]
    public class LearnFlowViewModel : INotifyPropertyChanged
    {
        [Import]
        private ISoftwareManager _softwareManager;

        [Import]
        private ILocalizationService _localizationService;

        /// <summary>
        /// Holds one entry per requested name that matched an installed program, in the order the
        /// names were requested; PopulateItems rebuilds it.
        /// </summary>
        private readonly List<FlowModel> _items;
        private FlowModel _selectedItem;
        /// <summary>
        /// Can hold values outside the list, such as -1, because the Position setter stores a value
        /// before range-checking it.
        /// </summary>
        private int _position;

        public string FilterPluginTitle
        {
            get
            {
                // Looks up the page title with a null section name, whereas the view's GetTitle
                // uses the "LearnView" section.
                return _localizationService.GetLocalizedResource<string>(null, "12.00_PageTitle_C");
            }
        }

        public string FilterPluginDescription
        {
            get
            {
                return " ";
            }
        }


        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region Visibility

        private Visibility _playBtnVisibility;
        public Visibility PlayBtnVisibility
        {
            get
            {
                return _playBtnVisibility;
            }
            set
            {
                _playBtnVisibility = value;
                OnPropertyChanged("PlayBtnVisibility");
            }
        }

        private Visibility _pauseBtnVisibility;
        public Visibility PauseBtnVisibility
        {
            get
            {
                return _pauseBtnVisibility;
            }
            set
            {
                _pauseBtnVisibility = value;
                OnPropertyChanged("PauseBtnVisibility");
            }
        }

        private Visibility _fullScreenVisibility;
        public Visibility FullScreenVisibility
        {
            get
            {
                return _fullScreenVisibility;
            }
            set
            {
                _fullScreenVisibility = value;
                OnPropertyChanged("FullScreenVisibility");
            }
        }

        private Visibility _normalScreenVisibility;
        public Visibility NormalScreenVisibility
        {
            get
            {
                return _normalScreenVisibility;
            }
            set
            {
                _normalScreenVisibility = value;
                OnPropertyChanged("NormalScreenVisibility");
            }
        }

        private Visibility _mutedVisibility;

        /// <summary>
        /// Set the visibility of UnmutedBtn and MutedBtn where User action
        /// In LearnFlowView.xaml.cs--Void MuteSound() and void UnmuteSound()
        /// </summary>     
        public Visibility MutedVisibility
        {
            get
            {
                return _mutedVisibility;
            }
            set
            {
                _mutedVisibility = value;
                OnPropertyChanged("MutedVisibility");
            }
        }

        private Visibility _unmutedVisibility;
        public Visibility UnmutedVisibility
        {
            get
            {
                return _unmutedVisibility;
            }
            set
            {
                _unmutedVisibility = value;
                OnPropertyChanged("UnmutedVisibility");
            }
        }
        #endregion

        /// <summary>
        /// After notifying, the setter reloads the description, so it needs a non-null item and an
        /// existing LongDescription document.
        /// </summary>
        public FlowModel SelectedItem
        {
            get
            {
                return _selectedItem;
            }
            set
            {
                _selectedItem = value;
                OnPropertyChanged("SelectedItem");
                UpdateLongDescription();
            }
        }

        /// <summary>
        /// Only a value in [0, Count) changes the selection; with 3 items, setting 3 stores 3 but
        /// leaves SelectedItem unchanged.
        /// </summary>
        private int Position
        {
            get
            {
                return _position;
            }
            set
            {
                _position = value;
                if (_position >= 0 && _position < _items.Count)
                {
                    SelectedItem = _items[_position];
                }
            }
        }

        private FlowDocument _longDescription;
        public FlowDocument LongDescription
        {
            get { return _longDescription; }
            set
            {
                _longDescription = value;
                OnPropertyChanged("LongDescription");
            }
        }

        public ICommand GotoNextCommand
        {
            get;
            set;
        }

        public ICommand GotoPrevCommand
        {
            get;
            set;
        }

        public ICommand PlayDemoCommand
        {
            get;
            set;
        }

        /// <summary>
        /// The list is empty here, so GotoFirst only sets Position to 0 without selecting anything;
        /// field imports such as _localizationService are not yet set at this point.
        /// </summary>
        [ImportingConstructor]
        public LearnFlowViewModel(ISoftwareManager manager)
        {
            _softwareManager = manager;
            _items = new List<FlowModel>();
            GotoNextCommand = new DelegateCommand(GotoNext, CanGotoNext);
            GotoPrevCommand = new DelegateCommand(GotoPrevious, CanGotoPrevious);
            FullScreenVisibility = Visibility.Visible;
            NormalScreenVisibility = Visibility.Collapsed;
            MutedVisibility = Visibility.Visible;
            UnmutedVisibility = Visibility.Collapsed;
            GotoFirst();
        }


        [Import]
        private INavigationManager _navigationManager;

        /// <summary>
        /// Expects a SoftwareListHelper2. The entry chosen must match both name and category; with
        /// items [A/Office, B/Games] and B/Games selected, Position becomes 1.
        /// </summary>
        public void SetData(object stateData)
        {
            SoftwareListHelper2 state = stateData as SoftwareListHelper2;
            List<LearnSelection> selectedApplications = state._softwareList;
            string selectedApplication = state._selectedSoftwareName;
            string selectedCategory = state._selectedCategory;
            PopulateItems((from s in selectedApplications select s.Application).ToArray<string>());
            Position = _items.FindIndex(s => (s.LocalizedName == selectedApplication) && (s.Category == selectedCategory));

            // FindIndex returns -1 when nothing matches, so the selection falls back to the first
            // item; with no items, nothing is selected.
            if (Position < 0 || Position >= _items.Count)
            {
                Position = 0;
            }
        }

        /// <summary>
        /// Reads the long description from the long description txt file
        /// </summary>
        private void UpdateLongDescription()
        {
            // The range spans the whole document, so loading plain text replaces any earlier
            // description instead of appending to it.
            if (File.Exists(SelectedItem.LongDescription))
            {
                FileStream LongDescriptionStream = File.Open(SelectedItem.LongDescription, FileMode.Open, FileAccess.Read);
                if (LongDescriptionStream != null)
                {
                    TextRange textRange = new TextRange(LongDescription.ContentStart, LongDescription.ContentEnd);
                    if (textRange.CanLoad(DataFormats.Text))
                    {
                        textRange.Load(LongDescriptionStream, System.Windows.DataFormats.Text);
                    }
                    LongDescriptionStream.Close();
                }
            }
            else
            {
                // When the file is missing, a fixed message replaces the document's contents.
                LongDescription.Blocks.Clear();
                Paragraph para = new Paragraph();
                para.Inlines.Add(new Run("No content is available for this program"));
                LongDescription.Blocks.Add(para);
            }
        }

        /// <summary>
        /// For each requested name, the first installed program with that exact Name is added;
        /// names with no match are skipped, and a name repeated in the list yields a repeated
        /// entry.
        /// </summary>
        private void PopulateItems(string[] applicationNames)
        {
            //Clear the items
            _items.Clear();

            //Get all the software list
            ObservableCollection<SoftwareItem> installedApps = new ObservableCollection<SoftwareItem>();
            _softwareManager.GetLearnSoftwareList(ref installedApps);

            //Create a copy of the installed apps program list
            var source = from s in installedApps select s;

            #region Get a list of the software  from their names
            foreach (string applicationName in applicationNames)
            {
                //Filter out only the selected applications from the software list
                var result = from fs in source
                             where fs.Name == applicationName
                             select fs;

                //Create a Flowmodel for each selected application
                var result2 = from fs in result
                              select new FlowModel
                              {
                                  LocalizedName = fs.Name,
                                  ScreenShot = fs.PathBackgroundImage != null ? fs.PathBackgroundImage : string.Empty,
                                  Category = fs.SoftwareCategory[0].CategoryName,
                                  Demo = fs.PathMovie,
                                  Icon = fs.Icon,
                                  InstalledSize = fs.InstalledSize.ToString(),
                                  LastUsed = fs.InstalledOn,
                                  Version = fs.Version,
                                  LongDescription = fs.PathLongDecription,
                                  OpenAppDescription = string.Format(_localizationService.GetLocalizedResource<string>("LearnView", "13.00_Button_16"), fs.Name),
                                  HelpFileLocation = fs.PathHelpFile,
                                  SoftwareItem = fs
                              };
                // The query is deferred, so each FirstOrDefault call runs the filter again and
                // builds a new FlowModel.
                if (result2.FirstOrDefault() != null)
                {
                    _items.Add(result2.FirstOrDefault());
                }
            }
            #endregion
        }

        /// <summary>
        /// Property names are checked only under a debugger, where a misspelled name throws before
        /// any listener is notified.
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            if (Debugger.IsAttached)
                VerifyPropertyName(propertyName);
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        public void VerifyPropertyName(string propertyName)
        {
            // Verify that the property name matches a real,
            // public, instance property on this object.
            if (TypeDescriptor.GetProperties(this)[propertyName] == null)
                throw new Exception("Invalid property name: " + propertyName);
        }

        private void GotoFirst()
        {
            Position = 0;
        }

        private void GotoLast()
        {
            Position = _items.Count - 1;
        }

        private void GotoNext()
        {
            Position++;
        }

        private void GotoPrevious()
        {
            Position--;
        }

        private bool CanGotoNext(object parameter)
        {
            // With 3 items and _position 2, this returns false, and it is always false when the
            // list is empty.
            return _position < _items.Count() - 1 && _items.Count() > 0;
        }

        private bool CanGotoPrevious(object parameter)
        {
            // Also false on an empty list or at the first item.
            return _position > 0 && _items.Count() > 0;
        }

        public bool OpenHelpFile()
        {
            return _softwareManager.LaunchHelpFile(SelectedItem.SoftwareItem);
        }

        /// <summary>
        /// The finish handler is subscribed before the launch so a quick exit is still caught; the
        /// current state is then saved and the shell switches to full size. The method always
        /// returns true.
        /// </summary>
        public bool OpenApplication()
        {
            _softwareManager.ProgramFinishEvent += new ExternalProgramFinishEventHandler(_softwareManager_ProgramFinishEvent);
            _softwareManager.LaunchApp(SelectedItem.SoftwareItem);
            _navigationManager.SaveCurrentPluginState();
            _navigationManager.SetContentPanelSize(ShellState.FullState);
            return true;
        }

        /// <summary>
        /// The finish event may arrive off the UI thread, so the state restore is marshalled
        /// through the UI dispatcher at DataBind priority. Removing a new delegate for the same
        /// method and target detaches the handler, so it runs once per launch.
        /// </summary>
        void _softwareManager_ProgramFinishEvent()
        {
            Action action = new Action(() => { _navigationManager.RestorePluginState(); });
            AppCore.UIDispatcher.Invoke(action, System.Windows.Threading.DispatcherPriority.DataBind);
            _softwareManager.ProgramFinishEvent -= new ExternalProgramFinishEventHandler(_softwareManager_ProgramFinishEvent);
        }

        /// <summary>
        /// Jumps to the first entry in the named category; an unknown category leaves the selection
        /// unchanged.
        /// </summary>
        public void GotoCategory(string selectedCategory)
        {
            int newpos = _items.FindIndex(s => s.Category == selectedCategory);
            if (newpos >= 0)
                Position = newpos;
        }
    }
}

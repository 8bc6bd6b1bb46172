/*
 * Code-behind for a page that plays one program's demo video and shows its description, with the
 * video panel and the info panel swapped in and out of view. The page's state lives in the
 * imported LearnFlowViewModel: SetData supplies the description document and then hands the data
 * to the view model, while the media handlers keep the view model's play/pause, mute and
 * full-screen visibility flags in step with the MediaElement. AutoPlayMedia subscribes to the
 * navigation manager's AltNavigateBack, and either CloseMedia or the handler itself removes that
 * subscription, so each playback session holds at most one subscription. A timeline handler and
 * the seek bar's drag events share _isDraggingSeekbar so that user seeks and playback updates do
 * not fight over the slider.
 */
using System;
using System.Windows.Controls;
using System.Windows.Input;
using System.ComponentModel.Composition;
using WelbeLio.Localization;
using WelbeLio.Plugins;
using WelbeLio;
using System.Windows.Media;
using System.Windows;
using WelbeLio.BaseClasses;
using System.Windows.Media.Animation;
using System.Windows.Controls.Primitives;
using LearnPL.ViewModel;

namespace LearnPL.View
{
    [PartCreationPolicy(CreationPolicy.NonShared)]
    [Export(typeof(LearnFlowView))]
    public partial class LearnFlowView : Page, IPlugin
    {
        /// <summary>
        /// Filled in by MEF after the constructor runs, so it must not be used from the
        /// constructor.
        /// </summary>
        [Import]
        private ILocalizationService _localizationService;

        [Import(typeof(INavigationManager))]
        private INavigationManager _navigationManager;

        private LearnFlowViewModel _viewModel;
        /// <summary>
        /// The setter also makes the view model the page's DataContext, so the XAML bindings follow
        /// whichever instance MEF imports.
        /// </summary>
        [Import]
        public LearnFlowViewModel ViewModel
        {
            get
            {
                return _viewModel;
            }
            set
            {
                _viewModel = value;
                this.DataContext = _viewModel;
            }
        }

        /// <summary>
        /// Last whole second written to the seek bar; starting at -1 makes the first timeline tick
        /// always update the slider.
        /// </summary>
        private int iCurrentTime = -1;

        /// <summary>
        /// Volume recorded when the sound is muted.
        /// </summary>
        private double iOrigVolume = 0.5;

        private bool _bFullScreen = false;

        /// <summary>
        /// The default Thickness is all zeros, which FullScreenMedia treats as "margins not yet
        /// captured".
        /// </summary>
        private Thickness _originalMargins;

        private bool _switchPluginOnCreateBreadcrumb;

        public LearnFlowView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Runs only while a playback session is subscribed; if the media panel is showing, it
        /// stops playback and restores the info panel before carrying out the navigation itself.
        /// </summary>
        private void _navigationManager_AltNavigateBack(object sender, EventArgs e)
        {
            if (mediaPanel.Visibility == System.Windows.Visibility.Visible)
            {
                media.Stop();
                media.Close();
                mediaPanel.Visibility = System.Windows.Visibility.Hidden;
                infoPanel.Visibility = System.Windows.Visibility.Visible;
                // The navigation target decides where to go: a LearnView target re-shows this
                // page, and any other content is navigated to as a plugin.
                System.Windows.Navigation.NavigationEventArgs ne = (System.Windows.Navigation.NavigationEventArgs)e;
                if (ne.Content is LearnView)
                    _navigationManager.NavigateToView(this);
                else
                    _navigationManager.NavigateTo(ne.Content as IPlugin);
            }

            // Unsubscribes whether or not the media panel was visible, so the handler fires at
            // most once per AutoPlayMedia call.
            _navigationManager.AltNavigateBack -= _navigationManager_AltNavigateBack;
        }

        #region IPlugin Members

        UIElement IPlugin.GetUIView()
        {
            return this;
        }

        string IPlugin.GetTitle()
        {
            return _localizationService.GetLocalizedResource<string>("LearnView", "12.00_PageTitle_C");
        }

        WelbeLio.NavItem IPlugin.GetParent()
        {
            return null;
        }

        /// <summary>
        /// A fresh FlowDocument is created and bound before the view model's SetData, because
        /// selecting an item there writes the description text into LongDescription, which must
        /// already exist.
        /// </summary>
        public void SetData(object data)
        {
            ViewModel.LongDescription = new System.Windows.Documents.FlowDocument();
            this.FlowDocumentDescriptionControl.Document = ViewModel.LongDescription;
            _viewModel.SetData(data);
        }

        public void SetParent(Lazy<IPlugin, IPluginMetadata> plugin)
        {

        }

        public void NavigateToView()
        {

        }

        public ShellState RequestedSize
        {
            get { return ShellState.EditState; }
        }

        public string HubKey
        {
            get { return "02.00_MenuItem_6"; }
        }

        public string HelpFilePath
        {
            get { return String.Empty; }
        }

        public int HelpFileIndex
        {
            get { return 40300; }
        }

        public bool SwitchPluginOnCreateBreadcrumb
        {
            get { return _switchPluginOnCreateBreadcrumb; }
            set { _switchPluginOnCreateBreadcrumb = value; }
        }

        #endregion

        #region Video Controls

        /// <summary>
        /// Muted state is read from the view model: when the unmute button is visible, playback
        /// starts at volume 0; otherwise it uses the slider value, for example 0.7.
        /// </summary>
        private void PlayMedia(object sender, RoutedEventArgs e)
        {

            media.Volume = ViewModel.UnmutedVisibility == Visibility.Visible ? 0.0 : volumeControl.Value;
            media.Play();
            ViewModel.PauseBtnVisibility = Visibility.Visible;
            ViewModel.PlayBtnVisibility = Visibility.Hidden;
        }

        private void PauseMedia(object sender, RoutedEventArgs e)
        {
            media.Pause();
            ViewModel.PauseBtnVisibility = Visibility.Hidden;
            ViewModel.PlayBtnVisibility = Visibility.Visible;
        }

        /// <summary>
        /// The source's OriginalString is used as a file path, so playback starts only for a
        /// non-empty source that exists on disk.
        /// </summary>
        private void AutoPlayMedia(object sender, RoutedEventArgs e)
        {
            if (media.Source == null || string.IsNullOrEmpty(media.Source.OriginalString))
            {
                return;
            }

            if (System.IO.File.Exists(media.Source.OriginalString))
            {
                infoPanel.Visibility = System.Windows.Visibility.Collapsed;
                mediaPanel.Visibility = System.Windows.Visibility.Visible;
                PlayMedia(null, null);
                // If user attempts alt-navigate away, stop the media so he won't continue hearing sound
                _navigationManager.AltNavigateBack += _navigationManager_AltNavigateBack;
            }
        }



        void HelpIcon_Click(object sender, RoutedEventArgs e)
        {
            this.ViewModel.OpenHelpFile();
        }

        void OpenApp(object sender, System.Windows.RoutedEventArgs e)
        {
            ViewModel.OpenApplication();
        }


        /// <summary>
        /// Undoes what AutoPlayMedia set up: stops and releases the media, swaps the panels back
        /// and drops the AltNavigateBack subscription.
        /// </summary>
        private void CloseMedia(object sender, RoutedEventArgs e)
        {
            media.Stop();
            media.Close();
            mediaPanel.Visibility = System.Windows.Visibility.Hidden;
            infoPanel.Visibility = System.Windows.Visibility.Visible;
            _navigationManager.AltNavigateBack -= _navigationManager_AltNavigateBack;
        }

        private void StopMedia(object sender, RoutedEventArgs e)
        {
        }

        #region Volume Control and mute/unmute sound

        /// <summary>
        /// Moving the slider sets the volume and then only toggles the mute buttons; the null
        /// sender keeps MuteSound from recording a volume and UnmuteSound from setting one, so
        /// dragging to 0 shows the unmute button with volume already 0.
        /// </summary>
        private void volumeControl_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            media.Volume = volumeControl.Value;
            if (volumeControl.Value > 0)
            {
                UnmuteSound(null, null);
                return;
            }
            MuteSound(null, null);
        }

        #endregion


        #region MediaTimelineCode

        /// <summary>
        /// True while the user holds the seek thumb; while it is set, playback does not move the
        /// slider under the user.
        /// </summary>
        bool _isDraggingSeekbar = false;
        /// <summary>
        /// Called on each timeline tick; the slider is written only when the whole-second position
        /// changes, for example from 41.9 s to 42.0 s.
        /// </summary>
        private void MediaTimeline_CurrentTimeInvalidated(object sender, EventArgs e)
        {
            if (!_isDraggingSeekbar)
            {
                if (iCurrentTime != (int)media.Position.TotalSeconds)
                {
                    seekBar.Value = (int)media.Position.TotalSeconds;
                    iCurrentTime = (int)seekBar.Value;
                }
            }

            TimeSpan totalTime;
            TimeSpan currentTime;

            // Before the media has opened, NaturalDuration is Automatic and has no TimeSpan, so
            // the label is left unchanged.
            if (media.NaturalDuration != Duration.Automatic)
            {
                totalTime = media.NaturalDuration.TimeSpan;
                currentTime = media.Position;
                // Formats the Minutes and Seconds components, so a position of 75 seconds out of
                // 200 shows as 01:15/03:20.
                DurationLabel.Text = string.Format("{0:00}:{1:00}", currentTime.Minutes, currentTime.Seconds);
                DurationLabel.Text += string.Format("/{0:00}:{1:00}", totalTime.Minutes, totalTime.Seconds);
            }
        }

        /// <summary>
        /// Sets the seek bar range in whole seconds of the media's length; if the duration cannot
        /// be read, the old maximum stays in place.
        /// </summary>
        private void MediaOpened(object sender, RoutedEventArgs e)
        {
            try
            {
                seekBar.Maximum = media.NaturalDuration.TimeSpan.TotalSeconds;
            }
            catch
            {
            }
        }

        private void seekBar_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {

        }

        private void seekBar_DragStarted(object sender, DragStartedEventArgs e)
        {
            _isDraggingSeekbar = true;
        }

        /// <summary>
        /// The seek is applied once, on release, from the slider's final value in seconds.
        /// </summary>
        private void seekBar_DragCompleted(object sender, DragCompletedEventArgs e)
        {
            _isDraggingSeekbar = false;
            media.Position = TimeSpan.FromSeconds(seekBar.Value);
        }

        /// <summary>
        /// Toggles full screen: the mode is read from NormalScreenVisibility, which is Collapsed at
        /// startup, so the first call enters full screen.
        /// </summary>
        private void FullScreenMedia(object sender, RoutedEventArgs e)
        {
            // Captures the panel's margins the first time it is toggled, so leaving full screen
            // can put them back.
            if (_originalMargins.Equals(new Thickness(0)))
            {
                _originalMargins = this.mediaPanel.Margin;
            }
            if (_viewModel.NormalScreenVisibility != Visibility.Visible)
            {
                _viewModel.FullScreenVisibility = Visibility.Collapsed;
                _viewModel.NormalScreenVisibility = Visibility.Visible;
                this.mediaPanel.Background = new SolidColorBrush(Colors.Black);
                // Negative top and bottom margins let the black panel extend 60 units past its
                // slot in both directions.
                this.mediaPanel.Margin = new Thickness(0, -60, 0, -60);
            }
            else
            {
                _viewModel.NormalScreenVisibility = Visibility.Collapsed;
                _viewModel.FullScreenVisibility = Visibility.Visible;
                this.mediaPanel.Background = new SolidColorBrush(Colors.Transparent);
                this.mediaPanel.Margin = _originalMargins;
            }
        }

        /// <summary>
        /// A click on the track also seeks: releasing the button at slider value 42 moves playback
        /// to 42 seconds.
        /// </summary>
        private void seekBar_PreviewMouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            _isDraggingSeekbar = true;

            media.Position = TimeSpan.FromSeconds(seekBar.Value);
            _isDraggingSeekbar = false;
        }

        #endregion

        /// <summary>
        /// Shows the unmute button; when called from the mute button, records the volume and sets it to 0.
        /// </summary>
        private void MuteSound(object sender, RoutedEventArgs e)
        {
            if (ViewModel != null)
            {
                ViewModel.MutedVisibility = Visibility.Collapsed;
                ViewModel.UnmutedVisibility = Visibility.Visible;
                // A null sender means the slider called this method; only a click on the mute
                // button records the slider volume and silences playback, and the slider itself
                // stays where it is.
                if (sender != null)
                {
                    iOrigVolume = volumeControl.Value;
                    media.Volume = 0.0;
                }
            }
        }

        /// <summary>
        /// Shows the mute button; when called from the unmute button, sets the volume back to the slider value.
        /// </summary>
        private void UnmuteSound(object sender, RoutedEventArgs e)
        {
            if (this.ViewModel != null)
            {
                ViewModel.MutedVisibility = Visibility.Visible;
                ViewModel.UnmutedVisibility = Visibility.Collapsed;
                // Unmuting restores the volume from the slider's current value rather than from a
                // stored one.
                if (sender != null)
                {
                    media.Volume = volumeControl.Value;
                }
            }
        }
        #endregion

    }
}

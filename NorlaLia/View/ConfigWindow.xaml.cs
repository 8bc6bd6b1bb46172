/*
 * Builds the settings dialog from the IConfig exports in the given ExportProvider. Each list item
 * carries its Lazy export, so a page object is created only when the user first selects it. The
 * detail page registers as listener through SetConfigNavigationManager, then reads
 * CurrentConfigView whenever CurrentConfigChanged fires. The pages collected in _opened are the
 * only ones that OK, or closing without OK, reaches.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Composition.Hosting;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using WelbeLio.Configuration;
using WelbeLio.Localization;

namespace NorlaLia.View
{
    /// <summary>
    /// The settings window: the IConfig pages by their ConfigExport group, order and title key;
    /// the chosen page's GetConfigView() shows in the detail page (IConfigNavigationPage). OK saves
    /// every page opened (SaveConfigView), Cancel or closing cancels them (Cancel), Restore
    /// defaults restores the page shown (RestoreConfigView).
    /// </summary>
    public partial class ConfigWindow : Window, IConfigNavigationManager
    {
        /// <summary>
        /// Pages created by selection, in order of first selection and without duplicates; pages
        /// never selected are never instantiated.
        /// </summary>
        private readonly List<IConfig> _opened = new List<IConfig>();
        private readonly IConfigNavigationPage _detailPage;
        /// <summary>
        /// Null while nothing is selected and after the window has closed.
        /// </summary>
        private IConfig _current;
        /// <summary>
        /// Set only by Ok_Click; OnClosing reads it to decide between keeping and cancelling the
        /// pages' changes.
        /// </summary>
        private bool _saved;

        public ConfigWindow(ExportProvider exports, ILocalizationService localizationService)
        {
            InitializeComponent();
            Title = localizationService.GetLocalizedResource<string>(null, "SettingsTitle");
            restoreButton.Content = localizationService.GetLocalizedResource<string>(null, "ButtonRestoreDefaults");
            okButton.Content = localizationService.GetLocalizedResource<string>(null, "ButtonOK");
            cancelButton.Content = localizationService.GetLocalizedResource<string>(null, "ButtonCancel");
            // Sorted by Group, then Order: exports (A,2), (A,1), (B,0) list as A1, A2, B0; an
            // export lacking either key, or with other types, makes the constructor throw.
            foreach (Lazy<IConfig, IDictionary<string, object>> config in exports.GetExports<IConfig, IDictionary<string, object>>()
                .OrderBy(c => (string)c.Metadata["Group"]).ThenBy(c => (int)c.Metadata["Order"]))
            {
                string title = localizationService.GetLocalizedResource<string>((string)config.Metadata["Group"], (string)config.Metadata["TitleKey"]);
                // Falls back to the raw TitleKey when no localized string exists; the Tag keeps
                // the unevaluated Lazy for ConfigList_SelectionChanged.
                configList.Items.Add(new ListBoxItem { Content = title ?? (string)config.Metadata["TitleKey"], Tag = config });
            }
            // The detail page is registered before the first item is selected, so the
            // CurrentConfigChanged raised by that selection already has its listener.
            _detailPage = exports.GetExportedValue<IConfigNavigationPage>();
            _detailPage.SetConfigNavigationManager(this);
            detailPage.Content = _detailPage.GetView();
            // With no exports nothing is selected and CurrentConfigView stays null.
            if (configList.Items.Count > 0)
            {
                configList.SelectedIndex = 0;
            }
        }

        public event EventHandler CurrentConfigChanged;

        public UIElement CurrentConfigView
        {
            // Asks the page for its view on every read rather than caching it.
            get { return _current == null ? null : _current.GetConfigView(); }
        }

        private void ConfigList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ListBoxItem item = configList.SelectedItem as ListBoxItem;
            // Lazy.Value builds the IConfig on first access and returns the same instance later,
            // which is why the Contains check below finds repeats.
            _current = item == null ? null : ((Lazy<IConfig, IDictionary<string, object>>)item.Tag).Value;
            if (_current != null && !_opened.Contains(_current))
            {
                _current.ParentWindow = this;
                _opened.Add(_current);
            }
            // Raised on every selection change, including one to no item, so the detail page also
            // clears.
            RaiseCurrentConfigChanged();
        }

        private void Restore_Click(object sender, RoutedEventArgs e)
        {
            if (_current != null)
            {
                _current.RestoreConfigView();
            }
        }

        private void Ok_Click(object sender, RoutedEventArgs e)
        {
            foreach (IConfig config in _opened)
            {
                // Pages save in first-opened order; if one throws, the rest are not saved and
                // _saved stays false.
                config.SaveConfigView(this);
            }
            _saved = true;
            // Setting DialogResult closes the dialog and runs OnClosing, so _saved must already be
            // true to skip the Cancel loop.
            DialogResult = true;
        }

        /// <summary>
        /// Without OK the pages drop their changes. The shared views and the detail page leave
        /// this window, so that the next one can show them.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            base.OnClosing(e);
            // A close vetoed by another handler leaves pages, views and the detail page untouched.
            if (e.Cancel)
            {
                return;
            }
            if (!_saved)
            {
                foreach (IConfig config in _opened)
                {
                    config.Cancel();
                }
            }
            _current = null;
            // With _current null, CurrentConfigView now reads null, so the listener releases the
            // page view.
            RaiseCurrentConfigChanged();
            detailPage.Content = null;
        }

        private void RaiseCurrentConfigChanged()
        {
            // The local copy keeps a handler removed between the check and the call from causing a
            // null call.
            EventHandler changed = CurrentConfigChanged;
            if (changed != null)
            {
                changed(this, EventArgs.Empty);
            }
        }
    }
}

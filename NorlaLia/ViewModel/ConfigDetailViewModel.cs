using System.ComponentModel.Composition;
using System.Windows;
using WelbeLio.BaseClasses;
using WelbeLio.Configuration;

namespace NorlaLia.ViewModel
{
    /// <summary>
    /// The settings window's detail page: the view of the settings page chosen in the window.
    /// </summary>
    [Export]
    public class ConfigDetailViewModel : BaseViewModel
    {
        private IConfigNavigationManager _navigationManager;

        /// <summary>
        /// The chosen page's GetConfigView(); null while none is chosen.
        /// </summary>
        public UIElement ConfigView
        {
            get { return _navigationManager == null ? null : _navigationManager.CurrentConfigView; }
        }

        public void SetNavigationManager(IConfigNavigationManager manager)
        {
            if (_navigationManager != null)
            {
                _navigationManager.CurrentConfigChanged -= OnCurrentConfigChanged;
            }
            _navigationManager = manager;
            if (_navigationManager != null)
            {
                _navigationManager.CurrentConfigChanged += OnCurrentConfigChanged;
            }
            OnCurrentConfigChanged(this, null);
        }

        private void OnCurrentConfigChanged(object sender, System.EventArgs e)
        {
            OnPropertyChanged("ConfigView");
        }
    }
}

/*
 * A WPF control that MEF exports as a config navigation page, hands out itself as the view, and
 * passes the navigation manager on to its imported view model.
 */
using WelbeLio.Configuration;
using System.ComponentModel.Composition;
using System.Windows.Controls;
using NorlaLia.ViewModel;

namespace NorlaLia.View
{
    [Export(typeof(IConfigNavigationPage))]
    public partial class ConfigDetailView : UserControl, IConfigNavigationPage
    {
        private ConfigDetailViewModel _viewModel;

        public ConfigDetailView()
        {
            InitializeComponent();
        }


        public object GetView()
        {
            return this;
        }

        public void SetConfigNavigationManager(IConfigNavigationManager manager)
        {
            // ViewModel is only set once MEF fills the import, so calling this earlier throws a
            // NullReferenceException.
            ViewModel.SetNavigationManager(manager);
        }


        [Import]
        public ConfigDetailViewModel ViewModel
        {
            get { return _viewModel; }
            set
            {
                _viewModel = value;
                // Setting DataContext here rebinds the XAML to whichever view model MEF injects.
                this.DataContext = _viewModel;
            }
        }
    }
}

/*
 * Code-behind that loads the pane's XAML and then binds it to a view model supplied by the
 * application container.
 */
using WelbeLio.App;
using System.Windows.Controls;
using System.Windows;
using ContactAndSupportPL.ViewModel;

namespace ContactAndSupportPL.View
{
    /// <summary>
    /// Interaction logic for SystemInfoPane.xaml
    /// </summary>
    public partial class SystemInfoPane : UserControl
    {
        public SystemInfoPane()
        {
            InitializeComponent();

            // This runs after InitializeComponent, so the XAML bindings resolve against this view
            // model.
            DataContext = AppCore.ApplicationService.GetInstanceOf<SystemInfoPaneViewModel>();
        }
    }
}

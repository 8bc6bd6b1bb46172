using System.ComponentModel;
using System.Windows;
using WelbeLio.App;
using WelbeLio.Localization;

namespace NorlaLia.View
{
    /// <summary>
    /// The shared progress window: title, description, percent or indeterminate progress, and
    /// Cancel, which asks the job shown to stop.
    /// </summary>
    public partial class ProgressWindow : Window
    {
        private readonly ProgressData _progressData;

        public ProgressWindow(ProgressData progressData)
        {
            _progressData = progressData;
            DataContext = progressData;
            InitializeComponent();
            cancelButton.Content = AppCore.ApplicationService.GetInstanceOf<ILocalizationService>().GetLocalizedResource<string>(null, "ButtonCancel");
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            _progressData.RequestCancel();
        }

        /// <summary>
        /// The close box cancels too; the window stays until the job hides it.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            base.OnClosing(e);
            if (_progressData.IsVisible)
            {
                e.Cancel = true;
                _progressData.RequestCancel();
            }
        }
    }
}

using System;
using System.ComponentModel.Composition;
using WelbeLio.BaseClasses;
using WelbeLio.Plugins;

namespace ContactAndSupportPL.View
{
    /// <summary>
    /// The manual, a web page or an HTML file, shown in the shell.
    /// </summary>
    [PluginExport(Constant.PLUGIN_NAME_MANUAL, "06.50_PageTitle_C", "06.50_PageTitle_C", PluginType.Page, "", 40, Constant.CONTACT_AND_SUPPORT, Constant.PLUGIN_NAME, "")]
    [Export(typeof(VAIOManualView))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public partial class VAIOManualView : ContactAndSupportPage
    {
        private string _url;

        public VAIOManualView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The manual's address or file path; setting it opens it.
        /// </summary>
        public string URL
        {
            get { return _url; }
            set
            {
                _url = value;
                if (!string.IsNullOrEmpty(value))
                {
                    _browser.Navigate(new Uri(value, UriKind.Absolute));
                }
            }
        }

        protected override string TitleKey
        {
            get { return "06.50_PageTitle_C"; }
        }

        public override ShellState RequestedSize
        {
            get { return ShellState.FullView; }
        }
    }
}

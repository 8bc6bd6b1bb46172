using System.Windows.Forms;

namespace ConnectionSetupUI
{
    /// <summary>
    /// The window that shows the router's pages while the wizard sets the router up: a browser
    /// and the login the router asks for.
    /// </summary>
    public class IEForm : Form
    {
        public TextBox username = new TextBox { Dock = DockStyle.Top };
        public TextBox password = new TextBox { Dock = DockStyle.Top, UseSystemPasswordChar = true };
        public WebBrowser browser = new WebBrowser { Dock = DockStyle.Fill };

        public IEForm()
        {
            Text = Localization.Properties.Resources.P53AccessRouterHeader;
            Controls.Add(browser);
            Controls.Add(password);
            Controls.Add(username);
        }
    }
}

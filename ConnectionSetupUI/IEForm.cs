using System.Windows.Forms;

namespace ConnectionSetupUI
{
    /// <summary>
    /// The router's window while the wizard sets the router up: the login the router asks for.
    /// </summary>
    public class IEForm : Form
    {
        public TextBox username = new TextBox { Dock = DockStyle.Top };
        public TextBox password = new TextBox { Dock = DockStyle.Top, UseSystemPasswordChar = true };

        public IEForm()
        {
            Text = Localization.Properties.Resources.P53AccessRouterHeader;
            Controls.Add(password);
            Controls.Add(username);
        }
    }
}

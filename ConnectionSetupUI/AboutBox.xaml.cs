using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Runtime.InteropServices;
using Tracer;
namespace ConnectionSetupUI
{
    public partial class AboutBox : Window
    {
        #region WinSpecific
        /// <summary>
        /// Index passed to GetWindowLong/SetWindowLong to read or write the extended window style
        /// rather than the normal style.
        /// </summary>
        const int GWL_EXSTYLE = -20;
        const int WS_EX_DLGMODALFRAME = 0x0001;
        const int SWP_NOSIZE = 0x0001;
        const int SWP_NOMOVE = 0x0002;
        const int SWP_NOZORDER = 0x0004;
        /// <summary>
        /// SWP_FRAMECHANGED makes Windows recompute the non-client frame so a style change takes
        /// effect; the other three SWP flags keep position, size and z-order unchanged.
        /// </summary>
        const int SWP_FRAMECHANGED = 0x0020;
        const uint WM_SETICON = 0x0080;
        [DllImport("user32.dll")]
        extern static int GetWindowLong(IntPtr hwnd, int index);

        [DllImport("user32.dll")]
        extern static int SetWindowLong(IntPtr hwnd, int index, int newStyle);

        [DllImport("user32.dll")]
        extern static bool SetWindowPos(IntPtr hwnd, IntPtr hwndInsertAfter,
        int x, int y, int width, int height, uint flags);

        [DllImport("user32.dll")]
        extern static IntPtr SendMessage(IntPtr hwnd, uint msg,
                                                IntPtr wParam, IntPtr lParam);
        #endregion WinSpecific



        public AboutBox(string title, string applicationName, string version, string copyrightInfo)
        {
            Logger ilogger = Logger.GetInstance();

            ilogger.StartLog();
            ilogger.Write(TLogSeverity.sInformational, "Show About Box");
            ilogger.EndLog();
           
            InitializeComponent();
            tbkAppName.Text = applicationName;
            // The version gets a literal prefix, e.g. "2.1" is shown as "Version 2.1".
            txtVersion.Text = "Version " + version;
            tbkCopyright.Text = copyrightInfo;

            // A null title keeps whatever title the XAML set.
            if (title != null) this.Title = title;
            // Keyboard focus starts on button1.
            button1.Focus();

        }

        #region AboutDialog
        /// <summary>
        /// Overriden to get rid of "W" icon in window's title bar
        /// </summary>
        /// <param name="e">please refer to MSDN Libaray for details about this argument</param>
        protected override void OnSourceInitialized(EventArgs e)
        {
            Logger ilogger = Logger.GetInstance();

            ilogger.StartLog();
            ilogger.Write(TLogSeverity.sInformational, "Start Delete Default Icon of WPF Window About Box");
            ilogger.EndLog();

            // The window handle only exists from source initialization onward, so the base call
            // comes before reading it.
            base.OnSourceInitialized(e);
            IntPtr hwnd = new WindowInteropHelper(this).Handle;
            int extendedStyle = AboutBox.GetWindowLong(hwnd, GWL_EXSTYLE);
            // OR-ing keeps every existing extended style bit and only adds the modal-frame bit.
            AboutBox.SetWindowLong(hwnd, GWL_EXSTYLE, extendedStyle | WS_EX_DLGMODALFRAME);
            // Without this call the new style would not be applied to the already-drawn frame.
            AboutBox.SetWindowPos(hwnd, IntPtr.Zero, 0, 0, 0, 0, SWP_NOMOVE |
            SWP_NOSIZE | SWP_NOZORDER | SWP_FRAMECHANGED);
        }
        #endregion AboutDialog



        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }




    }
}

namespace VCSystemTray.HelpPos
{
    using System;
    using System.Runtime.InteropServices;
    using System.Windows;

    /// <summary>
    /// Places the HTML Help window that Help.ShowHelp opened.
    /// </summary>
    public static class SetHelpPos
    {
        private const uint SWP_NOSIZE = 0x0001;
        private const uint SWP_NOZORDER = 0x0004;

        /// <summary>
        /// Moves the help window (window class "HH Parent") to the point, keeping its size.
        /// </summary>
        /// <returns>False when no help window is open</returns>
        public static bool MoveHelpWindow(Point topLeft)
        {
            IntPtr helpWindow = FindWindow("HH Parent", null);
            if (helpWindow == IntPtr.Zero)
            {
                return false;
            }
            return SetWindowPos(helpWindow, IntPtr.Zero, (int)topLeft.X, (int)topLeft.Y, 0, 0, SWP_NOSIZE | SWP_NOZORDER);
        }

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        [DllImport("user32.dll")]
        private static extern bool SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, int x, int y, int cx, int cy, uint uFlags);
    }
}

using System.Windows;

namespace OneClickCareBL
{
    /// <summary>
    /// The message box of the one-click care page, owned by the given window when there is one.
    /// </summary>
    internal static class RadMessageBox
    {
        public static MessageBoxResult Show(Window owner, string text)
        {
            return owner == null ? MessageBox.Show(text) : MessageBox.Show(owner, text);
        }
    }
}

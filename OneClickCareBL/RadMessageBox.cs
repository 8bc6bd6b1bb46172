using System.Windows;

namespace OneClickCareBL
{
    /// <summary>
    /// The message box of the one-click care page, owned by the given window when there is one.
    /// </summary>
    internal static class RadMessageBox
    {
        public static void Show(object owner, string text)
        {
            Window window = owner as Window;
            if (window == null)
            {
                MessageBox.Show(text);
            }
            else
            {
                MessageBox.Show(window, text);
            }
        }
    }
}

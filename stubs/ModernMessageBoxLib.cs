// Stand-in for ModernMessageBoxLib, which the registry does not serve: the members the program
// calls, shown with the standard WPF message box.
using System.Windows;

namespace ModernMessageBoxLib
{
    public enum ModernMessageboxIcons
    {
        Done,
        Error,
        Exclamation,
        Info,
        Information,
        Warning
    }

    public enum ModernMessageboxResult
    {
        MMR_OKAY,
        MMR_CANCEL
    }

    public static class QModernMessageBox
    {
        public enum QModernMessageBoxButtons
        {
            OK,
            Ok,
            OK_Cancel
        }

        public static ModernMessageboxResult Show(string text, string title, QModernMessageBoxButtons buttons, ModernMessageboxIcons icon)
        {
            return Show(text, title, buttons, icon, false);
        }

        /// <summary>
        /// With topMost set, the box is shown on top of every window, which also suits the callers
        /// that have no window of their own (the sound capture).
        /// </summary>
        public static ModernMessageboxResult Show(string text, string title, QModernMessageBoxButtons buttons, ModernMessageboxIcons icon, bool topMost)
        {
            MessageBoxButton button = buttons == QModernMessageBoxButtons.OK_Cancel ? MessageBoxButton.OKCancel : MessageBoxButton.OK;
            MessageBoxImage image = MessageBoxImage.Information;
            if (icon == ModernMessageboxIcons.Error)
            {
                image = MessageBoxImage.Error;
            }
            else if (icon == ModernMessageboxIcons.Exclamation || icon == ModernMessageboxIcons.Warning)
            {
                image = MessageBoxImage.Warning;
            }
            MessageBoxOptions options = topMost ? MessageBoxOptions.DefaultDesktopOnly : MessageBoxOptions.None;
            MessageBoxResult result = MessageBox.Show(text, title, button, image, MessageBoxResult.OK, options);
            return result == MessageBoxResult.OK ? ModernMessageboxResult.MMR_OKAY : ModernMessageboxResult.MMR_CANCEL;
        }
    }
}

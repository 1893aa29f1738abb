using System.Windows;
using System.Windows.Controls;

namespace CalleVan
{
    /// <summary>
    /// MacroShortcutPage.xaml 的互動邏輯
    /// </summary>
    public partial class MacroShortcutPage : Page
    {
        private SingleKey selectedKey = null;

        public MacroShortcutPage(SingleKey key)
        {
            InitializeComponent();

            selectedKey = key;
            // Element 3 of ProgramValue holds the shortcut list position. Setting it here raises
            // SelectionChanged, which writes the same value back.
            lbShortcutList.SelectedIndex = selectedKey.ProgramValue[3];
        }

        private void lbShortcutList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // When nothing is selected, -1 is stored.
            selectedKey.ProgramValue[3] = lbShortcutList.SelectedIndex;
        }
    }
}

using System.Windows;
using System.Windows.Controls;

namespace CalleVan
{
    /// <summary>
    /// MacroMultimediaPage.xaml 的互動邏輯
    /// </summary>
    public partial class MacroMultimediaPage : Page
    {
        private SingleKey selectedKey = null;

        public MacroMultimediaPage(SingleKey key)
        {
            InitializeComponent();

            selectedKey = key;
            // Element 2 of ProgramValue holds the multimedia list position. Setting it here raises
            // SelectionChanged, which writes the same value back.
            lbMultimediaList.SelectedIndex = selectedKey.ProgramValue[2];
        }

        private void lbMultimediaList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // When nothing is selected, -1 is stored.
            selectedKey.ProgramValue[2] = lbMultimediaList.SelectedIndex;
        }
    }
}

/*
 * Dialog that sets how one key is programmed. The mode list index is stored as the key's
 * ProgramMode: 0 unassigned, 1 macro, 2 multimedia, 3 shortcut, 4 disabled. The three editing
 * pages are built once and reused, so their state survives switching between modes. OK checks the
 * current page, gives the macro page's list to the key in mode 1, stores the mode and closes.
 * Cancel writes nothing to the key, and neither button closes while a macro is being recorded.
 */
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ModernMessageBoxLib;

namespace CalleVan
{
    /// <summary>
    /// MacroWindow.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class MacroWindow : Window
    {
        SingleKey selectedKey;
        MainWindow parentWindow;
        MacroMacroPage pageMacro;
        MacroMultimediaPage multimediaMacro;
        MacroShortcutPage shortcutMacro;

        public MacroWindow(SingleKey key, MainWindow parent)
        {
            InitializeComponent();
            selectedKey = key;
            parentWindow = parent;

            // Create sub pages
            pageMacro = new MacroMacroPage(key);
            multimediaMacro = new MacroMultimediaPage(key);
            shortcutMacro = new MacroShortcutPage(key);

            // ProgramMode's value is used directly as the list index, matching the cases in
            // ListBox_SelectionChanged.
            modeListBox.SelectedIndex = (int)selectedKey.ProgramMode;
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.OnMouseLeftButtonDown(e);
            // Lets the window be dragged by pressing the left button anywhere that raises this
            // handler.
            DragMove();
        }

        // When a tab is clicked
        private void ListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            switch (modeListBox.SelectedIndex)
            {
                case 0: // Unassigned
                    // Modes that have no page clear the frame.
                    frameOption.Navigate(null);
                    break;
                case 1: // Macro
                    frameOption.Navigate(pageMacro);
                    break;
                case 2: // Multimedia
                    frameOption.Navigate(multimediaMacro);
                    break;
                case 3: // Shortcut
                    frameOption.Navigate(shortcutMacro);
                    break;
                case 4: // Disabled
                    frameOption.Navigate(null);
                    break;
                default:
                    break;
            }
        }

        private void okBtn_Click(object sender, RoutedEventArgs e)
        {
            // Check status here
            if(modeListBox.SelectedIndex == 1)
            {
                // Saving is refused during recording, since the hook could still be adding codes
                // to the list.
                if(pageMacro.IsRecording() == true)
                {
                    QModernMessageBox.Show(CalleVan.Properties.Resources.ResourceManager.GetString("Msg_StillRecord"), "Macro Assignment"
                        , QModernMessageBox.QModernMessageBoxButtons.Ok, ModernMessageboxIcons.Info);
                    return;
                }

                // Mode 1 is refused with an empty macro.
                if(pageMacro._keyCodeList.Count == 0)
                {
                    QModernMessageBox.Show(CalleVan.Properties.Resources.ResourceManager.GetString("Msg_NoMacro"), "Macro Assignment"
                        , QModernMessageBox.QModernMessageBoxButtons.Ok, ModernMessageboxIcons.Info);
                    return;
                }

                // From here the key refers to the page's collection itself.
                selectedKey._keyCodeList = pageMacro._keyCodeList;
            }
            else if(modeListBox.SelectedIndex == 2)
            {
                // For multimedia and shortcut modes, the only requirement here is that an item is
                // selected.
                if(multimediaMacro.lbMultimediaList.SelectedIndex == -1)
                {
                    QModernMessageBox.Show(CalleVan.Properties.Resources.ResourceManager.GetString("Msg_ChooseMultimedia"), "Macro Assignment"
                        , QModernMessageBox.QModernMessageBoxButtons.Ok, ModernMessageboxIcons.Info);
                    return;
                }
            }
            else if(modeListBox.SelectedIndex == 3)
            {
                if(shortcutMacro.lbShortcutList.SelectedIndex == -1)
                {
                    QModernMessageBox.Show(CalleVan.Properties.Resources.ResourceManager.GetString("Msg_ChooseShortcut"), "Macro Assignment"
                        , QModernMessageBox.QModernMessageBoxButtons.Ok, ModernMessageboxIcons.Info);
                    return;
                }
            }

            // The index is stored as a byte, so ProgramMode values follow the order of the mode
            // list.
            selectedKey.ProgramMode = (byte)modeListBox.SelectedIndex;
            DialogResult = true;
        }

        private void cancelBtn_Click(object sender, RoutedEventArgs e)
        {

            if (modeListBox.SelectedIndex == 1)
            {
                if (pageMacro.IsRecording() == true)
                {
                    
                    MessageBox.Show(CalleVan.Properties.Resources.ResourceManager.GetString("Msg_StillRecord"));
                    return;
                }
            }
            
            // Closes with the same result as OK but writes neither mode nor macro list to the key.
            DialogResult = true;
        }
    }
}

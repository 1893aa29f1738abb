using ModernMessageBoxLib;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace CalleVan
{
    /// <summary>
    /// MacroWindow.xaml 的互動邏輯
    /// </summary>
    public partial class MacroWindow : Window
    {
        private SingleKey _TargetKey;
        private MainWindow mainWindow;
        /// <summary>
        /// The list view is bound to the key's own _keyCodeList, so every edit here changes the key
        /// immediately.
        /// </summary>
        public MacroWindow(SingleKey cur, MainWindow mwindow)
        {
            InitializeComponent();
            _TargetKey = cur;
            mainWindow = mwindow;
            this.listView.DataContext = _TargetKey._keyCodeList;
        }
        // 
        // left mouse button click event
        // 
        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            this.DragMove();
        }

        private void OnKeyDownHandler(object sender, KeyEventArgs e)
        {
            // The virtual-key code of e.Key, cut to a byte, becomes HidCode with the default Mode.
            // Every KeyDown, including auto-repeat, adds an entry.
            int code = KeyInterop.VirtualKeyFromKey(e.Key);
            
          
            {
                KeyCode keycode = new KeyCode();
                keycode.HidCode = (byte)code;
                keycode.Name = Enum.GetName(typeof(Key), e.Key);
                
                _TargetKey._keyCodeList.Add(keycode);
                listView.Items.Refresh();
            }

            // Marking the key handled stops it from bubbling further up to the window.
            e.Handled = true;
        }

        private void ButtonDelay_Click(object sender, RoutedEventArgs e)
        {
            KeyCode keycode = new KeyCode();

                       // Mode 1 marks a delay. The combo item's Tag holds seconds, stored as
                       // tenths, so a Tag of 0.5 gives HidCode 5.
                       keycode.Mode = 1;
                       double value = double.Parse((((ComboBox)this.comboBoxDelay.SelectedItem).Tag as string));
                       int intval = (int)(value * 10);
                       keycode.HidCode = (ushort)intval;
            
            keycode.Name = string.Format("{0}  {1}",value, Properties.Resources.Second);
            _TargetKey._keyCodeList.Add(keycode);
            listView.Items.Refresh();
        }

        private void Button_Drag(object sender, RoutedEventArgs e)
        {
            int index = this.listView.SelectedIndex;
            KeyCode test;
            if(index >= 0 && index < _TargetKey._keyCodeList.Count)
            {
                test = _TargetKey._keyCodeList[index];
            }
            else
            {
                return;
            }
            // The sender's Name picks the direction: Top moves the entry up and Down moves it
            // down, and the moved entry stays selected. A move past either end does nothing.
            switch (((Button)sender).Name)
            {
                case "Top":

                    if (index > 0)
                    {
                        _TargetKey._keyCodeList.RemoveAt(index);
                        _TargetKey._keyCodeList.Insert(index-1, test);
                        listView.Items.Refresh();
                        listView.SelectedIndex = index - 1;
                    }
                    break;
                case "Down":
                    if(index < _TargetKey._keyCodeList.Count-1)
                    {
                        _TargetKey._keyCodeList.RemoveAt(index);
                        _TargetKey._keyCodeList.Insert(index + 1, test);
                        listView.Items.Refresh();
                        listView.SelectedIndex = index + 1;
                        
                    }
                    break;
            }
            
        }

        private void Button_DragDelete(object sender, RoutedEventArgs e)
        {
            int index = this.listView.SelectedIndex;
            if (index >= 0 && index < _TargetKey._keyCodeList.Count)
            {
                _TargetKey._keyCodeList.RemoveAt(index);
                listView.Items.Refresh();
                // The selection stays at the same position, which now holds the following entry.
                listView.SelectedIndex = index > 0 ? index : 0;
            }
        }

        private void Button_DragClear(object sender, RoutedEventArgs e)
        {
            _TargetKey._keyCodeList.Clear();
            listView.Items.Refresh();
        }

        private void Button_Cancel(object sender, RoutedEventArgs e)
        {
            // Closing does not undo edits, since they were made on the key's list directly. The
            // main window's popups are closed as well.
            this.Close();
            mainWindow.myPopup1.IsOpen = false;
            mainWindow.myPopup2.IsOpen = false;
            mainWindow.myPopup3.IsOpen = false;
            
        }

        private void Button_OK(object sender, RoutedEventArgs e)
        {
            // An empty macro is refused and the window stays open.
            if (_TargetKey._keyCodeList.Count == 0)
            {
                QModernMessageBox.Show(Properties.Resources.Msg_EmptyMacro, "Macro", QModernMessageBox.QModernMessageBoxButtons.OK, ModernMessageboxIcons.Warning, true);
                return;
            }
            if (System.Drawing.Color.FromArgb(_TargetKey.LedCustomizedColor.ToArgb()) == System.Drawing.Color.Black)
            {
                QModernMessageBox.Show(Properties.Resources.Msg_SetColorBeforeMacro, "Macro", QModernMessageBox.QModernMessageBoxButtons.OK, ModernMessageboxIcons.Warning, true);
                return;
            }
            this.Close();
        }

        private void keycodeIncludingPrintScreen(object sender, RoutedEventArgs e)
        {
            KeyCode keycode = new KeyCode();
            // PrintScreen is added with the fixed code 0x46 rather than through OnKeyDownHandler's
            // virtual-key conversion.
            keycode.HidCode = 0x46;
            keycode.Name = Enum.GetName(typeof(Key), Key.PrintScreen);

            _TargetKey._keyCodeList.Add(keycode);
            listView.Items.Refresh();
        }

        private void Button_DragUp(object sender, RoutedEventArgs e)
        {
            int index = this.listView.SelectedIndex;
            KeyCode test;
            if (index >= 0 && index < _TargetKey._keyCodeList.Count)
            {
                test = _TargetKey._keyCodeList[index];
            }
            else
            {
                return;
            }
            switch (((Button)sender).Name)
            {

                // Same move as Button_Drag, for a button named Up.
                case "Up":
                    if (index > 0)
                    {
                        _TargetKey._keyCodeList.RemoveAt(index);
                        _TargetKey._keyCodeList.Insert(index - 1, test);
                        listView.Items.Refresh();
                        listView.SelectedIndex = index - 1;
                    }
                    break;
            }

        }

        private void Button_DragDown(object sender, RoutedEventArgs e)
        {
            int index = this.listView.SelectedIndex;
            KeyCode test;
            if (index >= 0 && index < _TargetKey._keyCodeList.Count)
            {
                test = _TargetKey._keyCodeList[index];
            }
            else
            {
                return;
            }
            switch (((Button)sender).Name)
            {


                // Same move as Button_Drag, for a button named Down.
                case "Down":
                    if (index < _TargetKey._keyCodeList.Count - 1)
                    {
                        _TargetKey._keyCodeList.RemoveAt(index);
                        _TargetKey._keyCodeList.Insert(index + 1, test);
                        listView.Items.Refresh();
                        listView.SelectedIndex = index + 1;

                    }
                    break;
            }
        }
    }
}

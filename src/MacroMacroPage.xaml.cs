/*
 * Edits one key's macro as a list of press, release and delay codes, working on a separate
 * collection that MacroWindow assigns back on OK. While the record toggle is on, a keyboard hook
 * created on page load feeds HandleKeyDown and HandleKeyUp. A plain recording clears and appends,
 * and the record-before/after menu items set _originalInsertIndex and _insertIndex so codes are
 * inserted instead. _pressedKeys tracks held keys to drop repeated downs and match ups. Delays are
 * kept in tenths of a second, capped at 200, and merged into a neighbouring delay where one
 * exists.
 */
using System;
using System.Collections.Specialized;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Collections.ObjectModel;
using ModernMessageBoxLib;

namespace CalleVan
{
    /// <summary>
    /// MacroMacroPage.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class MacroMacroPage : Page
    {
        /// <summary>
        /// The key being edited; here only its list is read, to seed _keyCodeList.
        /// </summary>
        SingleKey selectedKey;
        /// <summary>
        /// Working list of macro codes shown in lbKeycodeList; MacroWindow reads it and assigns it
        /// to the key when OK is pressed.
        /// </summary>
        public ObservableCollection<KeyCode> _keyCodeList;
        /// <summary>
        /// Number of validation errors currently reported on the page; read by Record_CanExecute
        /// and by the delay LostFocus handlers.
        /// </summary>
        int _errors = 0;
        MyKeyboardHook _kbHook;
        HidConversion _hidConversion;
        /// <summary>
        /// Index where an insert-recording began, or -1 for a plain recording that replaces the
        /// list. Record_Executed uses -1 to decide whether to clear, and HandleKeyDown scans
        /// backward from here for an earlier down of the same key.
        /// </summary>
        private int _originalInsertIndex = -1;
        /// <summary>
        /// Position the next inserted code goes to; it moves forward one step per inserted code so
        /// recorded codes keep their order. The delay menu handlers also use it as a working index.
        /// </summary>
        private int _insertIndex = -1;
        /// <summary>
        /// Names of keys whose down was recorded and whose up has not yet been seen; cleared each
        /// time recording starts.
        /// </summary>
        private List<string> _pressedKeys = new List<string>();
        /// <summary>
        /// Delay text and its validity, captured when a delay menu item loses focus and read by the
        /// delay click handlers.
        /// </summary>
        string _delayText;
        bool _delayError;

        public string StopString
        {
            get
            {
                return CalleVan.Properties.Resources.ResourceManager.GetString("MacroStop");
            }
        }

        public float _interval
        {
            get;
            set;
        }

        public MacroMacroPage(SingleKey key)
        {
            InitializeComponent();

            selectedKey = key;
            recordButton.DataContext = this;

            _hidConversion = new HidConversion(1);

            // A new collection is built so adds, inserts and removals made here do not reach the
            // key's own list until MacroWindow assigns this one back.
            _keyCodeList = new ObservableCollection<KeyCode>(selectedKey._keyCodeList);
            lbKeycodeList.ItemsSource = _keyCodeList;
            ((INotifyCollectionChanged)this.lbKeycodeList.Items).CollectionChanged += lbKeycodeList_CollectionChanged;
        }

        public bool IsRecording()
        {
            // The hook exists only after Page_Loaded, so until then the page reports that it is
            // not recording.
            if(_kbHook == null)
            {
                return false;
            }
            return _kbHook.IsHooking;
        }

        private void RefreshKeyCodeList()
        {
            int cnt = lbKeycodeList.Items.Count;
        }

        //不正な値の場合に Validation.Error ルーティングイベントが発生する
        private void Validation_Error(object sender, ValidationErrorEventArgs e)
        {
            //イベントの種類を見てエラー件数をカウント
            if (e.Action == ValidationErrorEventAction.Added)
            {
                // Each Added report increments and each removal decrements, so the count returns
                // to zero once every bound field is valid again.
                _errors++;
            }
            else
            {
                _errors--;
            }
        }

        //エラーがないときだけコマンドを実行可能
        private void Record_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {

            if (_errors == 0)
            {
                e.CanExecute = true;
            }
            else
            {
                e.CanExecute = false;
            }
            e.Handled = true;
        }
        //エラーがなければOK
        private void Record_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // The toggle has already flipped when its command runs, so IsChecked tells whether
            // this starts or stops recording.
            if (recordButton.IsChecked == true)
            {
                _kbHook.hook();
                _pressedKeys.Clear();
                // A plain recording replaces the whole macro, while an insert-recording keeps the
                // list and adds codes at _insertIndex.
                if (_originalInsertIndex == -1)
                {
                    if (_keyCodeList != null)
                    {
                        _keyCodeList.Clear();
                        lbKeycodeList.Items.Refresh(); 
                    }
                }

                recordButton.Content = CalleVan.Properties.Resources.ResourceManager.GetString("MacroStop");
            }
            else if (recordButton.IsChecked == false)
            {
                _kbHook.GetCurrentElapsed();
                _kbHook.unhook();
                // Resetting the insert index makes the next recording a plain one again.
                _originalInsertIndex = -1;
                recordButton.Content = CalleVan.Properties.Resources.ResourceManager.GetString("MacroRecord");

            }

            e.Handled = true;
        }

        /// <summary>
        /// Measures the macro in code units, not list items: a delay counts 2 and any other code 1.
        /// Example: down A, a 0.5 s delay and up A give 1 + 2 + 1 = 4.
        /// </summary>
        int getCurrentKeycodeSize()
        {
            // Check _keycodeList size
            int curSize = 0;
            foreach (KeyCode item in _keyCodeList)
            {
                if (item.Mode == Constants._CodeModes.CODE_MODE_TIME)
                {
                    curSize += 2;
                }
                else
                {
                    curSize++;
                }
            }
            
            return curSize;
        }

        bool reachMaxCodeSize()
        {
            int curSize = getCurrentKeycodeSize();
            // The limit counts as reached at equality, so the menu items refuse to start when no
            // unit is left.
            if (curSize >= Constants.CodeLimit)
            {
                return true;
            }
            return false;
        }

        // Auto scroll lbKeycodeList when item is inserted
        void lbKeycodeList_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Inserts also report Add, so inserted codes are scrolled into view as well as
            // appended ones.
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                lbKeycodeList.ScrollIntoView(e.NewItems[0]);
            }
        }

        private void keycodeDataGrid_PreviewKeyDown(object sender, KeyEventArgs e)
        {
        }

        // Only for editing delay value
        private void keycodeDataGrid_BeginningEdit(object sender, DataGridBeginningEditEventArgs e)
        {
            // Editing is refused during recording so the list does not change under the key
            // handlers' indexes.
            if(recordButton.IsChecked == true)
            {
                e.Cancel = true;
                return;
            }
            
            KeyCode curItem = (KeyCode)e.Row.Item;
            if (curItem == null)
            {
                e.Cancel = true;
                return;
            }
                


            if (curItem.Mode == Constants._CodeModes.CODE_MODE_TIME)
            {
                // The editor shows the bare number of seconds without the unit text. A delay is
                // stored in tenths of a second. Example: HidCode 15 is shown as "1.5".
                curItem.Name = String.Format("{0:F1}", curItem.HidCode / 10.0f);
                e.Cancel = false;
            }              
            else
            {
                e.Cancel = true;
                return;
            }
            return;
      
        }

        // Only for editing delay value
        private void keycodeDataGrid_CellEditEnding(object sender, DataGridCellEditEndingEventArgs e)
        {
            KeyCode curItem = (KeyCode)e.Row.Item;
            if (curItem == null)
                return;
            if (curItem.Mode == Constants._CodeModes.CODE_MODE_TIME)
            {
                // NOTE: CellEditEnding would be called twice if you press enter to finish the editing. 
                // So do not print message here, or display any MessageBox. (You will see it twice)

                float Num = 0;

                try
                {
                    // The value is clamped to 0..20 s, the delay menu's cap, and unparsable text
                    // becomes 0. Messages are avoided because this handler can run twice per edit.
                    Num = Constants.GetFloat(curItem.Name, 0f); 
                }
                catch (Exception)
                {
                    Num = 0.0f;
                    curItem.Name = "0";
                }
                if (Num<0.0f)
                {
                    Num = 0.0f;
                    curItem.Name = "0";
                }
                else if(Num>20.0f)
                {
                    Num = 20.0f;
                    curItem.Name = "20";
                }

                // Stored in tenths. Example: 2.5 becomes 25, and 75 is clamped to 20, which
                // becomes 200.
                curItem.HidCode = (int)Math.Round(Num * 10);
                // The unit text is put back after the number for display outside the editor.
                // Example: 200 is shown as "20.0" followed by the localized seconds word.
                curItem.Name = String.Format("{0:F1} {1}", curItem.HidCode / 10.0f, CalleVan.Properties.Resources.ResourceManager.GetString("Second"));
            }
        }

        void HandleKeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            bool pressStatus = false;
            bool canInsert = true;
            string keyName;
            int code;

            System.Console.WriteLine("HandleKeyDown: {0:x}", (int)e.KeyData);

            if (recordButton.IsChecked == true)
            {
                // The raw key data is mapped to a HID code and then to a display name; codes in
                // the list are matched by that name.
                code = _hidConversion.getHIDCode((int)e.KeyData);
                keyName = _hidConversion.getKeyName(code);
                // A key already in _pressedKeys is being held, so its auto-repeated down events
                // are dropped below.
                foreach (var item in _pressedKeys)
                {
                    if(item.CompareTo(keyName) == 0)
                    {
                        pressStatus = true;
                        break;
                    }
                }

                {
                    // If empty, just add them
                    if (_keyCodeList.Count == 0)
                    {
                        _pressedKeys.Add(keyName);
                        _keyCodeList.Add(new KeyCode() { Mode = Constants._CodeModes.CODE_MODE_PRESS, Name = keyName, HidCode = code });
                        // An insert-recording goes on after this down.
                        _insertIndex = _keyCodeList.Count;

                        // Update List
                        RefreshKeyCodeList();
                    }
                    else
                    {
                        // Check _keycodeList size
                        int curSize = getCurrentKeycodeSize();
                        // At the size limit, recording is stopped directly by unchecking the
                        // toggle and removing the hook, without going through the Record command,
                        // so the reset that the command does is done here too. The key is
                        // swallowed.
                        if (curSize >= Constants.CodeLimit)
                        {
                            recordButton.IsChecked = false;
                            _kbHook.unhook();
                            _originalInsertIndex = -1;
                            recordButton.Content = CalleVan.Properties.Resources.ResourceManager.GetString("MacroRecord");

                            QModernMessageBox.Show(CalleVan.Properties.Resources.ResourceManager.GetString("Msg_TooManyCodes"), "Macro Assignment"
                                , QModernMessageBox.QModernMessageBoxButtons.Ok, ModernMessageboxIcons.Info);
                            e.Handled = true;
                            return;
                        }

                        // NOTE: Some hid code do not have key down event. e.g. 129, MediaNextTrack, VolumeUp; 130, MediaPreviousTrack, VolumeDown; 131, MediaStop, Mute
                        //       In the case that a down event don't have up event, it is better not to add the code. Or it may cause problem when the repeat is checked. 
                        //       e.g. volume up is pressed twice in a row but there is only one up event
                        if(pressStatus == false)
                        {
                            if(_originalInsertIndex != -1)
                            {
                                // Check if this key has 'up' code already -- it is not OK to add 'down', because the list will only be able to loop the repeat once
                                //  I think the reason is that macro is parsed as 'single-pass', i.e. when it encounters a 'down' code, and find there is another 'down' for the same key, it stops running.
                                //  And when it encounters case 'up', and no key to release, it stops running too.
                                canInsert = true;
                                // Scanning backward from just before the insert point, the nearest
                                // non-delay code with the same name decides; if none is found,
                                // canInsert stays true.
                                for (int curIdx = _originalInsertIndex - 1; curIdx >= 0; curIdx--)
                                {
                                    KeyCode curCode = _keyCodeList[curIdx];
                                    if (curCode.Mode != Constants._CodeModes.CODE_MODE_TIME)  // NOTE: Skip 'time'
                                    {
                                        if (curCode.Name.CompareTo(keyName) == 0)
                                        {
                                            if (curCode.Mode == Constants._CodeModes.CODE_MODE_PRESS)  // 'down' is in the list already
                                            {
                                                canInsert = false;
                                                System.Console.WriteLine("{0}'s Down code is in the list, so cannot insert {0}", keyName);
                                            }
                                            else
                                            {
                                                canInsert = true;
                                                System.Console.WriteLine("{0}'s Up code is in the list, so can insert {0}", keyName);
                                            }
                                            break;
                                        }
                                    }
                                }

                                if (canInsert == true)
                                {
                                    // Tracking the key lets HandleKeyUp accept its release. The
                                    // insert goes to _insertIndex and moves it on, so a start of 3
                                    // puts this down at 3 and the next recorded code at 4.
                                    // CodeListItemLimit caps the item count, separately from the
                                    // CodeLimit size check above.
                                    _pressedKeys.Add(keyName);
                                    System.Console.WriteLine("Insert Down: " + keyName);
                                    // Add down
                                    if (_keyCodeList.Count < Constants.CodeListItemLimit)
                                        _keyCodeList.Insert(_insertIndex++, new KeyCode() { Mode = Constants._CodeModes.CODE_MODE_PRESS, Name = keyName, HidCode = code});

                                    // Update List
                                    RefreshKeyCodeList();
                                }
                            }
                            else
                            {
                                // A plain recording appends codes in the order the keys arrive.
                                _pressedKeys.Add(keyName);
                                // Add down
                                if (_keyCodeList.Count < Constants.CodeListItemLimit)
                                    _keyCodeList.Add(new KeyCode() { Mode = Constants._CodeModes.CODE_MODE_PRESS, Name = keyName, HidCode = code });

                                // Update List
                                RefreshKeyCodeList();
                            }
                        }
                    }
                }
                
                e.Handled = true;
            }
        }

        void HandleKeyUp(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            bool pressStatus = false;
            string keyName;
            int code;

            System.Console.WriteLine("HandleKeyUp: {0:x}", (int)e.KeyData);

            if (recordButton.IsChecked == true)
            {
                code = _hidConversion.getHIDCode((int)e.KeyData);
                keyName = _hidConversion.getKeyName(code);

                // Should delete released key from list because InsertMenu don't check duplication
                // sample 
                // Down j --> Up j --> Down ctrl --> Insert Down -a (clicked before of 'j') --> Insert Up -a (clicked after or before of 'j')
                //   The following up can be inserted before 'j'!

                if (_originalInsertIndex != -1)
                {
                    // In an insert-recording, only releases of keys whose down was recorded in
                    // this session are inserted; other releases are dropped.
                    foreach (var item in _pressedKeys)
                    {
                        if(item.CompareTo(keyName) == 0)
                        {
                            pressStatus = true;
                            break;
                        }
                    }

                    if(pressStatus == true)
                    {
                        _pressedKeys.Remove(keyName);
                        // Add up
                        if (_keyCodeList.Count < Constants.CodeListItemLimit)
                            _keyCodeList.Insert(_insertIndex++, new KeyCode() { Mode = Constants._CodeModes.CODE_MODE_RELEASE, Name = keyName, HidCode = code});

                        // Update List
                        RefreshKeyCodeList();
                    }  
                }
                else
                {
                    // In a plain recording every release is appended, even for a key held before
                    // recording started; removing an untracked name from _pressedKeys changes
                    // nothing.
                    _pressedKeys.Remove(keyName);
                    // Add up
                    if (_keyCodeList.Count < Constants.CodeListItemLimit)
                        _keyCodeList.Add(new KeyCode() { Mode = Constants._CodeModes.CODE_MODE_RELEASE, Name = keyName, HidCode = code });

                    // Update List
                    RefreshKeyCodeList();
                }
                e.Handled = true;
            }
        }

        // When window is loaded
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // Record_Executed calls hook and unhook on this instance, so it must exist before
            // recording starts; both handlers ignore keys unless the record toggle is checked.
            _kbHook = new MyKeyboardHook(true);
            _kbHook.KeyDown += HandleKeyDown;
            _kbHook.KeyUp += HandleKeyUp;

        }

        #region right button click begin

        private void lbKeycodeList_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Handling the preview event stops right clicks from reaching the list while
            // recording.
            if (recordButton.IsChecked == true)
            {
                e.Handled = true;
                return;
            }
            
        }

        private void lbKeycodeList_PreviewMouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (recordButton.IsChecked == true)
            {
                e.Handled = true;
                return;
            }

        }

        private void recordBeforeMI_Click(object sender, RoutedEventArgs e)
        {
            // Refuses to start when the macro is already at its size limit.
            if (reachMaxCodeSize() == true)
            {
                QModernMessageBox.Show(CalleVan.Properties.Resources.ResourceManager.GetString("Msg_TooManyCodes"), "Macro Assignment"
                    , QModernMessageBox.QModernMessageBoxButtons.Ok, ModernMessageboxIcons.Info);
                return;
            }

            // New codes go before the selected item. With no selection both indexes become -1, so
            // Record_Executed treats this as a plain recording and clears the list.
            _originalInsertIndex = _insertIndex = lbKeycodeList.SelectedIndex;
            // IsChecked is set before the command is raised because Record_Executed decides
            // between start and stop from IsChecked.
            recordButton.IsChecked = true;
            ApplicationCommands.New.Execute(null, null);
        }
        private void recordAfterMI_Click(object sender, RoutedEventArgs e)
        {
            if (reachMaxCodeSize() == true)
            {
                QModernMessageBox.Show(CalleVan.Properties.Resources.ResourceManager.GetString("Msg_TooManyCodes"), "Macro Assignment"
                    , QModernMessageBox.QModernMessageBoxButtons.Ok, ModernMessageboxIcons.Info);
                return;
            }

            // New codes go after the selected item; with no selection this is 0, the start of the
            // list.
            _originalInsertIndex = _insertIndex = lbKeycodeList.SelectedIndex + 1;
            recordButton.IsChecked = true;
            ApplicationCommands.New.Execute(null, null);
        }

        private void delayBeforeMI_Click(object sender, RoutedEventArgs e)
        {
            if (reachMaxCodeSize() == true)
            {
                QModernMessageBox.Show(CalleVan.Properties.Resources.ResourceManager.GetString("Msg_TooManyCodes"), "Macro Assignment"
                    , QModernMessageBox.QModernMessageBoxButtons.Ok, ModernMessageboxIcons.Info);
                return;
            }
            
            // Points at the item before the selection, so a delay there can be merged with.
            _insertIndex = lbKeycodeList.SelectedIndex - 1;

            // Nothing is added if the delay text was invalid when its box lost focus, or if no
            // item is selected.
            if(_delayError || lbKeycodeList.SelectedIndex == -1)
            {
                return;
            }
            // Seconds become tenths and any remaining fraction is dropped; DoubleRangeRule allows
            // one decimal place, so "1.5" gives 15.
            float delayTenths = float.Parse(_delayText, System.Globalization.CultureInfo.InvariantCulture)*10.0f;
            int delayNum = (int)delayTenths;

            // Implement alternative solution to 'delay' issue -- merge with prev (or next) 'delay' command.
            if(_keyCodeList[lbKeycodeList.SelectedIndex].Mode == Constants._CodeModes.CODE_MODE_TIME)
            {
                // The selected item is already a delay, so the new time is added to it instead of
                // creating another entry; the total stops at 200 tenths, 20 s. Example: 190 plus
                // 15 gives 205, stored as 200.
                int total = _keyCodeList[lbKeycodeList.SelectedIndex].HidCode;
                total += delayNum;
                if (total > 200)
                    total = 200;
                _keyCodeList[lbKeycodeList.SelectedIndex].HidCode = total;
                _keyCodeList[lbKeycodeList.SelectedIndex].Name = String.Format("{0:F1} {1}", total / 10.0f, CalleVan.Properties.Resources.ResourceManager.GetString("Second"));
                lbKeycodeList.Items.Refresh();
            }
            else if (_insertIndex >= 0 && _keyCodeList[_insertIndex].Mode == Constants._CodeModes.CODE_MODE_TIME)
            {
                // Otherwise a delay just before the selection absorbs the new time the same way.
                int total = _keyCodeList[_insertIndex].HidCode;
                total += delayNum;
                if (total > 200)
                    total = 200;
                _keyCodeList[_insertIndex].HidCode = total;
                _keyCodeList[_insertIndex].Name = String.Format("{0:F1} {1}", total / 10.0f, CalleVan.Properties.Resources.ResourceManager.GetString("Second"));
                lbKeycodeList.Items.Refresh();
            }
            else
            {
                // The pre-increment moves the index back to the selection, so the new delay goes
                // right before the selected item.
                _keyCodeList.Insert(++_insertIndex, new KeyCode() { Mode = Constants._CodeModes.CODE_MODE_TIME, Name = String.Format("{0:F1} {1}", delayNum / 10.0f, CalleVan.Properties.Resources.ResourceManager.GetString("Second")), HidCode = delayNum });
            }
            
        }
        private void delayAfterMI_Click(object sender, RoutedEventArgs e)
        {
            if (reachMaxCodeSize() == true)
            {
                QModernMessageBox.Show(CalleVan.Properties.Resources.ResourceManager.GetString("Msg_TooManyCodes"), "Macro Assignment"
                    , QModernMessageBox.QModernMessageBoxButtons.Ok, ModernMessageboxIcons.Info);
                return;
            }

            // This index is the item after the selection. The bounds check covers a selection that
            // is the last item. Like delay before, it needs a selected item.
            _insertIndex = lbKeycodeList.SelectedIndex + 1;

            if (_delayError || lbKeycodeList.SelectedIndex == -1)
            {
                return;
            }
            float delayTenths = float.Parse(_delayText, System.Globalization.CultureInfo.InvariantCulture)*10.0f;           
            int delayNum = (int)delayTenths;

            // Should merge with prev/next 'delay' command, to reduce the code size.
            if(_keyCodeList[lbKeycodeList.SelectedIndex].Mode == Constants._CodeModes.CODE_MODE_TIME)
            {
                // Merges into the selected delay, with the same 200 cap as delay-before.
                int total = _keyCodeList[lbKeycodeList.SelectedIndex].HidCode;
                total += delayNum;
                if (total > 200)
                    total = 200;
                _keyCodeList[lbKeycodeList.SelectedIndex].HidCode = total;
                _keyCodeList[lbKeycodeList.SelectedIndex].Name = String.Format("{0:F1} {1}", total / 10.0f, CalleVan.Properties.Resources.ResourceManager.GetString("Second"));
                lbKeycodeList.Items.Refresh();
            }
            else if(_insertIndex < _keyCodeList.Count && _keyCodeList[_insertIndex].Mode == Constants._CodeModes.CODE_MODE_TIME)
            {
                // Otherwise a delay just after the selection absorbs the new time.
                int total = _keyCodeList[_insertIndex].HidCode;
                total += delayNum;
                if (total > 200)
                    total = 200;
                _keyCodeList[_insertIndex].HidCode = total;
                _keyCodeList[_insertIndex].Name = String.Format("{0:F1} {1}", total / 10.0f, CalleVan.Properties.Resources.ResourceManager.GetString("Second"));
                lbKeycodeList.Items.Refresh();
            }
            else
            {
                // With no neighbouring delay, a new one is placed right after the selection.
                _keyCodeList.Insert(_insertIndex, new KeyCode() { Mode = Constants._CodeModes.CODE_MODE_TIME, Name = String.Format("{0:F1} {1}", delayNum / 10.0f, CalleVan.Properties.Resources.ResourceManager.GetString("Second")), HidCode = delayNum });
            }
        }

        /// <summary>
        /// Deletes the selected code together with its pair. A down removes the first later up with
        /// the same name, and an up removes the nearest earlier down. A delay directly after either
        /// removed code goes too, and a selected delay is removed alone.
        /// </summary>
        private void deleteMI_Click(object sender, RoutedEventArgs e)
        {
            int selectIndex = lbKeycodeList.SelectedIndex;
            int matchIndex = -1;
            if (selectIndex != -1)
            {
                KeyCode cur = _keyCodeList[selectIndex];
                if (cur != null)
                {
                    if (cur.Mode == Constants._CodeModes.CODE_MODE_TIME)
                    {
                        _keyCodeList.RemoveAt(selectIndex);
                    }
                    else if (cur.Mode == Constants._CodeModes.CODE_MODE_PRESS)
                    {
                        // Search for matched up code
                        for (int idx = selectIndex + 1; idx < _keyCodeList.Count; idx++)
                        {
                            if ((_keyCodeList[idx].Mode == Constants._CodeModes.CODE_MODE_RELEASE) && (_keyCodeList[idx].Name == _keyCodeList[selectIndex].Name))
                            {
                                matchIndex = idx;
                                break;
                            }
                        }

                        // The later pair is removed first, so selectIndex still points at the
                        // down. Example: with down A, 0.5 s, up A, 0.2 s and the down selected,
                        // items 3 and 2 go, then 1 and 0, leaving an empty list.
                        if (matchIndex != -1)
                        {
                            if (matchIndex + 1 < _keyCodeList.Count)
                            {
                                if (_keyCodeList[matchIndex + 1].Mode == Constants._CodeModes.CODE_MODE_TIME)
                                {
                                    _keyCodeList.RemoveAt(matchIndex + 1);
                                }
                            }
                            _keyCodeList.RemoveAt(matchIndex);
                        }

                        // If no matching up was found, only the down and a delay right after it
                        // are removed.
                        if (selectIndex + 1 < _keyCodeList.Count)
                        {                            
                            if (_keyCodeList[selectIndex+1].Mode == Constants._CodeModes.CODE_MODE_TIME)
                            {
                                _keyCodeList.RemoveAt(selectIndex + 1);
                            }
                        }
                        _keyCodeList.RemoveAt(selectIndex);
                    }
                    else if (cur.Mode == Constants._CodeModes.CODE_MODE_RELEASE)
                    {
                        // Search for matched down code
                        for (int idx = selectIndex - 1; idx >= 0; idx--)
                        {
                            if ((_keyCodeList[idx].Mode == Constants._CodeModes.CODE_MODE_PRESS) && (_keyCodeList[idx].Name == _keyCodeList[selectIndex].Name))
                            {
                                matchIndex = idx;
                                break;
                            }
                        }

                        // Here the up lies after its down, so the up and its following delay are
                        // removed first, which keeps matchIndex valid.
                        if (selectIndex + 1 < _keyCodeList.Count)
                        {
                            if (_keyCodeList[selectIndex + 1].Mode == Constants._CodeModes.CODE_MODE_TIME)
                            {
                                _keyCodeList.RemoveAt(selectIndex + 1);
                            }
                        }
                        _keyCodeList.RemoveAt(selectIndex);

                        if (matchIndex != -1)
                        {
                            if (matchIndex + 1 < _keyCodeList.Count)
                            {
                                if (_keyCodeList[matchIndex + 1].Mode == Constants._CodeModes.CODE_MODE_TIME)
                                {
                                    _keyCodeList.RemoveAt(matchIndex + 1);
                                }
                            }
                            _keyCodeList.RemoveAt(matchIndex);
                        }

                    }
                }

                // Update List
                RefreshKeyCodeList();
            }
        }

        private void deleteAllMI_Click(object sender, RoutedEventArgs e)
        {
            // Only the working list is cleared; the key's own list changes only through OK in
            // MacroWindow.
            _keyCodeList.Clear();
            
            // Update List
            RefreshKeyCodeList();
        }

        #endregion right button click end


        /// <summary>
        /// Stores the delay text and its validity when focus leaves the menu item, then puts back
        /// the default 0.1. The delay click handlers work from the stored values, not from the text
        /// box.
        /// </summary>
        private void delayBeforeMI_LostFocus(object sender, RoutedEventArgs e)
        {
            MenuItem item = sender as MenuItem;
            Grid delayGrid = item.Header as Grid;
            // The text box is expected as the second child of the menu item's header grid.
            UIElement control = delayGrid.Children[1];
            TextBox tb = control as TextBox;
            _delayText = tb.Text;
            // _errors counts every validation error on the page, so any error present at this
            // moment marks the delay as invalid.
            if (_errors != 0)
            {
                _delayError = true;
            }
            else
            {
                _delayError = false;
            }
            tb.Text = "0.1";
        }

        /// <summary>
        /// Same capture for the delay-after item, sharing _delayText and _delayError with the
        /// delay-before item.
        /// </summary>
        private void delayAfterMI_LostFocus(object sender, RoutedEventArgs e)
        {
            MenuItem item = sender as MenuItem;
            Grid delayGrid = item.Header as Grid;
            UIElement control = delayGrid.Children[1];
            TextBox tb = control as TextBox;
            _delayText = tb.Text;
            if (_errors != 0)
            {
                _delayError = true;
            }
            else
            {
                _delayError = false;
            }
            tb.Text = "0.1";
        }

       
    }
}

/*
 * Runs the main window of a keyboard setup tool: it shows the keyboard as one image per key,
 * animates LED effects on that picture, and sends macro and LED settings to the device through
 * HidUtility. A 10 ms DoubleAnimation acts as the repaint timer: its Completed handler advances
 * the model's effects, redraws only the keys whose state changed, and then starts the animation
 * again. Mouse handlers on the key buttons set highlights, show hover popups, and open either the
 * macro editor or a per-key colour menu, depending on whether macro mode or LED option 7 is
 * active. Long per-key transfers run on BackgroundWorker threads, which report progress and errors
 * back to the UI thread. Settings can also be saved to and loaded from a binary file, and a tray
 * icon brings the window back while it is hidden.
 */
using Microsoft.Win32;
using ModernMessageBoxLib;
using NAudio.CoreAudioApi;
using NAudio.Wave;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Input;
using WinForms = System.Windows.Forms;
using System.Windows.Media.Animation;
using System.ComponentModel;

namespace CalleVan
{
    /// <summary>
    /// MainWindow.xaml 的互動邏輯
    /// </summary>
    public partial class MainWindow : Window
    {
        
     /// <summary>
     /// Shared model behind the whole window: it is the DataContext for the key bindings, it is
     /// handed to LightOptionPage, and the background workers read its Keys while they write to the
     /// device.
     /// </summary>
     private KeyboardModel keyboardModel;
     
        private MacroWindow macroWindow;
       
        /// <summary>
        /// Used only by importMainFile, to give each imported non-delay macro code a display name.
        /// </summary>
        HidConversion _hidConversion;

        /// <summary>
        /// Vid and Pid stay 0 until MyMainPage_Loaded sets them, so every HidUtility created here
        /// depends on the window having loaded first.
        /// </summary>
        private int Vid;
        private int Pid;
        /// <summary>
        /// Set when the user cancels closing during a music effect; Window_MouseLeftButtonDown
        /// reads it once and then clears it.
        /// </summary>
        private bool notQuitMusic = false;
        private LightOptionPage lightOptionPage;
        /// <summary>
        /// Key that was last left-clicked, or right-clicked in LED option 7. Every colour menu
        /// handler acts on this key and does nothing while it is null.
        /// </summary>
        private SingleKey _TargetKey;
        private WinForms.NotifyIcon _nIcon;
        private WinForms.ContextMenu _contextMenu1;
        private WinForms.MenuItem _menuItemOpen, _menuItemExit;
        /// <summary>
        /// The repaint timer, created in MyMainPage_Loaded; DoubleAnimation_Completed restarts it
        /// on every path it takes.
        /// </summary>
        private DoubleAnimation animation;
        /// <summary>
        /// Colour held by the copy/paste menu items. Until the first copy it is the default struct,
        /// so a paste gives opaque black (R, G and B are all 0).
        /// </summary>
        private System.Windows.Media.Color CopiedColor;

        public MainWindow()
        {
            InitializeComponent();
            SoftwareLabel1.Content = "1.03";
            keyboardModel = new KeyboardModel();
            // Each key takes its own part of the keyboard picture, frame included.
            BitmapSource kbBitmap = (BitmapSource)kbImage.Source;
            foreach (SingleKey key in keyboardModel.Keys)
            {
                // Example: a 40x40 key at (100, 50) gets a rectangle that starts HIGHLIGHT_THICK
                // left of and above the key, and is 40 + 2*HIGHLIGHT_THICK wide and high. This
                // relies on every key sitting at least that far from the image edges.
                key.setOriginalBitmap(new CroppedBitmap(kbBitmap, new Int32Rect(key.PosX - SingleKey.HIGHLIGHT_THICK, key.PosY - SingleKey.HIGHLIGHT_THICK,
                    key.Width + 2 * SingleKey.HIGHLIGHT_THICK, key.Height + 2 * SingleKey.HIGHLIGHT_THICK)));
                // Each key builds its highlight image from the crop it was just given, so
                // setOriginalBitmap must be called first.
                key.setHighlightBitmap();
            }
            keyboardModel.ShowVisualEffect = true;
            // EffectStatus -1 lets the first tick paint every key in macro mode.
            keyboardModel.stopAllEffect();

            // The DataContext is set after the key bitmaps are prepared, so the bindings see keys
            // that already have images.
            this.DataContext = keyboardModel;
            _hidConversion = new HidConversion(1);
            // A red foreground marks the active page; macro mode is the one shown at start.
            MacroBtn.Foreground = System.Windows.Media.Brushes.Red;

            // The tray menu has Open and Exit items. Open restores the window that
            // MinimizeLabel_MouseDown hid, and Exit goes through the normal Close path.
            this._contextMenu1 = new WinForms.ContextMenu();

            this._menuItemOpen = new WinForms.MenuItem();
            this._menuItemExit = new WinForms.MenuItem();

            // Initialize contextMenu1
            this._contextMenu1.MenuItems.AddRange(new WinForms.MenuItem[] { _menuItemOpen, _menuItemExit });

            this._menuItemOpen.Index = 0;
            this._menuItemOpen.Text = Properties.Resources.SystemTrayOpen;
            this._menuItemOpen.Click += menuItemOpen_Click;
            this._menuItemExit.Index = 1;
            this._menuItemExit.Text = Properties.Resources.SystemTrayExit;
            this._menuItemExit.Click += menuItemExit_Click;

            this._nIcon = new WinForms.NotifyIcon();
            this._nIcon.Icon = Properties.Resources.CalleVan;
            this._nIcon.BalloonTipText = "asdG";
            this._nIcon.Text = "CalleVan Software";
            this._nIcon.Visible = true;
            this._nIcon.ContextMenu = _contextMenu1;
            // Double-clicking the tray icon has the same effect as the Open menu item: the window
            // is shown and its minimized state is undone.
            this._nIcon.DoubleClick += (sender, args) =>
            {
                this.Show();
                this.WindowState = WindowState.Normal;
            };

        }
        private void menuItemOpen_Click(Object Sender, EventArgs e)
        {
            this.Show();
            this.WindowState = WindowState.Normal;
        }

        /// <summary>
        /// Closes the window directly, so the music-effect confirmation in ExitLabel_MouseDown is
        /// not shown on this path.
        /// </summary>
        private void menuItemExit_Click(Object Sender, EventArgs e)
        {
            this.Close();
        }

        protected override void OnClosed(EventArgs e)
        {
            // Disposing hides the tray icon, so none is left behind once the window closes.
            this._nIcon.Dispose();
            base.OnClosed(e);
        }

        // 
        // left mouse button click event
        // 
        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            // A left press normally drags the borderless window. The one press right after a
            // cancelled exit skips the drag and only clears the flag.
            if (!notQuitMusic)
            {
                this.DragMove();
            }
            else
            {
                notQuitMusic = false;
            }
        }

        private void myMainPage_LocationChanged(object sender, EventArgs e)
        {
        }

        private void myMainPage_Activated(object sender, EventArgs e)
        {
        }
        /// <summary>
        /// In LED mode a left click only records the target key; the macro editor opens only in
        /// macro mode.
        /// </summary>
        private void KeyButton_Click(object sender, RoutedEventArgs e)
        {
            Button btn = e.Source as Button;
            _TargetKey = btn.DataContext as SingleKey;
            if (keyboardModel.MacroMode)
            {
 
                // Closes the hover popups first so none of them stays open above the modal macro
                // editor.
                myPopup1.IsOpen = false;
                myPopup2.IsOpen = false;
                myPopup3.IsOpen = false;
                // Keys with ButtonShape 254 or 255 cannot be programmed and open no editor; the
                // workers skip the same shapes.
                if (_TargetKey.ButtonShape == 254 || _TargetKey.ButtonShape == 255)
                {
                    return;
                }
                // The macro page edits a copy of this key's _keyCodeList, which MacroWindow's OK
                // hands to the key. ShowDialog blocks until the window closes.
                this.macroWindow = new MacroWindow(_TargetKey, this);
                this.macroWindow.Owner = Application.Current.MainWindow;
                this.macroWindow.labelLegend.Content = _TargetKey.Legend;
                this.macroWindow.ShowDialog();
            }
        }
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            int count = 0;
            foreach (SingleKey key in keyboardModel.Keys)
            {
                count++;
            }
        }

        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
        }

        
        /// <summary>
        /// Depth-first search for the first visual descendant of type T. Each child is tested, and
        /// then its subtree is searched, before the next sibling. Example: if child 0 is a Border
        /// holding an Image and child 1 is an Image, the Border's Image is returned. Returns null
        /// when depObj is null or no match exists.
        /// </summary>
        public static T FindVisualChild<T>(DependencyObject depObj) where T : DependencyObject
        {
            if (depObj != null)
            {
                // The child count is read again on every pass; the visual tree is not changed
                // during the search.
                for (int i = 0; i < VisualTreeHelper.GetChildrenCount(depObj); i++)
                {
                    DependencyObject child = VisualTreeHelper.GetChild(depObj, i);
                    if (child != null && child is T)
                    {
                        return (T)child;
                    }

                    T childItem = FindVisualChild<T>(child);
                    if (childItem != null) return childItem;
                }
            }
            return null;
        }
        /// <summary>
        /// Runs once the window has loaded: it sets the device IDs, starts the repaint timer,
        /// builds the light page and shows the firmware version if a keyboard answers.
        /// </summary>
        private void MyMainPage_Loaded(object sender, RoutedEventArgs e)
        {
            Vid = 0x0F39;
            Pid = 0x9082;
            progressGrid.Visibility = Visibility.Hidden;
            this.ResizeMode = System.Windows.ResizeMode.NoResize;

            // From 100 to 100 in 10 ms: the animated Width never changes, so the animation serves
            // only as a short timer through its Completed event.
            animation = new DoubleAnimation(100, 100, TimeSpan.FromMilliseconds(10));
            animation.Completed += DoubleAnimation_Completed;

            // The first run is started on keyItemsControl; after that, DoubleAnimation_Completed
            // restarts it.
            keyItemsControl.BeginAnimation(ItemsControl.WidthProperty, animation);
            lightOptionPage = new LightOptionPage(keyboardModel);

            HidUtility hidUtility = new HidUtility(Vid, Pid);
            // The firmware label appears only when Init returns 0 and the version is not empty. If
            // Init succeeds but the version is empty, the label keeps its visibility from the
            // XAML.
            if (hidUtility.Init() == 0)
            {
                string strVersion = hidUtility.getFirmwareVersion();
                if (strVersion != "")
                {
                    FirmwareLabel1.Visibility = Visibility.Visible;
                    FirmwareLabel1.Content = string.Format("{0} {1}", Properties.Resources.Title_Firmware, strVersion);
                }
            }
            else
            {
                FirmwareLabel1.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// One tick of the repaint loop: it may advance an animated LED effect, redraws the keys
        /// whose state calls for it, and then starts the timer again.
        /// </summary>
        private void DoubleAnimation_Completed(object sender, EventArgs e)
        {
            // In macro mode painting waits until EffectStatus is -1. It is then set to 0 and this
            // tick paints; later ticks only restart the timer until something sets -1 again.
            if (keyboardModel.MacroMode)
            {
                if (keyboardModel.EffectStatus != -1)
                {
                    animation.BeginAnimation(ItemsControl.WidthProperty, animation);
                    return;
                }
                keyboardModel.EffectStatus = 0;
            }
            // EffectStatus 1 means an animated effect is running. Options 4, 5 and 6 step their
            // effect once per tick, after a pause picked by LedSpeed.
            if (keyboardModel.EffectStatus == 1)
            {
                // The pauses run on the UI thread, inside this handler. Laser waits 120, 80 or 40
                // ms for LedSpeed 0, 1 or 2; explosion and rainbow wait 180, 150 or 100 ms. Any
                // other speed steps with no pause.
                switch(keyboardModel.LedOption)
                {
                    case 4:
                    //laser effect
                        if (keyboardModel.LedSpeed == 0)
                        {
                            Thread.Sleep(120);
                        }
                        else if (keyboardModel.LedSpeed == 1)
                        {
                            Thread.Sleep(80);
                        }
                        else if (keyboardModel.LedSpeed == 2)
                        {
                            Thread.Sleep(40);

                        }
                        keyboardModel.continueLaserEffect();
                        break;
                    case 5:
                    //explosion effect
                        if (keyboardModel.LedSpeed == 0)
                        {
                            Thread.Sleep(180);
                        }
                        else if (keyboardModel.LedSpeed == 1)
                        {
                            Thread.Sleep(150);
                        }
                        else if (keyboardModel.LedSpeed == 2)
                        {
                            Thread.Sleep(100);

                        }
                        keyboardModel.continueExplosionEffect();
                        break;
                    case 6:
                    //rainbow effect
                        if (keyboardModel.LedSpeed == 0)
                        {
                            Thread.Sleep(180);
                        }
                        else if (keyboardModel.LedSpeed == 1)
                        {
                            Thread.Sleep(150);
                        }
                        else if (keyboardModel.LedSpeed == 2)
                        {
                            Thread.Sleep(100);

                        }
                        keyboardModel.continueRainbowEffect();
                        break;
                }
                
            }

            // Walks the generated key containers, because the Image to update lives in each
            // container's template and not in the model.
            for (int i = 0; i < keyItemsControl.Items.Count; i++)
            {
                ContentPresenter container = (keyItemsControl.ItemContainerGenerator.ContainerFromIndex(i)) as ContentPresenter;
                System.Windows.Controls.Image img = FindVisualChild<System.Windows.Controls.Image>(container);
                SingleKey cur = (SingleKey)container.DataContext;
                // A key whose highlight changed is always redrawn; otherwise its LED effect
                // decides.
                if (!cur.HighlightChanged)
                {
                    // A transparent key is skipped unless it is in music mode. This test comes
                    // before the Constant test, so a transparent constant key is never redrawn by
                    // its effect.
                    if (cur.LedEffectStatus != LedEffects.Music && cur.LedColor == System.Drawing.Color.Transparent)
                    {
                        continue;
                    }
                    // A constant key is redrawn once each time EffectConstants is raised, and the
                    // flag is cleared so the next ticks skip it.
                    if (cur.LedEffectStatus == LedEffects.Constant)
                    {
                        if (cur.EffectConstants == false)
                        {
                            continue;
                        }
                        cur.EffectConstants = false;
                    }
                    // Blink and music keys are redrawn only on ticks where blink() returns true;
                    // it is called once per tick, and may keep the key's own blink state.
                    if ((cur.LedEffectStatus == LedEffects.Blink || cur.LedEffectStatus == LedEffects.Music)
                            && cur.blink() == false)
                    {
                        continue;
                    }
                }
                else
                {
                    // Clearing the flag makes a highlight change cost exactly one redraw.
                    cur.HighlightChanged = false;
                }
                
                if (img != null)
                {
                    // The key's System.Drawing image is turned into a WPF BitmapImage by encoding
                    // it as PNG into a memory stream and decoding that stream.
                    System.Drawing.Image image = cur.getEffectBitmap(cur.Highlight);
                    BitmapImage bi = new BitmapImage();
                    bi.BeginInit();
                    MemoryStream ms = new MemoryStream();
                    image.Save(ms, ImageFormat.Png);
                    // The stream is rewound because Save leaves its position at the end, and the
                    // decoder reads from the current position.
                    ms.Seek(0, SeekOrigin.Begin);
                    bi.StreamSource = ms;
                    bi.EndInit();
                    img.Source = bi;
                    // Breathe and single-click keys advance their step after being drawn, so the
                    // next tick draws the next step.
                    if (cur.LedEffectStatus == LedEffects.Breathe)
                    {
                        cur.breathe();
                    }
                    if (cur.LedEffectStatus == LedEffects.SingleClick)
                    {
                        cur.breatheSingleClick();
                    }
                }
                
            }
            // Restarting here keeps the loop going after a full pass; the macro-mode wait path
            // above restarts it as well.
            animation.BeginAnimation(ItemsControl.WidthProperty, animation);
        }

        /// <summary>
        /// Hovering highlights the key in macro mode, or in LED option 7 when the key has an LED
        /// (not NO_LED or 255). In macro mode it also opens a popup describing the key's programmed
        /// function.
        /// </summary>
        private void KeyButton_MouseEnter(object sender, MouseEventArgs e)
        {
            Button btn = e.Source as Button;
            SingleKey cur = btn.DataContext as SingleKey;
            // Only the flags are set here; the next timer tick does the redraw.
            if (keyboardModel.MacroMode || (this.keyboardModel.LedOption == 7 && cur.ButtonShape != Constants.NO_LED && cur.ButtonShape != 255))
            {
                cur.Highlight = true;
                cur.HighlightChanged = true;
            }
            if (keyboardModel.MacroMode)
            {
                // ProgramMode 0 (default) and 4 (disabled) use popup 1, 1 (macro) uses popup 2
                // with the code list, and 2 (multimedia) and 3 (shortcut) use popup 3 with the
                // chosen action.
                switch (cur.ProgramMode)
                {
                    case 0:
                        this.labelLegend1.Content = cur.Legend;
                        this.labelOption1.Content = Properties.Resources.ModeDefault;
                        this.myPopup1.IsOpen = true;
                        break;

                    case 1:
                        this.labelLegend2.Content = cur.Legend;
                        this.labelOption2.Content = Properties.Resources.ModeMacro;
                        // Items cannot be changed while ItemsSource is set, so the source is
                        // detached before Clear and the key's list is attached afterwards.
                        if (this.lbKeycodeList.Items.Count > 0)
                        {
                            this.lbKeycodeList.ItemsSource = null;
                            this.lbKeycodeList.Items.Clear();
                        }
                        this.lbKeycodeList.ItemsSource = cur._keyCodeList;
                        this.lbKeycodeList.Items.Refresh();
                        this.myPopup2.IsOpen = true;
                        break;

                    case 2:
                        this.labelLegend3.Content = cur.Legend;
                        this.labelOption3.Content = Properties.Resources.ModeMultimedia;
                        // The value index follows the same order that worker_DoUpdateMacro uses to
                        // pick device codes. An index outside 0 to 7 leaves labelValue3 showing
                        // whatever text it had before.
                        int iValue = cur.ProgramValue[(int)SingleKey.Mode.MODE_MULTIMEDIA];
                        switch (iValue)
                        {
                            case 0:
                                this.labelValue3.Content = Properties.Resources.Multimedia_Play;
                                break;
                            case 1:
                                this.labelValue3.Content = Properties.Resources.Multimedia_NextTrack;
                                break;
                            case 2:
                                this.labelValue3.Content = Properties.Resources.Multimedia_PrevTrack ;
                                break;
                            case 3:
                                this.labelValue3.Content = Properties.Resources.Multimedia_VolUp;
                                break;
                            case 4:
                                this.labelValue3.Content = Properties.Resources.Multimedia_VolDown;
                                break;
                            case 5:
                                this.labelValue3.Content = Properties.Resources.Multimedia_Mute;
                                break;
                            case 6:
                                this.labelValue3.Content = Properties.Resources.Multimedia_MyComputer;
                                break;
                            case 7:
                                this.labelValue3.Content =Properties.Resources.Multimedia_Calculator;
                                break;
                        }
                       
                        this.myPopup3.IsOpen = true;
                        break;
                    case 3:
                        this.labelLegend3.Content = cur.Legend;
                        this.labelOption3.Content = Properties.Resources.ModeShortcut;
                        // Shortcut indexes 0 to 14 match the cases in worker_DoUpdateMacro; any
                        // other index keeps the previous label text.
                        int iIndex = cur.ProgramValue[(int)SingleKey.Mode.MODE_SHORTCUT];
                        switch (iIndex)
                        {
                            case 0:
                                this.labelValue3.Content = Properties.Resources.Shortcut_CtrlAltDel;
                                break;
                            case 1:
                                this.labelValue3.Content = Properties.Resources.Shortcut_CloseWindow;
                                break;
                            case 2:
                                this.labelValue3.Content = Properties.Resources.Shortcut_MaxWindow;
                                break;
                            case 3:
                                this.labelValue3.Content = Properties.Resources.Shortcut_MinWindow;
                                break;
                            case 4:
                                this.labelValue3.Content = Properties.Resources.Shortcut_MinAllWindows;
                                break;
                            case 5:
                                this.labelValue3.Content = Properties.Resources.Shortcut_NextTabInBrowser;
                                break;
                            case 6:
                                this.labelValue3.Content = Properties.Resources.Shortcut_PrevTabInBrower;
                                break;
                            case 7:
                                this.labelValue3.Content = Properties.Resources.Shortcut_ShowDesktop;
                                break;
                            case 8:
                                this.labelValue3.Content = Properties.Resources.Shortcut_TaskManager;
                                break;
                            case 9:
                                this.labelValue3.Content = Properties.Resources.Shortcut_Copy;
                                break;
                            case 10:
                                this.labelValue3.Content = Properties.Resources.Shortcut_Cut;
                                break;
                            case 11:
                                this.labelValue3.Content = Properties.Resources.Shortcut_Paste;
                                break;
                            case 12:
                                this.labelValue3.Content = Properties.Resources.Shortcut_Undo;
                                break;
                            case 13:
                                this.labelValue3.Content = Properties.Resources.Shortcut_Redo;
                                break;
                            case 14:
                                this.labelValue3.Content = Properties.Resources.Shortcut_Lock;
                                break;
                            
                         }
                       
                        this.myPopup3.IsOpen = true;
                        break;
                    case 4:
                        this.labelLegend1.Content = cur.Legend;
                        this.labelOption1.Content = Properties.Resources.ModeDisabled;
                        this.myPopup1.IsOpen = true;
                        break;
                    default:
                        break;
                }
            }
        }
            

        /// <summary>
        /// Leaving a key always drops its highlight, whatever the mode. Marking it changed makes
        /// the timer redraw it without the highlight.
        /// </summary>
        private void KeyButton_MouseLeave(object sender, MouseEventArgs e)
        {
            Button btn = e.Source as Button;
            SingleKey cur = btn.DataContext as SingleKey;
            cur.Highlight = false;
            cur.HighlightChanged = true;
            if (keyboardModel.MacroMode)
            {
 
                myPopup1.IsOpen = false;
                myPopup2.IsOpen = false;
                myPopup3.IsOpen = false;
            }
        }

        /// <summary>
        /// Closing the window while a music effect is being sent needs confirmation. OK stops the
        /// effect and closes; Cancel keeps it running and leaves the window open.
        /// </summary>
        private void ExitLabel_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (keyboardModel.NeedSendMusicCommand)
            {
                ModernMessageboxResult result = QModernMessageBox.Show(Properties.Resources.Msg_CloseWindow, "LED Music Effect", QModernMessageBox.QModernMessageBoxButtons.OK_Cancel, ModernMessageboxIcons.Information, true);
                if (result == ModernMessageboxResult.MMR_OKAY)
                {
                    keyboardModel.NeedSendMusicCommand = false;
                    keyboardModel.stopSoundEffect();
                }
                else
                {
                    // This press will also reach Window_MouseLeftButtonDown, and the flag makes
                    // that handler skip DragMove once.
                    notQuitMusic = true;
                    return;
                }
            }
            else if (keyboardModel.NeedShowMusicEffect)
            {
                keyboardModel.NeedShowMusicEffect = false;
                keyboardModel.stopSoundEffect();
            }
            // Reached after OK, after stopping a music effect that was only shown, or when no
            // music effect is active.
            this.Close();
        }

        /// <summary>
        /// Switches to the light page. The guard makes a second click, while already in LED mode,
        /// do nothing.
        /// </summary>
        private void LightBtn_Click(object sender, RoutedEventArgs e)
        {
            if(!keyboardModel.MacroMode)
            {
                return;
            }
            MacroBtn.Foreground = System.Windows.Media.Brushes.Black;
            LightBtn.Foreground = System.Windows.Media.Brushes.Red;
            keyboardModel.MacroMode = false;
            frameMacroLightOption.Navigate(lightOptionPage);
        }

        /// <summary>
        /// Switches back to macro mode. Navigating to null empties the frame that held the light
        /// page.
        /// </summary>
        private void MacroBtn_Click(object sender, RoutedEventArgs e)
        {
            if (keyboardModel.MacroMode)
            {
                return;

            }
            LightBtn.Foreground = System.Windows.Media.Brushes.Black;
            MacroBtn.Foreground = System.Windows.Media.Brushes.Red;
            frameMacroLightOption.Navigate(null);
            keyboardModel.MacroMode = true;
        }

        /// <summary>
        /// Only in LED option 7 outside macro mode, on a key that has an LED, is the right-button
        /// release left unhandled. Marking it handled in every other case keeps the key's context
        /// menu, the per-key colour menu, from opening.
        /// </summary>
        private void KeyButton_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (!keyboardModel.MacroMode && this.keyboardModel.LedOption == 7)
            {
                Button btn = sender as Button;
                // Records the key so the colour menu handlers that follow act on it.
                _TargetKey = btn.DataContext as SingleKey;
                if (this.keyboardModel.LedOption == 7 && (_TargetKey.ButtonShape == Constants.NO_LED || _TargetKey.ButtonShape == 255))
                {
                    e.Handled = true;
                    return;
                }
            }
            else
            {
                e.Handled = true;
            }
            
        }

        /// <summary>
        /// Applies a colour chosen in the picker to the target key and ticks the menu item that
        /// holds the picker. The picker is expected inside a Grid inside that MenuItem, whose
        /// ContextMenu has the no-colour item at index 0.
        /// </summary>
        private void ColorPicker1_SelectedColorChanged(object sender, RoutedPropertyChangedEventArgs<Nullable<System.Windows.Media.Color>> e)
        {
            if(_TargetKey != null)
            {
                Xceed.Wpf.Toolkit.ColorPicker cp = sender as Xceed.Wpf.Toolkit.ColorPicker;
                System.Windows.Media.Color sc = cp.SelectedColor.Value;
                Grid g = (cp.Parent as Grid);
                MenuItem mi = (g.Parent as MenuItem);
                // The WPF colour is rebuilt as a System.Drawing colour with the same alpha,
                // because the key stores System.Drawing colours.
                System.Drawing.Color color = System.Drawing.Color.FromArgb(sc.A, sc.R, sc.G, sc.B);
                // The colour is written only when its ARGB differs from the current one, so
                // choosing the same colour again leaves the key and the check marks unchanged.
                if (color.ToArgb() != _TargetKey.LedCustomizedColor.ToArgb())
                {
                    _TargetKey.setLedCustomizedColor(color);
                    if (mi != null)
                    {
                        mi.IsChecked = true;
                        ContextMenu cm = mi.Parent as ContextMenu;
                        MenuItem mi0 = cm.Items[0] as MenuItem;
                        mi0.IsChecked = false;
                    }
                }
            }
        }

        private void colorCopyMI_Click(object sender, RoutedEventArgs e)
        {
            if (_TargetKey != null)
            {
                // Only R, G and B are kept, and alpha is forced to 255.
                CopiedColor = System.Windows.Media.Color.FromArgb(255, _TargetKey.LedCustomizedColor.R, _TargetKey.LedCustomizedColor.G, _TargetKey.LedCustomizedColor.B);
            }
            
        }

        /// <summary>
        /// Pastes the copied colour onto the target key and moves the check mark to the matching
        /// item. Index 0 is no colour and index 1 is the customized colour.
        /// </summary>
        private void colorPasteMI_Click(object sender, RoutedEventArgs e)
        {
            if (_TargetKey != null)
            {
                // FromArgb with three components makes an opaque colour, so the comparison below
                // matches only if NO_Color is opaque too.
                System.Drawing.Color color = System.Drawing.Color.FromArgb(CopiedColor.R, CopiedColor.G, CopiedColor.B);
                _TargetKey.setLedCustomizedColor(color);
                MenuItem mi = sender as MenuItem;
                ContextMenu cm = mi.Parent as ContextMenu;
                MenuItem mi0 = cm.Items[0] as MenuItem;
                MenuItem mi1 = cm.Items[1] as MenuItem;
                // Pasting a colour equal to NO_Color counts as clearing the key, so the no-colour
                // item is ticked instead.
                if(color.ToArgb() == Constants.NO_Color.ToArgb())
                {
                    mi0.IsChecked = true;
                    mi1.IsChecked = false;
                }
                else
                {
                    mi1.IsChecked = true;
                    mi0.IsChecked = false;
                }
            }
        }

        /// <summary>
        /// Clears the key's colour by storing NO_Color, the value both workers and the menus treat
        /// as no colour, and ticks this item in place of item 1.
        /// </summary>
        private void noColorMI_Click(object sender, RoutedEventArgs e)
        {
            if (_TargetKey != null)
            {

                MenuItem mi = sender as MenuItem;
                ContextMenu cm = mi.Parent as ContextMenu;
                MenuItem mi1 = cm.Items[1] as MenuItem;
                _TargetKey.setLedCustomizedColor(Constants.NO_Color);
                mi.IsChecked = true;
                mi1.IsChecked = false;
            }
        }

        /// <summary>
        /// Does not change the colour; it only moves the check mark to match the key, since the
        /// actual colour comes from the picker inside this item.
        /// </summary>
        private void customizedColorMI_Click(object sender, RoutedEventArgs e)
        {
            if (_TargetKey != null)
            {

                MenuItem mi = sender as MenuItem;
                ContextMenu cm = mi.Parent as ContextMenu;
                MenuItem mi0 = cm.Items[0] as MenuItem;
                if (_TargetKey.LedCustomizedColor.ToArgb() == Constants.NO_Color.ToArgb())
                {
                    mi0.IsChecked = true;
                    mi.IsChecked = false;
                }
                else
                {
                    mi0.IsChecked = false;
                    mi.IsChecked = true;
                }
            }
        }

        /// <summary>
        /// Locks or unlocks the page switches and the file and update buttons, and shows the
        /// progress grid while they are locked, so no second transfer or page change can start
        /// during a worker run.
        /// </summary>
        public void enableUI(bool enabled)
        {
            MacroBtn.IsEnabled = enabled;
            LightBtn.IsEnabled = enabled;
            ButtonExport.IsEnabled = ButtonImport.IsEnabled = ButtonUpdate.IsEnabled = enabled;
            if (!enabled)
            {
                progressGrid.Visibility = Visibility.Visible;
            }
            else
            {
                progressGrid.Visibility = Visibility.Hidden;
            }
        }
        /// <summary>
        /// Background worker for updateMacro, which has already erased the device's macros. It
        /// sends one packet per non-default key: the key index, then 0 or more codes. It stops at
        /// the first failed write or if no keyboard answers.
        /// </summary>
        void worker_DoUpdateMacro(object sender, DoWorkEventArgs e)
        {
            HidUtility hidUtility = new HidUtility(Vid, Pid);
                int ret = -1;
            
                int k= 0;
                // This runs off the UI thread, so all feedback goes through ReportProgress or
                // Dispatcher.Invoke.
                BackgroundWorker worker = sender as BackgroundWorker;
                Console.WriteLine("prepare to update macro");
                if (hidUtility.Init() == 0)
				{
					byte numData = 0;
					// One buffer is reused for every key. numData is reset for each key, so bytes
					// beyond numData may still hold an earlier key's data.
					byte[] macroData = new byte[256];

					foreach (SingleKey cur in keyboardModel.Keys)
					{
						// Skipped keys still count toward progress, so the bar moves through every
						// key in the model.
						if (cur.ButtonShape == 0xFF || cur.ButtonShape == 0xFE || cur.ProgramMode == (byte)SingleKey.Mode.MODE_DEFAULT) // Interval, NA, Default
						{
                            // Integer percentage: for example, with TotalKeys 104, the 52nd key
                            // gives 52*100/104 = 50, and the last key gives 100 when Keys has
                            // exactly TotalKeys entries.
                            worker.ReportProgress((++k * 100 / keyboardModel.TotalKeys));
                            continue;
						}
                        numData = 0;
                        macroData[numData++] = cur.Index;
						// A disabled key sends only its index byte, so its packet is 1 byte long.
						if (cur.ProgramMode == (byte)SingleKey.Mode.MODE_DISABLED) // Disabled
						{
						}
						else if (cur.ProgramMode == (byte)SingleKey.Mode.MODE_MULTIMEDIA) // Multimedia
						{
							// One device code per multimedia action. An index outside 0 to 7 adds
							// nothing, and the key is sent like a disabled one.
							int iValue = cur.ProgramValue[(int)SingleKey.Mode.MODE_MULTIMEDIA];
							switch (iValue)
							{
								case 0: // Multimedia_Play
									macroData[numData++] = 0xC3;
                                    break;
								case 1: // Multimedia_NextTrack
									macroData[numData++] = 0xC0;
                                    break;
								case 2: // Multimedia_PrevTrack
									macroData[numData++] = 0xC1;
                                    break;
								case 3: // Multimedia_VolUp
									macroData[numData++] = 0xC7;
                                    break;
								case 4: // Multimedia_VolDown
									macroData[numData++] = 0xC8;
                                    break;
								case 5: // Multimedia_Mute
									macroData[numData++] = 0xC4;
                                    break;
								case 6: // Multimedia_MyComputer
									macroData[numData++] = 0xD0;
                                    break;
								case 7: // Multimedia_Calculator
									macroData[numData++] = 0xCF;
                                    break;
							}
						}
						else if (cur.ProgramMode == (byte)SingleKey.Mode.MODE_SHORTCUT) // Shortcut
						{
							// Each shortcut is written as a symmetric sequence: its codes, then
							// the same codes in reverse order. Example: case 0 gives index, E0,
							// E2, 4C, 4C, E2, E0, so numData ends at 7.
							int iValue = cur.ProgramValue[(int)SingleKey.Mode.MODE_SHORTCUT];
							switch (iValue)
							{
								case 0: // Shortcut-CtrlAltDel
									macroData[numData++] = 0xE0; // Left Ctrl
									macroData[numData++] = 0xE2; // Left Alt
									macroData[numData++] = 0x4C; // Del
									macroData[numData++] = 0x4C; // Del
									macroData[numData++] = 0xE2; // Left Alt
									macroData[numData++] = 0xE0; // Left Ctrl
                                    break;
								case 1: // Shortcut-CloseWindow
									macroData[numData++] = 0xE2; // Left Alt
									macroData[numData++] = 0x3D; // F4
									macroData[numData++] = 0x3D; // F4
									macroData[numData++] = 0xE2; // Left Alt
                                    break;
								case 2: // Shortcut-MaxWindow
									macroData[numData++] = 0xE3; // Left GUI
									macroData[numData++] = 0x52; // Up Arrow
									macroData[numData++] = 0x52; // Up Arrow
									macroData[numData++] = 0xE3; // Left GUI
                                    break;
								case 3: // Shortcut-MinWindow
									macroData[numData++] = 0xE3; // Left GUI
									macroData[numData++] = 0x51; // Down Arrow
									macroData[numData++] = 0x51; // Down Arrow
									macroData[numData++] = 0xE3; // Left GUI
                                    break;
								case 4: // Shortcut-MinAllWindows
									macroData[numData++] = 0xE3; // Left GUI
									macroData[numData++] = 0x10; // M
									macroData[numData++] = 0x10; // M
									macroData[numData++] = 0xE3; // Left GUI
                                    break;
								case 5: // Shortcut-NextTabInBrowser
									macroData[numData++] = 0xE0; // Left Ctrl
									macroData[numData++] = 0x2B; // Tab
									macroData[numData++] = 0x2B; // Tab
									macroData[numData++] = 0xE0; // Left Ctrl
                                    break;
								case 6: // Shortcut-PrevTabInBrower
									macroData[numData++] = 0xE0; // Left Ctrl
									macroData[numData++] = 0xE1; // Left Shift
									macroData[numData++] = 0x2B; // Tab
									macroData[numData++] = 0x2B; // Tab
									macroData[numData++] = 0xE1; // Left Shift					
									macroData[numData++] = 0xE0; // Left Ctrl
                                    break;
								case 7: // Shortcut-ShowDesktop
									macroData[numData++] = 0xE3; // Windows
									macroData[numData++] = 0x07; // D
									macroData[numData++] = 0x07; // D
									macroData[numData++] = 0xE3; // Windows
                                    break;
								case 8: // Shortcut-TaskManager
									macroData[numData++] = 0xE0; // Left Ctrl
									macroData[numData++] = 0xE1; // Left Shift
									macroData[numData++] = 0x29; // Esc
									macroData[numData++] = 0x29; // Esc
									macroData[numData++] = 0xE1; // Left Shift					
									macroData[numData++] = 0xE0; // Left Ctrl
                                    break;
								case 9: // Shortcut-Copy
									macroData[numData++] = 0xE0; // Left Ctrl
									macroData[numData++] = 0x06; // C
									macroData[numData++] = 0x06; // C
									macroData[numData++] = 0xE0; // Left Ctrl
                                    break;
								case 10: // Shortcut-Cut
									macroData[numData++] = 0xE0; // Left Ctrl
									macroData[numData++] = 0x1B; // X
									macroData[numData++] = 0x1B; // X
									macroData[numData++] = 0xE0; // Left Ctrl
                                    break;
								case 11: // Shortcut-Paste
									macroData[numData++] = 0xE0; // Left Ctrl
									macroData[numData++] = 0x19; // V
									macroData[numData++] = 0x19; // V
									macroData[numData++] = 0xE0; // Left Ctrl
                                    break;
								case 12: // Shortcut-Undo
									macroData[numData++] = 0xE0; // Left Ctrl
									macroData[numData++] = 0x1D; // Z
									macroData[numData++] = 0x1D; // Z
									macroData[numData++] = 0xE0; // Left Ctrl
                                    break;
								case 13: // Shortcut-Redo
									macroData[numData++] = 0xE0; // Left Ctrl
									macroData[numData++] = 0x1C; // Y
									macroData[numData++] = 0x1C; // Y
									macroData[numData++] = 0xE0; // Left Ctrl
                                    break;

								case 14: // Shortcut-Lock
									macroData[numData++] = 0xE3; // Left GUI
									macroData[numData++] = 0x0F; // L
									macroData[numData++] = 0x0F; // L
									macroData[numData++] = 0xE3; // Left GUI
                                    break;

							}
						}
						else if (cur.ProgramMode == (byte)SingleKey.Mode.MODE_MACRO) // Macro
						{
                            
                            // Macro codes are copied in list order; delays are written as two
                            // bytes.
                            foreach (var keycode in cur._keyCodeList)
                            {
                                // A delay entry (Mode 0x01) takes two bytes, the 0xED marker and
                                // then its value; any other entry takes one. An entry that would
                                // fill the 256-byte buffer past 255 bytes, the most the byte
                                // counter holds, ends the list.
                                int needed = keycode.Mode == 0x01 ? 2 : 1;
                                if (numData + needed > macroData.Length - 1)
                                {
                                    // Invoke runs the message box on the UI thread and waits until
                                    // it is closed before this worker stops reading the list.
                                    Dispatcher.Invoke(() => QModernMessageBox.Show(Properties.Resources.Msg_TooManyCodes, "Macro Update", QModernMessageBox.QModernMessageBoxButtons.OK, ModernMessageboxIcons.Warning, true));
                                    break;
                                }
                                if(keycode.Mode == 0x01)
                                {
                                    macroData[numData++] = 0xED;
                                    
                                }
                                macroData[numData++] = (Byte)keycode.HidCode;
                                // Past Constants.CodeLimit bytes a warning is shown for each
                                // further code, but the code stays in the packet.
                                if(numData > Constants.CodeLimit)
                                {
                                    Dispatcher.Invoke(() => QModernMessageBox.Show(Properties.Resources.Msg_TooManyCodes, "Macro Update", QModernMessageBox.QModernMessageBoxButtons.OK, ModernMessageboxIcons.Warning, true));
                                }
                            }

						}

                        // numData is the packet length, including the index byte.
                        ret = hidUtility.writeMacro(macroData, numData); 
						// A failed write reports the key's index and ends the worker. Keys after
						// it are not written, and since progress stays below 100, no success
						// message appears.
						if (ret != 0)
						{
                            string message = string.Format("worker_DoUpdateMacro returns error: {0}", cur.Index);
                            worker.ReportProgress(0, message);
                            return;
						}
                        worker.ReportProgress((++k * 100 / keyboardModel.TotalKeys));
                    }
                        
				}
                else
                {
                    // The string in UserState turns this into a warning in the progress handler.
                    worker.ReportProgress(0, "Keyboard is not connected.");
                    return;
                }
		 
            
        }
        /// <summary>
        /// Runs on the UI thread. A string in UserState is an error to show; otherwise reaching 100
        /// percent means every key was processed.
        /// </summary>
        void worker_UpdateMacroProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            this.progressBar1.Value = e.ProgressPercentage;
            if(e.UserState is string)
            {
                QModernMessageBox.Show((string)e.UserState, "Macro Update", QModernMessageBox.QModernMessageBoxButtons.OK, ModernMessageboxIcons.Warning, true);

            }
            else
            {
                if (this.progressBar1.Value == 100)
                {
                    QModernMessageBox.Show(Properties.Resources.Msg_Update_Success, "Macro Update", QModernMessageBox.QModernMessageBoxButtons.OK, ModernMessageboxIcons.Done, true);
                }
            }
        }
        /// <summary>
        /// Background worker for updateLED in option 7. It sends each key's customized colour, then
        /// asks the device to save the colours. Keys without an LED, and keys holding NO_Color,
        /// send nothing.
        /// </summary>
        void worker_DoUpdateCustomizedColors(object sender, DoWorkEventArgs e)
        {
            HidUtility hidUtility = new HidUtility(Vid, Pid);
            int ret = 0;
            BackgroundWorker worker = sender as BackgroundWorker;
            if (hidUtility.Init() == 0)
            {
                int k = 0;
                foreach (SingleKey cur in keyboardModel.Keys)
                {
                    // Dividing by TotalKeys + 1 keeps the loop below 100: with 104 keys, the last
                    // one gives 104*100/105 = 99. Only a successful saveLedColor reports 100,
                    // which triggers the success message.
                    worker.ReportProgress((++k * 100 / (keyboardModel.TotalKeys + 1)));
                    if (cur.ButtonShape != 0xFF && cur.ButtonShape != Constants.NO_LED) // Interval, NA, Default
                    {
                        System.Drawing.Color c = cur.LedCustomizedColor;
                        // Keys holding NO_Color are left as the device has them.
                        if (c.ToArgb() == Constants.NO_Color.ToArgb())
                        {
                            continue;
                        }
                        ret = hidUtility.setLedCustomizedColor(cur.Index, cur.LedCustomizedColor.R, cur.LedCustomizedColor.G, cur.LedCustomizedColor.B);
                        if (ret != 0)
                        {
                            Console.WriteLine("worker_DoUpdateCustomizedColors returns error: {0}", cur.Index);
                            // The first failure ends the loop; its key index goes only to the
                            // console, and the error code is reported below.
                            break;
                        }
                    }

                }
                if(ret != 0)
                {
                    // The code is formatted in hexadecimal, for example 255 appears as FF.
                    string message = string.Format("Set Color Error: {0:X}", ret);
                    worker.ReportProgress(0, message);
                    return;
                    
                }
                // Colours are saved only after every write has succeeded.
                ret = hidUtility.saveLedColor();
                if (ret == 0)
                {
                    worker.ReportProgress(100);
                }
                else
                {
                    string message = string.Format("Save Color Error: {0:X}", ret);
                    worker.ReportProgress(0, message);
                    return;
                    
                }
            }
            else
            {
                worker.ReportProgress(0, "Keyboard is not connected.");
                return;
            }
        }
        /// <summary>
        /// UI-thread side of the colour worker, the same as the macro handler but with the LED
        /// Update title.
        /// </summary>
        void worker_UpdateCustomizedColorsProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            progressBar1.Value = e.ProgressPercentage;
            if (e.UserState is string)
            {
                QModernMessageBox.Show((string)e.UserState, "LED Update", QModernMessageBox.QModernMessageBoxButtons.OK, ModernMessageboxIcons.Warning, true);

            }
            else
            {
                if (progressBar1.Value == 100)
                {
                    QModernMessageBox.Show(Properties.Resources.Msg_Update_Success, "LED Update", QModernMessageBox.QModernMessageBoxButtons.OK, ModernMessageboxIcons.Done, true);
                }
            }
        }
        
        /// <summary>
        /// Loads a settings file into the model only; nothing goes to the device until Update is
        /// pressed. Layout: a 32-byte header, a 765-byte RGB table (3 bytes per key index, so
        /// indexes 0 to 254), then 3-byte records of index, mode and value. A macro record is
        /// followed by a CodeLimit*3 code block. Returns 0 on success, 1 for a missing file, 2 for
        /// too short, 3 for a bad header and 4 for another model.
        /// </summary>
        private int importMainFile(string strOpenFileName)
        {
          
            byte[] coreBuf = new byte[32];
            byte[] rgbBuf = new byte[765];
            byte[] macroKeys = new byte[3];
            // Each macro code takes 3 bytes in the file: the mode, then the 16-bit HidCode high
            // byte first.
            byte[] macroBuf = new byte[Constants.CodeLimit * 3];
            FileInfo fileInfo = new FileInfo(strOpenFileName);
            if (!fileInfo.Exists) { return 1; }
            int sLen = (int)fileInfo.Length;
            // The file must hold at least the header and the colour table, 32 + 765 = 797 bytes.
            if (sLen < coreBuf.Length + rgbBuf.Length)
            {
                QModernMessageBox.Show(Properties.Resources.Msg_InvalidFile, "Import", QModernMessageBox.QModernMessageBoxButtons.OK, ModernMessageboxIcons.Warning, true);
                return 2;
            }
            using (Stream source = File.OpenRead(strOpenFileName))
            {
                
                source.Read(coreBuf, 0, coreBuf.Length);
                

                //HWMode header			
                if (coreBuf[0] != 0x19 || coreBuf[1] != 0x78 || coreBuf[2] != 0x12 || coreBuf[3] != 0x13)
                {
                    QModernMessageBox.Show(Properties.Resources.Msg_InvalidFile, "Import", QModernMessageBox.QModernMessageBoxButtons.OK, ModernMessageboxIcons.Warning, true);
					return 3;
				}


				// Byte 5 is where saveMainFile writes ModelType; only model 1 is accepted.
				if (coreBuf[5] != 1)
				{
                    QModernMessageBox.Show(Properties.Resources.Msg_InvalidModel, "Import", QModernMessageBox.QModernMessageBoxButtons.OK, ModernMessageboxIcons.Warning, true);
                    return 4;
				}
				// Header bytes 13 to 16 hold the LED option, speed, brightness and colour, in the
				// same places saveMainFile writes them.
				keyboardModel.LedOption = coreBuf[13];
				keyboardModel.LedSpeed = coreBuf[14];
				keyboardModel.LedBright = coreBuf[15];
				keyboardModel.LedColor = coreBuf[16];
                source.Read(rgbBuf, 0, rgbBuf.Length);
                
                
                // Every key takes its colour from the table at Index*3, with alpha 255. A key that
                // had no colour gets back whatever RGB was saved for it.
                foreach (var cur in keyboardModel.Keys)
                {
                    System.Drawing.Color c = System.Drawing.Color.FromArgb(255, rgbBuf[cur.Index * 3], rgbBuf[cur.Index * 3 + 1], rgbBuf[cur.Index * 3 + 2]);
                    cur.setLedCustomizedColor(c);
                    
                    
                }


				// Reads records until fewer than 3 bytes remain, so a partial record at the end is
				// ignored.
				while (source.Read(macroKeys, 0, macroKeys.Length) == macroKeys.Length)
				{
					foreach (var cur in keyboardModel.Keys)
					{
						if (cur.Index == macroKeys[0])
						{
                            // A mode beyond the key's ProgramValue slots is dropped before it can
                            // index past the array; the key is left unchanged.
                            if (macroKeys[1] >= cur.ProgramValue.Count())
                            {
                                break;
                            }
							cur.ProgramMode = macroKeys[1];
							// Only the slot for the new mode is updated; the values stored for the
							// key's other modes stay as they were.
							cur.ProgramValue[cur.ProgramMode] = macroKeys[2];
                            
							// Macro
							if (cur.ProgramMode == (byte)SingleKey.Mode.MODE_MACRO)
							{
								int j = 0;
								// A macro record must be followed by a full code block; if the
								// file ends early, this record's codes are not loaded.
								if (source.Read(macroBuf, 0, macroBuf.Length) != macroBuf.Length)
								{
									break;
								}
								// The imported list replaces the key's codes instead of being
								// added to them.
								cur._keyCodeList.Clear();
								while (j < Constants.CodeLimit * 3)
								{
									// A mode byte of 0xFF marks the end of the list, matching the
									// 0xFF padding saveMainFile writes after the last code.
									if (macroBuf[j] == 0xFF) break;

									KeyCode keycode = new KeyCode();
                                    
									// Example: the bytes 01 00 0F give Mode 1 and HidCode 0x000F =
									// 15.
									keycode.Mode = macroBuf[j++];
                                    keycode.HidCode = macroBuf[j++];
                                    keycode.HidCode <<= 8;
                                    keycode.HidCode |= macroBuf[j++];
                                    if(keycode.Mode != 0x01)
                                    {
                                        keycode.Name = _hidConversion.getKeyName(keycode.HidCode);
                                    }
                                    else
                                    {
                                        // A delay's HidCode counts tenths of a second: 15 is shown
                                        // as "1.5" followed by the Second resource text.
                                        keycode.Name = string.Format("{0:F1} {1}", (float)(keycode.HidCode / 10.0) ,Properties.Resources.Second);
                                    }
									cur._keyCodeList.Add(keycode);
								}
							}
							break;
						}
					}

				} //for while
                // The light page shows the imported LED settings only after updatePage; in macro
                // mode it is not in view, and it is not refreshed here.
                if(!keyboardModel.MacroMode)
                {
                    lightOptionPage.updatePage();
                }
                return 0;
            }//using
        }
        /// <summary>
        /// Writes the current model in the layout importMainFile reads. Unused header and colour
        /// bytes are 0xFF, and only non-default keys get records. Always returns 0; a file error
        /// raises an exception to the caller.
        /// </summary>
        private int saveMainFile(string strSaveFileName)
        {
            byte[] coreBuf = Enumerable.Repeat((byte)0xFF, 32).ToArray();
            byte[] macroKeys = new byte[3];
            byte[] macroBuf = Enumerable.Repeat((byte)0xFF, Constants.CodeLimit * 3).ToArray();
            int first = 0;
            coreBuf[0] = 0x19;
            coreBuf[1] = 0x78;
            coreBuf[2] = 0x12;
            coreBuf[3] = 0x13;
            // Bytes 0 to 4 are fixed header values; importMainFile checks bytes 0 to 3 and does
            // not read byte 4.
            coreBuf[4] = 0x01;
            coreBuf[5] = keyboardModel.ModelType;

            coreBuf[13] = (Byte)keyboardModel.LedOption;
            coreBuf[14] = keyboardModel.LedSpeed;
            coreBuf[15] = keyboardModel.LedBright;
            coreBuf[16] = keyboardModel.LedColor;

            // All 255 colour entries start as 0xFF, so indexes with no key keep that filler.
            byte[] rgbBuf = Enumerable.Repeat((byte)0xFF, 765).ToArray();
            foreach (var cur in keyboardModel.Keys)
            {
                rgbBuf[cur.Index * 3 + 0] = cur.LedCustomizedColor.R;
                rgbBuf[cur.Index * 3 + 1] = cur.LedCustomizedColor.G;
                rgbBuf[cur.Index * 3 + 2] = cur.LedCustomizedColor.B;
            }

            using (Stream source = File.Open(strSaveFileName, FileMode.Create))
            {
				source.Write(coreBuf, 0, coreBuf.Length);
				source.Write(rgbBuf, 0, rgbBuf.Length);

                foreach (var cur in keyboardModel.Keys)
                {
                    // Default-mode keys write nothing; on import they keep whatever mode they
                    // already had.
                    if (cur.ProgramMode != (byte)SingleKey.Mode.MODE_DEFAULT)
                    {
                        macroKeys = Enumerable.Repeat((byte)0x00, 3).ToArray();
                        macroKeys[0] = cur.Index;
                        macroKeys[1] = cur.ProgramMode;
                        // Only the value for the key's current mode is saved, cast to one byte.
                        macroKeys[2] = (Byte)cur.ProgramValue[cur.ProgramMode];
                        source.Write(macroKeys, 0, macroKeys.Length);
                        if (cur.ProgramMode == (int)SingleKey.Mode.MODE_MACRO)
                        {
                            first = 0;
                            // The block is refilled with 0xFF for each macro key. Example: two
                            // codes fill bytes 0 to 5, and byte 6 stays 0xFF, which ends the list
                            // on import.
                            macroBuf = Enumerable.Repeat((byte)0xFF, Constants.CodeLimit * 3).ToArray();
                            foreach (var keycode in cur._keyCodeList)
                            {
                                macroBuf[first++] = keycode.Mode;
                                macroBuf[first++] = (byte)(keycode.HidCode >> 8);
                                macroBuf[first++] = (byte)(keycode.HidCode & 0xFF);
                            }
                            // The whole fixed-size block is written whatever the list length, so
                            // every macro record in the file has the same size.
                            source.Write(macroBuf, 0, macroBuf.Length);
                        }
                    }
                }

                
            }//using
            return 0;
        }
        /// <summary>
        /// Makes sure the home folder exists so the dialog can open there, then saves to the chosen
        /// file. Cancelling writes nothing.
        /// </summary>
        private void ButtonExport_Click(object sender, RoutedEventArgs e)
        {

            if (!Directory.Exists(Constants.HomePath))
            {
                Directory.CreateDirectory(Constants.HomePath);
            }
            WinForms.SaveFileDialog fdlg = new WinForms.SaveFileDialog();
            fdlg.InitialDirectory = Constants.HomePath;
            fdlg.Filter = "Setting File (.gk)|*.gk|All Files (*.*)|*.*";
            if (fdlg.ShowDialog() != WinForms.DialogResult.OK)
            {
                return;
            }
            saveMainFile(fdlg.FileName);
            
        }

        /// <summary>
        /// Same folder setup as export. The result of importMainFile is not used here; it shows its
        /// own messages for invalid files.
        /// </summary>
        private void ButtonImport_Click(object sender, RoutedEventArgs e)
        {
            if (!Directory.Exists(Constants.HomePath))
            {
                Directory.CreateDirectory(Constants.HomePath);
            }
            WinForms.OpenFileDialog fdlg = new WinForms.OpenFileDialog();
            fdlg.InitialDirectory = Constants.HomePath;
            fdlg.Filter = "Setting File (.gk)|*.gk|All Files (*.*)|*.*";
            fdlg.Multiselect = false;
            if (fdlg.ShowDialog() != WinForms.DialogResult.OK)
            {
                return;
            }
            importMainFile(fdlg.FileName);
        }

        /// <summary>
        /// Resets the model first, even when no keyboard is attached, then asks the device to load
        /// its factory settings. setDefault is applied only when the device confirms.
        /// </summary>
        private void ButtonDefault_Click(object sender, RoutedEventArgs e)
        {
            
            
            keyboardModel.Restore();
            if(!keyboardModel.MacroMode)
            {
                lightOptionPage.updatePage();
            }
            HidUtility hidUtility = new HidUtility(Vid, Pid);
            if(hidUtility.Init() == 0)
            {
                int ret = hidUtility.loadFactoryDefault();
                if(ret == 0)
                {
                    QModernMessageBox.Show(Properties.Resources.Msg_LoadFactorySuccess, "Settings", QModernMessageBox.QModernMessageBoxButtons.OK, ModernMessageboxIcons.Done, true);
                    keyboardModel.setDefault();
                }
                else
                {
                    QModernMessageBox.Show(Properties.Resources.Msg_LoadFactoryFail, "Settings", QModernMessageBox.QModernMessageBoxButtons.OK, ModernMessageboxIcons.Warning, true);
                }
            }
            else
            {
                QModernMessageBox.Show(Properties.Resources.Msg_No_Keyboard, "Settings", QModernMessageBox.QModernMessageBoxButtons.OK, ModernMessageboxIcons.Warning, true);
            }
        }

        /// <summary>
        /// Sends whichever page is active: macros in macro mode, LED settings otherwise. A running
        /// music effect is stopped, with a notice, before a macro update.
        /// </summary>
        private void ButtonUpdate_Click(object sender, RoutedEventArgs e)
        {
            if (keyboardModel.MacroMode)
            {
                if (keyboardModel.NeedSendMusicCommand)
                {
                    QModernMessageBox.Show(Properties.Resources.Msg_CloseMusic, "LED Music Effect", QModernMessageBox.QModernMessageBoxButtons.OK, ModernMessageboxIcons.Exclamation, true);
                    keyboardModel.NeedSendMusicCommand = false;
                    keyboardModel.stopSoundEffect();
                }
                updateMacro();
            }
            else
            {
                updateLED();
            }
        }

        /// <summary>
        /// Checks for the keyboard and erases its macros on the UI thread, then hands the per-key
        /// writes to a background worker. If the erase fails, the UI stays enabled and nothing else
        /// is sent.
        /// </summary>
        private void updateMacro()
        {
            HidUtility hidUtility = new HidUtility(Vid, Pid);
            if (!(hidUtility.Init() == 0))
            {
                QModernMessageBox.Show(Properties.Resources.Msg_No_Keyboard, "Macro Update", QModernMessageBox.QModernMessageBoxButtons.OK, ModernMessageboxIcons.Warning, true);
                return;
            }
            {
                int ret = hidUtility.eraseMacro();
                if (ret != 0)
                {
                    QModernMessageBox.Show("Fail to erase: " + ret.ToString(), "Macro Update", QModernMessageBox.QModernMessageBoxButtons.OK, ModernMessageboxIcons.Warning, true);

                    return;
                }
                // The UI is locked before the worker starts and unlocked in RunWorkerCompleted,
                // which runs on the UI thread.
                this.enableUI(false);

                BackgroundWorker worker = new BackgroundWorker();

                worker.WorkerReportsProgress = true;
                worker.DoWork += worker_DoUpdateMacro;
                worker.ProgressChanged += worker_UpdateMacroProgressChanged;
                worker.RunWorkerCompleted += delegate (object o, RunWorkerCompletedEventArgs e1)
                {
                    // The UI is enabled again however the worker ended; an error it threw is shown.
                    if (e1.Error != null)
                    {
                        QModernMessageBox.Show(e1.Error.Message, "Macro Update", QModernMessageBox.QModernMessageBoxButtons.OK, ModernMessageboxIcons.Warning, true);
                    }
                    this.enableUI(true);

                };
                worker.RunWorkerAsync();
                 
            }
        }

        /// <summary>
        /// Sends the LED mode, colour, brightness and speed. Option 7 also starts the per-key
        /// colour worker, and option 8 starts the music effect after a successful send.
        /// </summary>
        private void updateLED()
        {
            HidUtility hidUtility = new HidUtility(Vid, Pid);
            int ret = -1;
            if (hidUtility.Init() == 0)
            {
                // Maps the UI option number to the device's mode code. An option missing from the
                // table keeps 6, the same code as option 0.
                byte mode = 6;
                switch (keyboardModel.LedOption)
                {
                    case 0:	// Mode_Light1
                        mode = 6;
                        break;
                    case 1:	// Mode_Light2
                        mode = 0;
                        break;
                    case 2:	// Mode_Light3
                        mode = 4;
                        break;
                    case 3:	// Mode_Light4
                        mode = 1;
                        break;
                    case 4:	// Mode_Light5
                        mode = 2;
                        break;
                    case 5:	// Mode_Light6
                        mode = 3;
                        break;
                    case 6:	// Mode_Light7
                        mode = 5;
                        break;
                    case 7:	// Mode_Light8
                        mode = 0x11;
                        break;
                    case 8:	// Mode_Light9
                        mode = 0x7;
                        break;
                    case 9:	// Mode_Light10
                        mode = 0x20;
                        break;
                    case 10:	// Mode_Light11
                        mode = 0x21;
                        break;
                    case 11:	// Mode_Light12
                        mode = 0x22;
                        break;
                    case 12:	// Mode_Light13
                        mode = 0x23;
                        break;
                    case 13:	// Mode_Light14
                        mode = 0x24;
                        break;
                    case 14:	// Mode_Light15
                        mode = 0x25;
                        break;
                    case 15:	// Mode_Light16
                        mode = 0x26;
                        break;
                    case 16:	// Mode_Light17
                        mode = 0x27;
                        break;
                    case 17:	// Mode_Light18
                        mode = 0x28;
                        break;

                }

                // Any option other than 8 stops a music effect still running from an earlier send.
                if (keyboardModel.LedOption != 8 && keyboardModel.NeedSendMusicCommand)
                {
                    keyboardModel.NeedSendMusicCommand = false;
                    keyboardModel.stopSoundEffect();
                }
                // LedColor is sent one lower, so LedColor 1 goes out as 0.
                ret = hidUtility.setLedMode(mode, (byte)(keyboardModel.LedColor - 1), keyboardModel.LedBright, keyboardModel.LedSpeed);
                if (ret != 0)
                {
                    QModernMessageBox.Show("Fail to update: " + ret.ToString(), "LED Update", QModernMessageBox.QModernMessageBoxButtons.OK, ModernMessageboxIcons.Warning, true);
                    return;
                }
                // For option 7 the success message comes from the worker after the colours are
                // saved, not from this method.
                if (keyboardModel.LedOption != 7)
                {
                    QModernMessageBox.Show(Properties.Resources.Msg_Update_Success, "LED Update", QModernMessageBox.QModernMessageBoxButtons.OK, ModernMessageboxIcons.Done, true);
                }
                else
                {
                    this.enableUI(false);
                    lightOptionPage.enableLocalUI(false);
                    BackgroundWorker worker = new BackgroundWorker();

                    worker.WorkerReportsProgress = true;
                    worker.DoWork += worker_DoUpdateCustomizedColors;
                    worker.ProgressChanged += worker_UpdateCustomizedColorsProgressChanged;
                    // The UI is unlocked only when the worker finished without an error and was
                    // not cancelled.
                    worker.RunWorkerCompleted += delegate (object o, RunWorkerCompletedEventArgs e1)
                    {
                        if (e1.Error == null && !e1.Cancelled)
                        {
                            this.enableUI(true);
                            lightOptionPage.enableLocalUI(true);
                        }

                    };
                    worker.RunWorkerAsync();

                }
            }
            else
            {
                QModernMessageBox.Show(Properties.Resources.Msg_No_Keyboard, "LED Update", QModernMessageBox.QModernMessageBoxButtons.OK, ModernMessageboxIcons.Warning, true);
                return;
            }
            // Reached only after setLedMode succeeded; the music effect starts and its flag makes
            // exit and macro update stop it first.
            if(keyboardModel.LedOption == 8)
            {
                keyboardModel.runSoundEffect();
                keyboardModel.NeedSendMusicCommand = true;
            }
        }

        /// <summary>
        /// Minimizes and then hides the window, so only the tray icon remains; its Open item or a
        /// double-click brings the window back.
        /// </summary>
        private void MinimizeLabel_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if(e.ChangedButton == MouseButton.Left)
            {
                this.WindowState = WindowState.Minimized;
                this.Hide();
            }
        }
    }
}

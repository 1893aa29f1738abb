using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using NAudio.CoreAudioApi;

namespace CalleVan
{
    /// <summary>
    /// LightOptionPage.xaml 的互動邏輯
    /// </summary>
    public partial class LightOptionPage : Page
    {
        /// <summary>
        /// Shared with the caller and used as the DataContext. Every handler reads and writes the
        /// mode, colour, speed and sound settings through it.
        /// </summary>
        private KeyboardModel kbModel;

        public LightOptionPage(KeyboardModel model)
        {
            InitializeComponent();

            kbModel = model;
            this.DataContext = kbModel;


            // LedOption is used directly as the combo position, so the order of the list items
            // must match the option numbers that runEffect tests.
            comboLightOptions.SelectedIndex = kbModel.LedOption;
            // Options 0, 7, 8 and 10 hide the speed, colour and brightness controls. Option 1
            // shows colour and brightness, 3 to 5 show speed and colour, and 2, 6, 9 and 11 to 17
            // show speed only. Any other index leaves visibility as it was. The same table is
            // repeated in comboLightOptions_SelectionChanged, and the two must change together.
            switch (comboLightOptions.SelectedIndex)
            {
                case 0:
                case 7:
                case 8:
                case 10:
                    if (SpeedGrid != null)
                        SpeedGrid.Visibility = Visibility.Hidden;
                    if (ColorGrid != null)
                        ColorGrid.Visibility = Visibility.Hidden;
                    if (BrightnessGrid != null)
                        BrightnessGrid.Visibility = Visibility.Hidden;
                    break;
                case 2:
                case 6:
                case 9:
                case 11:
                case 12:
                case 13:
                case 14:
                case 15:
                case 16:
                case 17:
                    if (ColorGrid != null)
                        ColorGrid.Visibility = Visibility.Hidden;
                    if (SpeedGrid != null)
                        SpeedGrid.Visibility = Visibility.Visible;
                    if (BrightnessGrid != null)
                        BrightnessGrid.Visibility = Visibility.Hidden;
                    break;
                case 1:
                    if (SpeedGrid != null)
                        SpeedGrid.Visibility = Visibility.Hidden;
                    if (ColorGrid != null)
                        ColorGrid.Visibility = Visibility.Visible;
                    if (BrightnessGrid != null)
                        BrightnessGrid.Visibility = Visibility.Visible;
                    break;
                case 3:
                case 4:
                case 5:
                    if (SpeedGrid != null)
                        SpeedGrid.Visibility = Visibility.Visible;
                    if (ColorGrid != null)
                        ColorGrid.Visibility = Visibility.Visible;
                    if (BrightnessGrid != null)
                        BrightnessGrid.Visibility = Visibility.Hidden;
                    break;
            }
            
            // Sound card choices appear only for option 8, the music mode, where they are filled
            // from the active output devices.
            if( comboLightOptions.SelectedIndex != 8) {
                soundCard5.Visibility = soundCard1.Visibility = soundCard2.Visibility = soundCard3.Visibility = soundCard4.Visibility = Visibility.Hidden;
            }else {
                assignSoundCards();
            }
        }

        void comboLightOptions_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // In macro mode a selection change is ignored: the grids, the sound card list and the
            // preview all stay as they were.
            if (kbModel.MacroMode)
                return;

            switch (comboLightOptions.SelectedIndex)
            {
                case 0:
                case 7:
                case 8:
                case 10:
                    if (SpeedGrid != null)
                        SpeedGrid.Visibility = Visibility.Hidden;
                    if (ColorGrid != null)
                        ColorGrid.Visibility = Visibility.Hidden;
                    if (BrightnessGrid != null)
                        BrightnessGrid.Visibility = Visibility.Hidden;
                    break;
                case 2:
                case 6:
                case 9:
                case 11:
                case 12:
                case 13:
                case 14:
                case 15:
                case 16:
                case 17:
                    if (ColorGrid != null)
                        ColorGrid.Visibility = Visibility.Hidden;
                    if (SpeedGrid != null)
                        SpeedGrid.Visibility = Visibility.Visible;
                    if (BrightnessGrid != null)
                        BrightnessGrid.Visibility = Visibility.Hidden;
                    break;
                case 1:
                    if (SpeedGrid != null)
                        SpeedGrid.Visibility = Visibility.Hidden;
                    if (ColorGrid != null)
                        ColorGrid.Visibility = Visibility.Visible;
                    if (BrightnessGrid != null)
                        BrightnessGrid.Visibility = Visibility.Visible;
                    break;
                case 3:
                case 4:
                case 5:
                    if (SpeedGrid != null)
                        SpeedGrid.Visibility = Visibility.Visible;
                    if (ColorGrid != null)
                        ColorGrid.Visibility = Visibility.Visible;
                    if (BrightnessGrid != null)
                        BrightnessGrid.Visibility = Visibility.Hidden;
                    break;
            }

            // This reads kbModel.LedOption rather than the combo index, so leaving music mode is
            // seen only once the model already holds the new option. The sound effect is stopped
            // only when NeedSendMusicCommand is false; otherwise only the flag is cleared.
            if ((kbModel.LedOption != 8) && (kbModel.NeedShowMusicEffect))
            {
                kbModel.NeedShowMusicEffect = false;
                if(!kbModel.NeedSendMusicCommand)
                    kbModel.stopSoundEffect();
            }

            if (comboLightOptions.SelectedIndex != 8)
            {
                soundCard5.Visibility = soundCard1.Visibility = soundCard2.Visibility = soundCard3.Visibility = soundCard4.Visibility = Visibility.Hidden;
            }
            else
            {
                assignSoundCards();
            }
            runEffect();
        }

        /// <summary>
        /// Switches the speed, colour and brightness inputs together. The mode list and the sound
        /// card buttons are not affected.
        /// </summary>
        public void enableLocalUI(bool enable)
        {
            BrightnessSlider.IsEnabled = radioButtonSlow.IsEnabled = radioButtonMiddle.IsEnabled = radioButtonFast.IsEnabled = labelColor1.IsEnabled = labelColor2.IsEnabled = labelColor3.IsEnabled = labelColor4.IsEnabled = labelColor5.IsEnabled = labelColor6.IsEnabled = labelColor7.IsEnabled = enable;
        }
        /// <summary>
        /// Colours 1 to 7 match labelColor1 to labelColor7. The chosen label gets a border of 3 and
        /// the rest get none, the same marking updatePage restores from LedColor.
        /// </summary>
        private void labelColor1_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            kbModel.LedColor = 1;
            labelColor1.BorderThickness = new Thickness(3);
            labelColor2.BorderThickness = labelColor3.BorderThickness = labelColor4.BorderThickness = labelColor5.BorderThickness = labelColor6.BorderThickness = labelColor7.BorderThickness = new Thickness(0);
            runEffect();
        }

        private void labelColor2_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            kbModel.LedColor = 2;
            labelColor2.BorderThickness = new Thickness(3);
            labelColor1.BorderThickness = labelColor3.BorderThickness = labelColor4.BorderThickness = labelColor5.BorderThickness = labelColor6.BorderThickness = labelColor7.BorderThickness = new Thickness(0);
            runEffect();
        }

        private void labelColor3_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            kbModel.LedColor = 3;
            labelColor3.BorderThickness = new Thickness(3);
            labelColor1.BorderThickness = labelColor2.BorderThickness = labelColor4.BorderThickness = labelColor5.BorderThickness = labelColor6.BorderThickness = labelColor7.BorderThickness = new Thickness(0);
            runEffect();
        }

        private void labelColor4_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            kbModel.LedColor = 4;
            labelColor4.BorderThickness = new Thickness(3);
            labelColor1.BorderThickness = labelColor2.BorderThickness = labelColor3.BorderThickness = labelColor5.BorderThickness = labelColor6.BorderThickness = labelColor7.BorderThickness = new Thickness(0);
            runEffect();
        }

        private void labelColor5_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            kbModel.LedColor = 5;
            labelColor5.BorderThickness = new Thickness(3);
            labelColor1.BorderThickness = labelColor2.BorderThickness = labelColor3.BorderThickness = labelColor4.BorderThickness = labelColor6.BorderThickness = labelColor7.BorderThickness = new Thickness(0);
            runEffect();
        }

        private void labelColor6_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            kbModel.LedColor = 6;
            labelColor6.BorderThickness = new Thickness(3);
            labelColor1.BorderThickness = labelColor2.BorderThickness = labelColor3.BorderThickness = labelColor4.BorderThickness = labelColor5.BorderThickness = labelColor7.BorderThickness = new Thickness(0);
            runEffect();
        }

        private void labelColor7_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            kbModel.LedColor = 7;
            labelColor7.BorderThickness = new Thickness(3);
            labelColor1.BorderThickness = labelColor2.BorderThickness = labelColor3.BorderThickness = labelColor4.BorderThickness = labelColor5.BorderThickness = labelColor6.BorderThickness = new Thickness(0);
            runEffect();
        }

        /// <summary>
        /// Only reruns the preview. In macro mode a brightness change leaves the lights alone.
        /// </summary>
        void Slider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (kbModel.MacroMode)
                return;

            runEffect();
        }

        /// <summary>
        /// With ShowVisualEffect off, the preview shows only the custom pattern for option 7 and
        /// turns everything off otherwise. EffectStatus is left unchanged in that case.
        /// </summary>
        private void runEffect()
        {
            if (!kbModel.ShowVisualEffect)
            {
                if (kbModel.LedOption == 7)
                    kbModel.runCustomizedEffect();
                else
                    kbModel.runAllOffEffect();

                return;
            }

            // This is set before any mode branch, so options with no branch below (9 to 17) still
            // get EffectStatus 1 but start nothing.
            kbModel.EffectStatus = 1;

            if (kbModel.LedOption == 1)
            {
                kbModel.runAllOnEffect();
                return;
            } 
            if (kbModel.LedOption == 2)
            {
                // Only breathing (2) and single click (3) are given the speed.
                kbModel.runBreathingEffect( kbModel.LedSpeed);
                return;
            }
            if (kbModel.LedOption == 0)
            {
                kbModel.runAllOffEffect();
                return;
            }
            if (kbModel.LedOption == 7)
            {
                
                kbModel.runCustomizedEffect();
                return;
            }
            if (kbModel.LedOption == 4)
            {
                kbModel.runLaserEffect();
                return;
            }
            
            if (kbModel.LedOption == 3)
            {
                kbModel.runSingleClickEffect(kbModel.LedSpeed);
                return;
            }

            if (kbModel.LedOption == 5)
            {
                kbModel.runExplosionEffect();
                return;
            }
            if (kbModel.LedOption == 6)
            {
                kbModel.runRainbowEffect();
                return;
            }
            // The flag keeps repeated calls in music mode from starting the sound effect again. It
            // is cleared when the mode changes away or the page unloads.
            if ((kbModel.LedOption == 8) && (!kbModel.NeedShowMusicEffect))
            {
                kbModel.NeedShowMusicEffect = true;

                kbModel.runSoundEffect();
                return;
            }
        }

                /// <summary>
                /// Pushes the model values into the controls. Each assignment can raise the slider,
                /// radio button or combo handler, which may run the preview before the mode is
                /// restored. The final runEffect runs it once more with every value in place, and
                /// also covers the case where no value changed.
                /// </summary>
                public void updatePage()
        {
            BrightnessSlider.Value = kbModel.LedBright;
            // A LedColor outside 1 to 7 leaves every border as it was.
            switch (kbModel.LedColor)
            {
                case 1:
                    labelColor1.BorderThickness = new Thickness(3);
                    labelColor2.BorderThickness = labelColor3.BorderThickness = labelColor4.BorderThickness = labelColor5.BorderThickness = labelColor6.BorderThickness = labelColor7.BorderThickness = new Thickness(0);
                    break;
                case 2:
                    labelColor2.BorderThickness = new Thickness(3);
                    labelColor1.BorderThickness = labelColor3.BorderThickness = labelColor4.BorderThickness = labelColor5.BorderThickness = labelColor6.BorderThickness = labelColor7.BorderThickness = new Thickness(0);
                    break;
                case 3:
                    labelColor3.BorderThickness = new Thickness(3);
                    labelColor1.BorderThickness = labelColor2.BorderThickness = labelColor4.BorderThickness = labelColor5.BorderThickness = labelColor6.BorderThickness = labelColor7.BorderThickness = new Thickness(0);
                    break;
                case 4:
                    labelColor4.BorderThickness = new Thickness(3);
                    labelColor1.BorderThickness = labelColor2.BorderThickness = labelColor3.BorderThickness = labelColor5.BorderThickness = labelColor6.BorderThickness = labelColor7.BorderThickness = new Thickness(0);
                    break;
                case 5:
                    labelColor5.BorderThickness = new Thickness(3);
                    labelColor1.BorderThickness = labelColor2.BorderThickness = labelColor3.BorderThickness = labelColor4.BorderThickness = labelColor6.BorderThickness = labelColor7.BorderThickness = new Thickness(0);
                    break;
                case 6:
                    labelColor6.BorderThickness = new Thickness(3);
                    labelColor1.BorderThickness = labelColor2.BorderThickness = labelColor3.BorderThickness = labelColor4.BorderThickness = labelColor5.BorderThickness = labelColor7.BorderThickness = new Thickness(0);
                    break;
                case 7:
                    labelColor7.BorderThickness = new Thickness(3);
                    labelColor1.BorderThickness = labelColor2.BorderThickness = labelColor3.BorderThickness = labelColor4.BorderThickness = labelColor5.BorderThickness = labelColor6.BorderThickness = new Thickness(0);
                    break;
            }

            // Speeds 0, 1 and 2 map to slow, middle and fast; any other value leaves the buttons
            // untouched.
            switch (kbModel.LedSpeed)
            {
                case 0:
                    radioButtonSlow.IsChecked = true;
                    radioButtonMiddle.IsChecked = radioButtonFast.IsChecked = false;
                    break;
                case 1:
                    radioButtonMiddle.IsChecked = true;
                    radioButtonSlow.IsChecked = radioButtonFast.IsChecked = false;
                    break;
                case 2:
                    radioButtonFast.IsChecked = true;
                    radioButtonSlow.IsChecked = radioButtonMiddle.IsChecked = false;
                    break;
            }

            comboLightOptions.SelectedIndex = kbModel.LedOption;
            runEffect();
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            updatePage();
        }

        /// <summary>
        /// Music playback is handled first, under the same NeedSendMusicCommand rule as a mode
        /// change. Every other effect is stopped after that.
        /// </summary>
        private void Page_Unloaded(object sender, RoutedEventArgs e)
        {

            if (kbModel.NeedShowMusicEffect)
            {
                kbModel.NeedShowMusicEffect = false;
                if(!kbModel.NeedSendMusicCommand)
                    kbModel.stopSoundEffect();
            }

            kbModel.stopAllEffect();
        }

        /// <summary>
        /// Writes 0, 1 or 2, the speed values that updatePage maps back to these buttons, and
        /// reruns the preview.
        /// </summary>
        private void radioButtonSpeedSlow_Checked(object sender, RoutedEventArgs e)
        {
            kbModel._LedSpeed = 0;
            runEffect();
        }

        private void radioButtonSpeedMiddle_Checked(object sender, RoutedEventArgs e)
        {
            kbModel._LedSpeed = 1;
            runEffect();
        }

        private void radioButtonSpeedFast_Checked(object sender, RoutedEventArgs e)
        {
            kbModel._LedSpeed = 2;
            runEffect();
        }

        /// <summary>
        /// Shows at most five active output devices, in enumeration order. Devices beyond the fifth
        /// are counted but get no button.
        /// </summary>
        public void assignSoundCards()
        {
        
            int n = 0;
            // Hidden first so that buttons left from an earlier call with more devices disappear.
            // Their old text and check state remain.
            soundCard5.Visibility =  soundCard1.Visibility = soundCard2.Visibility = soundCard3.Visibility = soundCard4.Visibility = Visibility.Hidden;

            var enumerator = new MMDeviceEnumerator();
            // The default console output device, used only to preselect its button.
            MMDevice defaultDevice = enumerator.GetDefaultAudioEndpoint(
                   NAudio.CoreAudioApi.DataFlow.Render,
                   NAudio.CoreAudioApi.Role.Console);

            foreach (var endPoint in enumerator.EnumerateAudioEndPoints(
                                                                NAudio.CoreAudioApi.DataFlow.Render,
                                                                NAudio.CoreAudioApi.DeviceState.Active))
            {
                if( n == 0)
                {
                    soundCard1.Content = endPoint.FriendlyName;
                    soundCard1.Visibility = Visibility.Visible;
                    // Matching is by friendly name, so several devices sharing one name all count
                    // as the default. The five buttons share one panel, so only the last one
                    // checked stays selected. Each check raises soundCard_Checked, which stores
                    // the name in the model.
                    if (defaultDevice.FriendlyName == endPoint.FriendlyName)
                    {
                        soundCard1.IsChecked = true;
                    }
                }
                else if (n == 1)
                {
                    soundCard2.Content = endPoint.FriendlyName;
                    soundCard2.Visibility = Visibility.Visible;
                    if (defaultDevice.FriendlyName == endPoint.FriendlyName)
                    {
                        soundCard2.IsChecked = true;
                    }
                }
                else if (n == 2)
                {
                    soundCard3.Content = endPoint.FriendlyName;
                    soundCard3.Visibility = Visibility.Visible;
                    if (defaultDevice.FriendlyName == endPoint.FriendlyName)
                    {
                        soundCard3.IsChecked = true;
                    }
                }
                else if ( n == 3)
                {
                    soundCard4.Content = endPoint.FriendlyName;
                    soundCard4.Visibility = Visibility.Visible;
                    if (defaultDevice.FriendlyName == endPoint.FriendlyName)
                    {
                        soundCard4.IsChecked = true;
                    }
                }
                else if (n == 4)
                {
                    soundCard5.Content = endPoint.FriendlyName;
                    soundCard5.Visibility = Visibility.Visible;
                    if (defaultDevice.FriendlyName == endPoint.FriendlyName)
                    {
                        soundCard5.IsChecked = true;
                    }
                }

                n++;
                endPoint.Dispose();
            }
            defaultDevice.Dispose();
            enumerator.Dispose();

        }

        private void soundCard_Checked(object sender, RoutedEventArgs e)
        {
            // The name is cleared first and set again only from a checked button. SoundCardName
            // therefore ends up holding the text of the button just checked.
            kbModel.SoundCardName = "";
            var radioButton = sender as RadioButton;
            if ((radioButton != null) && (radioButton.IsChecked == true))
            {
                Console.WriteLine("Changed: " + radioButton.Content);
                kbModel.SoundCardName = radioButton.Content.ToString();
            }
        }
    }
}

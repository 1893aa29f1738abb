/*
 * Models a 108-key keyboard with two key profiles and drives an on-screen preview of its lighting
 * effects, plus a sound-reactive mode that also sends levels to the device. The constructor builds
 * one key list per profile from a fixed layout, derives each key's row and column, counts keys per
 * row, then finds the effect centre keys and builds the rainbow palette; these steps rely on that
 * order. Effects have a "run" method that resets every key's colour and effect state, and a
 * "continue" method that advances one frame. The laser and explosion frames share one row-sweep
 * routine, and both work on the index ranges that KeysPerRow gives each row. In sound mode, a
 * SoundCapture feeds FFT results to a handler that lights preview rows and can throttle level
 * packets to the device over HID.
 */
using System;
using System.Linq;
using System.Drawing;
using System.Windows;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace CalleVan
{
    public class KeyboardModel : INotifyPropertyChanged
    {
        /// <summary>
        /// The constructor tests ModelType against 1 and then sets Pid to the value it already
        /// holds. Pid is the second argument of the HidUtility that FftCalculated builds for each
        /// music packet.
        /// </summary>
        public byte ModelType = 1;
        public int Pid = 36994;

        /// <summary>
        /// SoundCardName is the card to capture from. BeingCapturedSoundCardName records the card a
        /// capture was last started on. runSoundEffect compares the two to decide whether a running
        /// capture must be stopped first.
        /// </summary>
        public string SoundCardName = "";
        public string BeingCapturedSoundCardName = "";

        /// <summary>
        /// Sizes KeysPerRow and bounds the row loops in continueExplosionEffect and FftCalculated.
        /// The six-slot explosion arrays below and the six FFT bands also assume exactly six rows.
        /// </summary>
        public const int TotalRows = 6;
        /// <summary>
        /// The constructor sets this to 108 before CreateKeys runs. CreateKeys allocates this many
        /// keys but fills only slots 0 to 107, so a smaller value makes it throw on indexing.
        /// </summary>
        public int TotalKeys { get; set; }
        /// <summary>
        /// FftCalculated sends music bytes over HID only while this is true; otherwise it just
        /// logs.
        /// </summary>
        public bool NeedSendMusicCommand { get; set; }
        public bool NeedShowMusicEffect { get; set; }
        /// <summary>
        /// The constructor sets this to 0 and stopAllEffect sets it to -1.
        /// </summary>
        public int EffectStatus { get; set; }
        public int getTotalRows()
        {
            return TotalRows;
        }

        /// <summary>
        /// While true, FftCalculated paints each row's share of lit keys onto the on-screen keys.
        /// While false, it only computes levels and may still send them.
        /// </summary>
        public bool ShowVisualEffect;
        /// <summary>
        /// The laser sweeps the row of the key whose legend is LaserCenterLegend.
        /// findLaserExplosionIndices stores that key's list position and Row here. LaserCenterRow
        /// stays -1 until that key is found.
        /// </summary>
        private int LaserCenterArrayIndex;
        private string LaserCenterLegend = "O";
        private int LaserCenterRow = -1;
        /// <summary>
        /// Step count of the running laser sweep: 0 lights the centre, and each later step moves
        /// the lit pair one key outward. runLaserEffect resets it, and continueLaserEffect() resets
        /// it after a sweep ends.
        /// </summary>
        private int LaserOffset;
        /// <summary>
        /// Set when a capture is started and cleared by stopSoundEffect. runSoundEffect starts a
        /// new SoundCapture only while it is false.
        /// </summary>
        private bool IsCapturing;
        private int ExplosionOffset;

        /// <summary>
        /// Per row of the explosion: the centre key's legend, that key's position in Keys, and the
        /// row's current sweep step. A negative step delays that row: the sweep routine returns
        /// true without painting while the step is below zero.
        /// </summary>
        private string[] ExplosionCenterLegend = new string[6];
        private int[] ExplosionCenterLegendIndex = new int[6];
        private int[] ExplosionCenterLegendOffset = new int[6];

        /// <summary>
        /// One colour per column, built by findRainbowRgb. RainbowOffset rotates which palette
        /// entry each column receives on each frame.
        /// </summary>
        private System.Drawing.Color[] RainbowRGB;
        private int RainbowOffset;
       
        public int SingleClickIndex = 0;

        SoundCapture soundCapture;

        /// <summary>
        /// Number of rainbow columns: one more than the highest Column that AssignColumnNumber
        /// assigns.
        /// </summary>
        private int TotalColumns;

        /// <summary>
        /// Time of the last HID music send, in milliseconds derived from DateTime ticks. It starts
        /// at 0, so the first send is not delayed by the 100 ms throttle.
        /// </summary>
        public long _lastCmdTime_ms;

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raised only for "CurrentProfile" (on an actual change) and for "Keys" (when the Keys
        /// setter runs).
        /// </summary>
        protected void OnPropertyChanged(String propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        public byte _CurrentProfile;
        /// <summary>
        /// Keys uses this value minus one as an index into KeysArray. With the two profiles the
        /// constructor creates, only 1 and 2 are valid; 0 or 3 makes Keys throw. Changing it raises
        /// "CurrentProfile" but not "Keys", although Keys then returns the other profile's list.
        /// </summary>
        public byte CurrentProfile
        {
            get
            {
                return _CurrentProfile;
            }
            set
            {
                if (_CurrentProfile != value)
                {
                    _CurrentProfile = value;
                    OnPropertyChanged("CurrentProfile");
                }
            }
        }

        public bool MacroMode { get; set; }
        public int LedOption { get; set; }

        public byte _LedSpeed;
        /// <summary>
        /// Plain wrapper over the public _LedSpeed field, with no change notification. The
        /// constructor, setDefault and Restore set it to 1. The three Speed properties below read
        /// it as 0, 1 or 2.
        /// </summary>
        public byte LedSpeed
        {
            get 
            {
                return _LedSpeed;
            }
            set
            {
                _LedSpeed = value;
            }
        }

        /// <summary>
        /// Each Speed property is true only when LedSpeed holds its value. Each setter ignores the
        /// bool it is given: assigning either true or false selects that speed.
        /// </summary>
        public bool SpeedLow
        {
            get { return LedSpeed.Equals((byte)0); }
            set { LedSpeed = 0; }
        }
        public bool SpeedMiddle
        {
            get { return LedSpeed.Equals((byte)1); }
            set { LedSpeed = 1; }
        }
        public bool SpeedFast
        {
            get { return LedSpeed.Equals((byte)2); }
            set { LedSpeed = 2; }
        }

        /// <summary>
        /// Passed as brightness and colour to Constants.GetBuiltinColor by runAllOnEffect. The
        /// laser, explosion and single-click effects pass a fixed brightness of 7 together with
        /// LedColor.
        /// </summary>
        public byte LedBright { get; set; }
        public byte LedColor { get; set; }

        /// <summary>
        /// runSoundEffect clears this, and FftCalculated sets it at the end of every FFT callback.
        /// A reader can use it to tell whether new music colours have arrived since the effect
        /// started.
        /// </summary>
        public bool MusicUpdateLed { get; set; }

        /// <summary>
        /// One key list per profile. The constructor adds two, at positions 0 and 1, which Keys
        /// reaches through CurrentProfile 1 and 2.
        /// </summary>
        private ObservableCollection<ObservableCollection<SingleKey>> KeysArray;

        /// <summary>
        /// Always the current profile's list. Effect methods and FftCalculated index it by list
        /// position, so they depend on the row-ordered layout that CreateKeys builds.
        /// </summary>
        public ObservableCollection<SingleKey> Keys
        {
            get
            {
                return KeysArray[this._CurrentProfile - 1];
            }
            set
            {
                // Replaces the whole list for the current profile only. The new list must keep the
                // same row order and length, because KeysPerRow and the stored centre indices were
                // computed from the old one.
                KeysArray[_CurrentProfile - 1] = value;
                OnPropertyChanged("Keys");
            }
        }

        /// <summary>
        /// Numbers rows by watching PosY change while walking the list in order, so keys must be
        /// grouped row by row. Starting at row -1 with PosY 0, the first key (PosY 43) opens row 0.
        /// PosY 169, 257, 343, 429 and 515 then give rows 1 to 5. A PosY that reappears after
        /// another one counts as a new row, not as a return to the old row.
        /// </summary>
        private void AssignRowNumber(ObservableCollection<SingleKey> keys)
        {
            int currentRow = -1;
            int currentPosY = 0;
            foreach (SingleKey key in keys)
            {
                if (key.PosY != currentPosY)
                {
                    currentRow++;
                    currentPosY = key.PosY;
                }
                key.Row = currentRow;
            }
        }

        /// <summary>
        /// Maps each legend to a column index from 0 to 21 through a fixed table. Keys stacked
        /// roughly above one another across rows share a column, so the rainbow colours vertical
        /// bands. A legend missing from the table keeps whatever Column its key already had. The
        /// loop also records the highest column it sees.
        /// </summary>
        private void AssignColumnNumber(ObservableCollection<SingleKey> keys)
        {
            TotalColumns = 0;
            foreach (SingleKey key in keys)
            {
                // Column 0 holds the left edge of every row: Esc, the backquote key, TAB,
                // CapsLock, LShift and LCtrl.
                if (key.Legend.Equals("Esc") ||
                    key.Legend.Equals("`") ||
                    key.Legend.Equals("TAB") ||
                    key.Legend.Equals("CapsLock") ||
                    key.Legend.Equals("LShift") ||
                    key.Legend.Equals("LCtrl"))
                {
                    key.Column = 0;
                }
                else if (key.Legend.Equals("1") ||
                    key.Legend.Equals("Q") ||
                    key.Legend.Equals("LWin"))
                {
                    key.Column = 1;
                }
                else if (key.Legend.Equals("F1") ||
                    key.Legend.Equals("2") ||
                    key.Legend.Equals("W") ||
                    key.Legend.Equals("A") ||
                    key.Legend.Equals("Z") ||
                    key.Legend.Equals("LAlt"))
                {
                    key.Column = 2;
                }
                else if (key.Legend.Equals("F2") ||
                    key.Legend.Equals("3") ||
                    key.Legend.Equals("E") ||
                    key.Legend.Equals("S") ||
                    key.Legend.Equals("X"))
                {
                    key.Column = 3;
                }
                else if (key.Legend.Equals("F3") ||
                    key.Legend.Equals("4") ||
                    key.Legend.Equals("R") ||
                    key.Legend.Equals("D") ||
                    key.Legend.Equals("C"))
                {
                    key.Column = 4;
                }
                else if (key.Legend.Equals("F4") ||
                    key.Legend.Equals("5") ||
                    key.Legend.Equals("T") ||
                    key.Legend.Equals("F") ||
                    key.Legend.Equals("V"))
                {
                    key.Column = 5;
                }
                else if (key.Legend.Equals("6") ||
                    key.Legend.Equals("Y") ||
                    key.Legend.Equals("G") ||
                    key.Legend.Equals("B") ||
                    key.Legend.Equals("<Space>"))
                {
                    // The wide space bar is given the single column 6, so it takes one rainbow
                    // colour.
                    key.Column = 6;
                }
                else if (key.Legend.Equals("F5") ||
                    key.Legend.Equals("7") ||
                    key.Legend.Equals("U") ||
                    key.Legend.Equals("H") ||
                    key.Legend.Equals("N"))
                {
                    key.Column = 7;
                }
                else if (key.Legend.Equals("F6") ||
                    key.Legend.Equals("8") ||
                    key.Legend.Equals("I") ||
                    key.Legend.Equals("J") ||
                    key.Legend.Equals("M"))
                {
                    key.Column = 8;
                }
                else if (key.Legend.Equals("F7") ||
                    key.Legend.Equals("9") ||
                    key.Legend.Equals("O") ||
                    key.Legend.Equals("K") ||
                    key.Legend.Equals(","))
                {
                    key.Column = 9;
                }
                else if (key.Legend.Equals("F8") ||
                    key.Legend.Equals("0") ||
                    key.Legend.Equals("P") ||
                    key.Legend.Equals("L") ||
                    key.Legend.Equals(".") ||
                    key.Legend.Equals("RAlt"))
                {
                    key.Column = 10;
                }
                else if (key.Legend.Equals("F9") ||
                    key.Legend.Equals("-") ||
                    key.Legend.Equals("[") ||
                    key.Legend.Equals(";") ||
                    key.Legend.Equals("/") ||
                    key.Legend.Equals("RWin"))
                {
                    key.Column = 11;
                }
                else if (key.Legend.Equals("F10") ||
                    key.Legend.Equals("=") ||
                    key.Legend.Equals("]") ||
                    key.Legend.Equals("'") ||
                    key.Legend.Equals("Fn"))
                {
                    key.Column = 12;
                }
                else if (key.Legend.Equals("F11"))
                {
                    // F11 is the only key in column 13, so that rainbow band lights just one key.
                    key.Column = 13;
                }
                else if (key.Legend.Equals("F12") ||
                    key.Legend.Equals("Backspace") ||
                    key.Legend.Equals("\\") ||
                    key.Legend.Equals("Enter") ||
                    key.Legend.Equals("RShift") ||
                    key.Legend.Equals("RCtrl"))
                {
                    key.Column = 14;
                }
                else if (key.Legend.Equals("PrtSc") ||
                    key.Legend.Equals("Ins") ||
                    key.Legend.Equals("Del") ||
                    key.Legend.Equals("←"))
                {
                    key.Column = 15;
                }
                else if (key.Legend.Equals("Scroll") ||
                    key.Legend.Equals("Home") ||
                    key.Legend.Equals("End") ||
                    key.Legend.Equals("↑") ||
                    key.Legend.Equals("↓"))
                {
                    key.Column = 16;
                }
                else if (key.Legend.Equals("Pause") ||
                    key.Legend.Equals("PgUp") ||
                    key.Legend.Equals("PgDn") ||
                    key.Legend.Equals("→"))
                {
                    key.Column = 17;
                }
                else if (key.Legend.Equals("Cal") ||
                    key.Legend.Equals("Num") ||
                    key.Legend.Equals("Num 7") ||
                    key.Legend.Equals("Num 4") ||
                    key.Legend.Equals("Num 1") ||
                    key.Legend.Equals("Num 0"))
                {
                    key.Column = 18;
                }
                else if (key.Legend.Equals("Mute") ||
                    key.Legend.Equals("Num /") ||
                    key.Legend.Equals("Num 8") ||
                    key.Legend.Equals("Num 5") ||
                    key.Legend.Equals("Num 2"))
                {
                    key.Column = 19;
                }
                else if (key.Legend.Equals("VolDn") ||
                    key.Legend.Equals("Num *") ||
                    key.Legend.Equals("Num 9") ||
                    key.Legend.Equals("Num 6") ||
                    key.Legend.Equals("Num 3") ||
                    key.Legend.Equals("Num .") )
                {
                    key.Column = 20;
                }
                else if (key.Legend.Equals("VolUp") ||
                    key.Legend.Equals("Num -") ||
                    key.Legend.Equals("Num +") ||
                    key.Legend.Equals("Num Enter") )
                {
                    key.Column = 21;
                }

                // TotalColumns is counted afresh on each call: it is raised to the highest column
                // seen and then one is added. The constructor builds two profiles, and both give
                // 22.
                if (key.Column > TotalColumns)
                {
                    TotalColumns = key.Column;
                }
            }
            // Turns the highest zero-based column index into a column count, for example from 21
            // to 22.
            TotalColumns++;
        }

        /// <summary>
        /// Builds one profile's keys in a fixed order: row 0 in slots 0 to 19, row 1 in 20 to 40,
        /// row 2 in 41 to 61, row 3 in 62 to 77, row 4 in 78 to 94 and row 5 in 95 to 107. That is
        /// 20, 21, 21, 16, 17 and 13 keys. Every row-slice calculation in this class depends on
        /// this order. The profile argument does not affect the layout, so both profiles are
        /// identical when built.
        /// </summary>
        private ObservableCollection<SingleKey> CreateKeys(int profile)
        {
            ObservableCollection<SingleKey> keys = new ObservableCollection<SingleKey>();
            // Creates a distinct SingleKey object for every slot, so the two profiles never share
            // key objects and can hold different colours and settings.
            Enumerable.Range(0, TotalKeys).Select(x => new SingleKey()).ToList().ForEach(keys.Add);

            // Each key gets a screen rectangle (PosX, PosY, Width, Height), a legend, an Index and
            // a KeyCode. Index is not the list position: Esc sits in slot 0 with Index 7. Effect
            // code here goes by list position and legend, not by Index.
            keys[0].PosX = 40;
            keys[0].PosY = 43;
            keys[0].Width = 55;
            keys[0].Height = 62;
            keys[0].Legend = "Esc";
            keys[0].LedOn = true;
            keys[0].Index = 7;
            keys[0].KeyCode = 41;

            keys[1].PosX = 214;
            keys[1].PosY = 43;
            keys[1].Width = 55;
            keys[1].Height = 62;
            keys[1].Legend = "F1";
            keys[1].LedOn = true;
            keys[1].Index = 23;
            keys[1].KeyCode = 58;

            keys[2].PosX = 300;
            keys[2].PosY = 43;
            keys[2].Width = 55;
            keys[2].Height = 62;
            keys[2].Legend = "F2";
            keys[2].LedOn = true;
            keys[2].Index = 31;
            keys[2].KeyCode = 59;

            keys[3].PosX = 386;
            keys[3].PosY = 43;
            keys[3].Width = 55;
            keys[3].Height = 62;
            keys[3].Legend = "F3";
            keys[3].LedOn = true;
            keys[3].Index = 39;
            keys[3].KeyCode = 60;

            keys[4].PosX = 474;
            keys[4].PosY = 43;
            keys[4].Width = 55;
            keys[4].Height = 62;
            keys[4].Legend = "F4";
            keys[4].LedOn = true;
            keys[4].Index = 47;
            keys[4].KeyCode = 61;

            keys[5].PosX = 603;
            keys[5].PosY = 43;
            keys[5].Width = 55;
            keys[5].Height = 62;
            keys[5].Legend = "F5";
            keys[5].LedOn = true;
            keys[5].Index = 55;
            keys[5].KeyCode = 62;

            keys[6].PosX = 690;
            keys[6].PosY = 43;
            keys[6].Width = 55;
            keys[6].Height = 62;
            keys[6].Legend = "F6";
            keys[6].LedOn = true;
            keys[6].Index = 63;
            keys[6].KeyCode = 63;

            keys[7].PosX = 777;
            keys[7].PosY = 43;
            keys[7].Width = 55;
            keys[7].Height = 62;
            keys[7].Legend = "F7";
            keys[7].LedOn = true;
            keys[7].Index = 71;
            keys[7].KeyCode = 64;

            keys[8].PosX = 863;
            keys[8].PosY = 43;
            keys[8].Width = 55;
            keys[8].Height = 62;
            keys[8].Legend = "F8";
            keys[8].LedOn = true;
            keys[8].Index = 79;
            keys[8].KeyCode = 65;

            keys[9].PosX = 993;
            keys[9].PosY = 43;
            keys[9].Width = 55;
            keys[9].Height = 62;
            keys[9].Legend = "F9";
            keys[9].LedOn = true;
            keys[9].Index = 95;
            keys[9].KeyCode = 66;

            keys[10].PosX = 1080;
            keys[10].PosY = 43;
            keys[10].Width = 55;
            keys[10].Height = 62;
            keys[10].Legend = "F10";
            keys[10].LedOn = true;
            keys[10].Index = 103;
            keys[10].KeyCode = 67;

            keys[11].PosX = 1167;
            keys[11].PosY = 43;
            keys[11].Width = 55;
            keys[11].Height = 62;
            keys[11].Legend = "F11";
            keys[11].LedOn = true;
            keys[11].Index = 111;
            keys[11].KeyCode = 68;

            keys[12].PosX = 1253;
            keys[12].PosY = 43;
            keys[12].Width = 55;
            keys[12].Height = 62;
            keys[12].Legend = "F12";
            keys[12].LedOn = true;
            keys[12].Index = 119;
            keys[12].KeyCode = 69;

            keys[13].PosX = 1362;
            keys[13].PosY = 43;
            keys[13].Width = 55;
            keys[13].Height = 62;
            keys[13].Legend = "PrtSc";
            keys[13].LedOn = true;
            keys[13].Index = 127;
            keys[13].KeyCode = 70;

            keys[14].PosX = 1449;
            keys[14].PosY = 43;
            keys[14].Width = 55;
            keys[14].Height = 62;
            keys[14].Legend = "Scroll";
            keys[14].LedOn = true;
            keys[14].Index = 135;
            keys[14].KeyCode = 71;

            keys[15].PosX = 1536;
            keys[15].PosY = 43;
            keys[15].Width = 55;
            keys[15].Height = 62;
            keys[15].Legend = "Pause";
            keys[15].LedOn = true;
            keys[15].Index = 143;
            keys[15].KeyCode = 72;

            keys[16].PosX = 1645;
            keys[16].PosY = 43;
            keys[16].Width = 55;
            keys[16].Height = 62;
            keys[16].Legend = "Cal";
            keys[16].LedOn = true;
            keys[16].Index = 117;
            keys[16].KeyCode = 207;

            keys[17].PosX = 1731;
            keys[17].PosY = 43;
            keys[17].Width = 55;
            keys[17].Height = 62;
            keys[17].Legend = "Mute";
            keys[17].LedOn = true;
            keys[17].Index = 125;
            keys[17].KeyCode = 196;

            keys[18].PosX = 1818;
            keys[18].PosY = 43;
            keys[18].Width = 55;
            keys[18].Height = 62;
            keys[18].Legend = "VolDn";
            keys[18].LedOn = true;
            keys[18].Index = 133;
            keys[18].KeyCode = 199;

            keys[19].PosX = 1905;
            keys[19].PosY = 43;
            keys[19].Width = 55;
            keys[19].Height = 62;
            keys[19].Legend = "VolUp";
            keys[19].LedOn = true;
            keys[19].Index = 141;
            keys[19].KeyCode = 200;

            keys[20].PosX = 39;
            keys[20].PosY = 169;
            keys[20].Width = 57;
            keys[20].Height = 66;
            keys[20].Legend = "`";
            keys[20].LedOn = true;
            keys[20].Index = 6;
            keys[20].KeyCode = 53;

            keys[21].PosX = 127;
            keys[21].PosY = 169;
            keys[21].Width = 57;
            keys[21].Height = 66;
            keys[21].Legend = "1";
            keys[21].LedOn = true;
            keys[21].Index = 14;
            keys[21].KeyCode = 30;

            keys[22].PosX = 213;
            keys[22].PosY = 169;
            keys[22].Width = 57;
            keys[22].Height = 66;
            keys[22].Legend = "2";
            keys[22].LedOn = true;
            keys[22].Index = 22;
            keys[22].KeyCode = 31;

            keys[23].PosX = 298;
            keys[23].PosY = 169;
            keys[23].Width = 57;
            keys[23].Height = 66;
            keys[23].Legend = "3";
            keys[23].LedOn = true;
            keys[23].Index = 30;
            keys[23].KeyCode = 32;

            keys[24].PosX = 386;
            keys[24].PosY = 169;
            keys[24].Width = 57;
            keys[24].Height = 66;
            keys[24].Legend = "4";
            keys[24].LedOn = true;
            keys[24].Index = 38;
            keys[24].KeyCode = 33;

            keys[25].PosX = 471;
            keys[25].PosY = 169;
            keys[25].Width = 57;
            keys[25].Height = 66;
            keys[25].Legend = "5";
            keys[25].LedOn = true;
            keys[25].Index = 46;
            keys[25].KeyCode = 34;

            keys[26].PosX = 559;
            keys[26].PosY = 169;
            keys[26].Width = 57;
            keys[26].Height = 66;
            keys[26].Legend = "6";
            keys[26].LedOn = true;
            keys[26].Index = 54;
            keys[26].KeyCode = 35;

            keys[27].PosX = 645;
            keys[27].PosY = 169;
            keys[27].Width = 57;
            keys[27].Height = 66;
            keys[27].Legend = "7";
            keys[27].LedOn = true;
            keys[27].Index = 62;
            keys[27].KeyCode = 36;

            keys[28].PosX = 731;
            keys[28].PosY = 169;
            keys[28].Width = 57;
            keys[28].Height = 66;
            keys[28].Legend = "8";
            keys[28].LedOn = true;
            keys[28].Index = 70;
            keys[28].KeyCode = 37;

            keys[29].PosX = 819;
            keys[29].PosY = 169;
            keys[29].Width = 57;
            keys[29].Height = 66;
            keys[29].Legend = "9";
            keys[29].LedOn = true;
            keys[29].Index = 78;
            keys[29].KeyCode = 38;

            keys[30].PosX = 905;
            keys[30].PosY = 169;
            keys[30].Width = 57;
            keys[30].Height = 66;
            keys[30].Legend = "0";
            keys[30].LedOn = true;
            keys[30].Index = 86;
            keys[30].KeyCode = 39;

            keys[31].PosX = 992;
            keys[31].PosY = 169;
            keys[31].Width = 57;
            keys[31].Height = 66;
            keys[31].Legend = "-";
            keys[31].LedOn = true;
            keys[31].Index = 94;
            keys[31].KeyCode = 45;

            keys[32].PosX = 1077;
            keys[32].PosY = 169;
            keys[32].Width = 57;
            keys[32].Height = 66;
            keys[32].Legend = "=";
            keys[32].LedOn = true;
            keys[32].Index = 102;
            keys[32].KeyCode = 46;

            keys[33].PosX = 1166;
            keys[33].PosY = 169;
            keys[33].Width = 144;
            keys[33].Height = 66;
            keys[33].Legend = "Backspace";
            keys[33].LedOn = true;
            keys[33].Index = 118;
            keys[33].KeyCode = 42;

            keys[34].PosX = 1357;
            keys[34].PosY = 169;
            keys[34].Width = 57;
            keys[34].Height = 66;
            keys[34].Legend = "Ins";
            keys[34].LedOn = true;
            keys[34].Index = 126;
            keys[34].KeyCode = 73;

            keys[35].PosX = 1447;
            keys[35].PosY = 169;
            keys[35].Width = 57;
            keys[35].Height = 66;
            keys[35].Legend = "Home";
            keys[35].LedOn = true;
            keys[35].Index = 134;
            keys[35].KeyCode = 74;

            keys[36].PosX = 1535;
            keys[36].PosY = 169;
            keys[36].Width = 57;
            keys[36].Height = 66;
            keys[36].Legend = "PgUp";
            keys[36].LedOn = true;
            keys[36].Index = 142;
            keys[36].KeyCode = 75;

            keys[37].PosX = 1642;
            keys[37].PosY = 169;
            keys[37].Width = 57;
            keys[37].Height = 66;
            keys[37].Legend = "Num";
            keys[37].LedOn = true;
            keys[37].Index = 113;
            keys[37].KeyCode = 83;

            keys[38].PosX = 1729;
            keys[38].PosY = 169;
            keys[38].Width = 57;
            keys[38].Height = 66;
            keys[38].Legend = "Num /";
            keys[38].LedOn = true;
            keys[38].Index = 121;
            keys[38].KeyCode = 84;

            keys[39].PosX = 1817;
            keys[39].PosY = 169;
            keys[39].Width = 57;
            keys[39].Height = 66;
            keys[39].Legend = "Num *";
            keys[39].LedOn = true;
            keys[39].Index = 129;
            keys[39].KeyCode = 85;

            keys[40].PosX = 1905;
            keys[40].PosY = 169;
            keys[40].Width = 57;
            keys[40].Height = 66;
            keys[40].Legend = "Num -";
            keys[40].LedOn = true;
            keys[40].Index = 137;
            keys[40].KeyCode = 86;

            keys[41].PosX = 36;
            keys[41].PosY = 257;
            keys[41].Width = 105;
            keys[41].Height = 66;
            keys[41].Legend = "TAB";
            keys[41].LedOn = true;
            keys[41].Index = 5;
            keys[41].KeyCode = 43;

            keys[42].PosX = 168;
            keys[42].PosY = 257;
            keys[42].Width = 57;
            keys[42].Height = 66;
            keys[42].Legend = "Q";
            keys[42].LedOn = true;
            keys[42].Index = 13;
            keys[42].KeyCode = 20;

            keys[43].PosX = 256;
            keys[43].PosY = 257;
            keys[43].Width = 57;
            keys[43].Height = 66;
            keys[43].Legend = "W";
            keys[43].LedOn = true;
            keys[43].Index = 21;
            keys[43].KeyCode = 26;

            keys[44].PosX = 341;
            keys[44].PosY = 257;
            keys[44].Width = 57;
            keys[44].Height = 66;
            keys[44].Legend = "E";
            keys[44].LedOn = true;
            keys[44].Index = 29;
            keys[44].KeyCode = 8;

            keys[45].PosX = 426;
            keys[45].PosY = 257;
            keys[45].Width = 57;
            keys[45].Height = 66;
            keys[45].Legend = "R";
            keys[45].LedOn = true;
            keys[45].Index = 37;
            keys[45].KeyCode = 21;

            keys[46].PosX = 515;
            keys[46].PosY = 257;
            keys[46].Width = 57;
            keys[46].Height = 66;
            keys[46].Legend = "T";
            keys[46].LedOn = true;
            keys[46].Index = 45;
            keys[46].KeyCode = 23;

            keys[47].PosX = 599;
            keys[47].PosY = 257;
            keys[47].Width = 57;
            keys[47].Height = 66;
            keys[47].Legend = "Y";
            keys[47].LedOn = true;
            keys[47].Index = 53;
            keys[47].KeyCode = 28;

            keys[48].PosX = 691;
            keys[48].PosY = 257;
            keys[48].Width = 57;
            keys[48].Height = 66;
            keys[48].Legend = "U";
            keys[48].LedOn = true;
            keys[48].Index = 61;
            keys[48].KeyCode = 24;

            keys[49].PosX = 773;
            keys[49].PosY = 257;
            keys[49].Width = 57;
            keys[49].Height = 66;
            keys[49].Legend = "I";
            keys[49].LedOn = true;
            keys[49].Index = 69;
            keys[49].KeyCode = 12;

            keys[50].PosX = 862;
            keys[50].PosY = 257;
            keys[50].Width = 57;
            keys[50].Height = 66;
            keys[50].Legend = "O";
            keys[50].LedOn = true;
            keys[50].Index = 77;
            keys[50].KeyCode = 18;

            keys[51].PosX = 947;
            keys[51].PosY = 257;
            keys[51].Width = 57;
            keys[51].Height = 66;
            keys[51].Legend = "P";
            keys[51].LedOn = true;
            keys[51].Index = 85;
            keys[51].KeyCode = 19;

            keys[52].PosX = 1034;
            keys[52].PosY = 257;
            keys[52].Width = 57;
            keys[52].Height = 66;
            keys[52].Legend = "[";
            keys[52].LedOn = true;
            keys[52].Index = 93;
            keys[52].KeyCode = 47;

            keys[53].PosX = 1119;
            keys[53].PosY = 257;
            keys[53].Width = 57;
            keys[53].Height = 66;
            keys[53].Legend = "]";
            keys[53].LedOn = true;
            keys[53].Index = 101;
            keys[53].KeyCode = 48;

            keys[54].PosX = 1206;
            keys[54].PosY = 257;
            keys[54].Width = 104;
            keys[54].Height = 66;
            keys[54].Legend = "\\";
            keys[54].LedOn = true;
            keys[54].Index = 109;
            keys[54].KeyCode = 49;

            keys[55].PosX = 1359;
            keys[55].PosY = 257;
            keys[55].Width = 57;
            keys[55].Height = 66;
            keys[55].Legend = "Del";
            keys[55].LedOn = true;
            keys[55].Index = 88;
            keys[55].KeyCode = 76;

            keys[56].PosX = 1446;
            keys[56].PosY = 257;
            keys[56].Width = 57;
            keys[56].Height = 66;
            keys[56].Legend = "End";
            keys[56].LedOn = true;
            keys[56].Index = 89;
            keys[56].KeyCode = 77;

            keys[57].PosX = 1533;
            keys[57].PosY = 257;
            keys[57].Width = 57;
            keys[57].Height = 66;
            keys[57].Legend = "PgDn";
            keys[57].LedOn = true;
            keys[57].Index = 104;
            keys[57].KeyCode = 78;

            keys[58].PosX = 1643;
            keys[58].PosY = 257;
            keys[58].Width = 57;
            keys[58].Height = 66;
            keys[58].Legend = "Num 7";
            keys[58].LedOn = true;
            keys[58].Index = 112;
            keys[58].KeyCode = 95;

            keys[59].PosX = 1729;
            keys[59].PosY = 257;
            keys[59].Width = 57;
            keys[59].Height = 66;
            keys[59].Legend = "Num 8";
            keys[59].LedOn = true;
            keys[59].Index = 120;
            keys[59].KeyCode = 96;

            keys[60].PosX = 1812;
            keys[60].PosY = 257;
            keys[60].Width = 57;
            keys[60].Height = 66;
            keys[60].Legend = "Num 9";
            keys[60].LedOn = true;
            keys[60].Index = 128;
            keys[60].KeyCode = 97;

            keys[61].PosX = 1904;
            keys[61].PosY = 257;
            keys[61].Width = 57;
            keys[61].Height = 154;
            keys[61].Legend = "Num +";
            keys[61].LedOn = true;
            keys[61].Index = 136;
            keys[61].KeyCode = 87;

            keys[62].PosX = 36;
            keys[62].PosY = 343;
            keys[62].Width = 126;
            keys[62].Height = 66;
            keys[62].Legend = "CapsLock";
            keys[62].LedOn = true;
            keys[62].Index = 4;
            keys[62].KeyCode = 57;

            keys[63].PosX = 187;
            keys[63].PosY = 343;
            keys[63].Width = 57;
            keys[63].Height = 66;
            keys[63].Legend = "A";
            keys[63].LedOn = true;
            keys[63].Index = 12;
            keys[63].KeyCode = 4;

            keys[64].PosX = 277;
            keys[64].PosY = 343;
            keys[64].Width = 57;
            keys[64].Height = 66;
            keys[64].Legend = "S";
            keys[64].LedOn = true;
            keys[64].Index = 20;
            keys[64].KeyCode = 22;

            keys[65].PosX = 362;
            keys[65].PosY = 343;
            keys[65].Width = 57;
            keys[65].Height = 66;
            keys[65].Legend = "D";
            keys[65].LedOn = true;
            keys[65].Index = 28;
            keys[65].KeyCode = 7;

            keys[66].PosX = 449;
            keys[66].PosY = 343;
            keys[66].Width = 57;
            keys[66].Height = 66;
            keys[66].Legend = "F";
            keys[66].LedOn = true;
            keys[66].Index = 36;
            keys[66].KeyCode = 9;

            keys[67].PosX = 535;
            keys[67].PosY = 343;
            keys[67].Width = 57;
            keys[67].Height = 66;
            keys[67].Legend = "G";
            keys[67].LedOn = true;
            keys[67].Index = 44;
            keys[67].KeyCode = 10;

            keys[68].PosX = 623;
            keys[68].PosY = 343;
            keys[68].Width = 57;
            keys[68].Height = 66;
            keys[68].Legend = "H";
            keys[68].LedOn = true;
            keys[68].Index = 52;
            keys[68].KeyCode = 11;

            keys[69].PosX = 709;
            keys[69].PosY = 343;
            keys[69].Width = 57;
            keys[69].Height = 66;
            keys[69].Legend = "J";
            keys[69].LedOn = true;
            keys[69].Index = 60;
            keys[69].KeyCode = 13;

            keys[70].PosX = 795;
            keys[70].PosY = 343;
            keys[70].Width = 57;
            keys[70].Height = 66;
            keys[70].Legend = "K";
            keys[70].LedOn = true;
            keys[70].Index = 68;
            keys[70].KeyCode = 14;

            keys[71].PosX = 882;
            keys[71].PosY = 343;
            keys[71].Width = 57;
            keys[71].Height = 66;
            keys[71].Legend = "L";
            keys[71].LedOn = true;
            keys[71].Index = 76;
            keys[71].KeyCode = 15;

            keys[72].PosX = 970;
            keys[72].PosY = 343;
            keys[72].Width = 57;
            keys[72].Height = 66;
            keys[72].Legend = ";";
            keys[72].LedOn = true;
            keys[72].Index = 84;
            keys[72].KeyCode = 51;

            keys[73].PosX = 1056;
            keys[73].PosY = 343;
            keys[73].Width = 57;
            keys[73].Height = 66;
            keys[73].Legend = "'";
            keys[73].LedOn = true;
            keys[73].Index = 92;
            keys[73].KeyCode = 52;

            keys[74].PosX = 1142;
            keys[74].PosY = 343;
            keys[74].Width = 168;
            keys[74].Height = 66;
            keys[74].Legend = "Enter";
            keys[74].LedOn = true;
            keys[74].Index = 108;
            keys[74].KeyCode = 40;

            keys[75].PosX = 1641;
            keys[75].PosY = 343;
            keys[75].Width = 57;
            keys[75].Height = 66;
            keys[75].Legend = "Num 4";
            keys[75].LedOn = true;
            keys[75].Index = 116;
            keys[75].KeyCode = 92;

            keys[76].PosX = 1727;
            keys[76].PosY = 343;
            keys[76].Width = 57;
            keys[76].Height = 66;
            keys[76].Legend = "Num 5";
            keys[76].LedOn = true;
            keys[76].Index = 124;
            keys[76].KeyCode = 93;

            keys[77].PosX = 1816;
            keys[77].PosY = 343;
            keys[77].Width = 57;
            keys[77].Height = 66;
            keys[77].Legend = "Num 6";
            keys[77].LedOn = true;
            keys[77].Index = 132;
            keys[77].KeyCode = 94;

            keys[78].PosX = 36;
            keys[78].PosY = 429;
            keys[78].Width = 170;
            keys[78].Height = 66;
            keys[78].Legend = "LShift";
            keys[78].LedOn = true;
            keys[78].Index = 3;
            keys[78].KeyCode = 225;

            keys[79].PosX = 234;
            keys[79].PosY = 429;
            keys[79].Width = 57;
            keys[79].Height = 66;
            keys[79].Legend = "Z";
            keys[79].LedOn = true;
            keys[79].Index = 19;
            keys[79].KeyCode = 29;

            keys[80].PosX = 319;
            keys[80].PosY = 429;
            keys[80].Width = 57;
            keys[80].Height = 66;
            keys[80].Legend = "X";
            keys[80].LedOn = true;
            keys[80].Index = 27;
            keys[80].KeyCode = 27;

            keys[81].PosX = 406;
            keys[81].PosY = 429;
            keys[81].Width = 57;
            keys[81].Height = 66;
            keys[81].Legend = "C";
            keys[81].LedOn = true;
            keys[81].Index = 35;
            keys[81].KeyCode = 6;

            keys[82].PosX = 492;
            keys[82].PosY = 429;
            keys[82].Width = 57;
            keys[82].Height = 66;
            keys[82].Legend = "V";
            keys[82].LedOn = true;
            keys[82].Index = 43;
            keys[82].KeyCode = 25;

            keys[83].PosX = 578;
            keys[83].PosY = 429;
            keys[83].Width = 57;
            keys[83].Height = 66;
            keys[83].Legend = "B";
            keys[83].LedOn = true;
            keys[83].Index = 51;
            keys[83].KeyCode = 5;

            keys[84].PosX = 666;
            keys[84].PosY = 429;
            keys[84].Width = 57;
            keys[84].Height = 66;
            keys[84].Legend = "N";
            keys[84].LedOn = true;
            keys[84].Index = 59;
            keys[84].KeyCode = 17;

            keys[85].PosX = 752;
            keys[85].PosY = 429;
            keys[85].Width = 57;
            keys[85].Height = 66;
            keys[85].Legend = "M";
            keys[85].LedOn = true;
            keys[85].Index = 67;
            keys[85].KeyCode = 16;

            keys[86].PosX = 840;
            keys[86].PosY = 429;
            keys[86].Width = 57;
            keys[86].Height = 66;
            keys[86].Legend = ",";
            keys[86].LedOn = true;
            keys[86].Index = 75;
            keys[86].KeyCode = 54;

            keys[87].PosX = 925;
            keys[87].PosY = 429;
            keys[87].Width = 57;
            keys[87].Height = 66;
            keys[87].Legend = ".";
            keys[87].LedOn = true;
            keys[87].Index = 83;
            keys[87].KeyCode = 55;

            keys[88].PosX = 1012;
            keys[88].PosY = 429;
            keys[88].Width = 57;
            keys[88].Height = 66;
            keys[88].Legend = "/";
            keys[88].LedOn = true;
            keys[88].Index = 91;
            keys[88].KeyCode = 56;

            keys[89].PosX = 1097;
            keys[89].PosY = 429;
            keys[89].Width = 213;
            keys[89].Height = 66;
            keys[89].Legend = "RShift";
            keys[89].LedOn = true;
            keys[89].Index = 99;
            keys[89].KeyCode = 229;

            keys[90].PosX = 1445;
            keys[90].PosY = 429;
            keys[90].Width = 57;
            keys[90].Height = 66;
            keys[90].Legend = "↑";
            keys[90].LedOn = true;
            keys[90].Index = 107;
            keys[90].KeyCode = 82;

            keys[91].PosX = 1643;
            keys[91].PosY = 429;
            keys[91].Width = 57;
            keys[91].Height = 66;
            keys[91].Legend = "Num 1";
            keys[91].LedOn = true;
            keys[91].Index = 115;
            keys[91].KeyCode = 89;

            keys[92].PosX = 1730;
            keys[92].PosY = 429;
            keys[92].Width = 57;
            keys[92].Height = 66;
            keys[92].Legend = "Num 2";
            keys[92].LedOn = true;
            keys[92].Index = 123;
            keys[92].KeyCode = 90;

            keys[93].PosX = 1815;
            keys[93].PosY = 429;
            keys[93].Width = 57;
            keys[93].Height = 66;
            keys[93].Legend = "Num 3";
            keys[93].LedOn = true;
            keys[93].Index = 131;
            keys[93].KeyCode = 91;

            keys[94].PosX = 1905;
            keys[94].PosY = 429;
            keys[94].Width = 57;
            keys[94].Height = 148;
            keys[94].Legend = "Num Enter";
            keys[94].LedOn = true;
            keys[94].Index = 139;
            keys[94].KeyCode = 88;

            keys[95].PosX = 36;
            keys[95].PosY = 515;
            keys[95].Width = 82;
            keys[95].Height = 66;
            keys[95].Legend = "LCtrl";
            keys[95].LedOn = true;
            keys[95].Index = 2;
            keys[95].KeyCode = 224;

            keys[96].PosX = 147;
            keys[96].PosY = 515;
            keys[96].Width = 82;
            keys[96].Height = 66;
            keys[96].Legend = "LWin";
            keys[96].LedOn = true;
            keys[96].Index = 10;
            keys[96].KeyCode = 227;

            keys[97].PosX = 254;
            keys[97].PosY = 515;
            keys[97].Width = 82;
            keys[97].Height = 66;
            keys[97].Legend = "LAlt";
            keys[97].LedOn = true;
            keys[97].Index = 18;
            keys[97].KeyCode = 226;

            keys[98].PosX = 364;
            keys[98].PosY = 515;
            keys[98].Width = 512;
            keys[98].Height = 66;
            keys[98].Legend = "<Space>";
            keys[98].LedOn = true;
            keys[98].Index = 50;
            keys[98].KeyCode = 44;

            keys[99].PosX = 904;
            keys[99].PosY = 515;
            keys[99].Width = 82;
            keys[99].Height = 66;
            keys[99].Legend = "RAlt";
            keys[99].LedOn = true;
            keys[99].Index = 82;
            keys[99].KeyCode = 230;

            keys[100].PosX = 1011;
            keys[100].PosY = 515;
            keys[100].Width = 82;
            keys[100].Height = 66;
            keys[100].Legend = "RWin";
            keys[100].LedOn = true;
            keys[100].Index = 90;
            keys[100].KeyCode = 240;
            // RWin and Fn are marked NO_LED. continueRainbowEffect skips such keys, so they never
            // receive rainbow colours, although other effects still recolour them.
            keys[100].ButtonShape = Constants.NO_LED;

            keys[101].PosX = 1121;
            keys[101].PosY = 515;
            keys[101].Width = 82;
            keys[101].Height = 66;
            keys[101].Legend = "Fn";
            keys[101].LedOn = true;
            keys[101].Index = 98;
            keys[101].KeyCode = 101;
            keys[101].ButtonShape = Constants.NO_LED;

            keys[102].PosX = 1228;
            keys[102].PosY = 515;
            keys[102].Width = 82;
            keys[102].Height = 66;
            keys[102].Legend = "RCtrl";
            keys[102].LedOn = true;
            keys[102].Index = 106;
            keys[102].KeyCode = 228;

            keys[103].PosX = 1360;
            keys[103].PosY = 515;
            keys[103].Width = 57;
            keys[103].Height = 66;
            keys[103].Legend = "←";
            keys[103].LedOn = true;
            keys[103].Index = 58;
            keys[103].KeyCode = 80;

            keys[104].PosX = 1445;
            keys[104].PosY = 515;
            keys[104].Width = 57;
            keys[104].Height = 66;
            keys[104].Legend = "↓";
            keys[104].LedOn = true;
            keys[104].Index = 66;
            keys[104].KeyCode = 81;

            keys[105].PosX = 1532;
            keys[105].PosY = 515;
            keys[105].Width = 57;
            keys[105].Height = 66;
            keys[105].Legend = "→";
            keys[105].LedOn = true;
            keys[105].Index = 74;
            keys[105].KeyCode = 79;

            keys[106].PosX = 1642;
            keys[106].PosY = 515;
            keys[106].Width = 144;
            keys[106].Height = 66;
            keys[106].Legend = "Num 0";
            keys[106].LedOn = true;
            keys[106].Index = 140;
            keys[106].KeyCode = 98;

            keys[107].PosX = 1814;
            keys[107].PosY = 515;
            keys[107].Width = 57;
            keys[107].Height = 66;
            keys[107].Legend = "Num .";
            keys[107].LedOn = true;
            keys[107].Index = 138;
            keys[107].KeyCode = 99;

            // Rows must be assigned before the constructor counts KeysPerRow, which reads each
            // key's Row. Columns must be assigned before findRainbowRgb, which sizes the palette
            // from TotalColumns.
            AssignRowNumber(keys);
            AssignColumnNumber(keys);

            return keys;
        }

        /// <summary>
        /// Restores the constructor's LED settings and clears ProgramMode on the current profile's
        /// keys only. The other profile's keys are left unchanged.
        /// </summary>
        public void setDefault()
        {
            LedOption = 3;
            LedSpeed = 1;
            LedBright = 7;
            LedColor = 1;

            foreach (SingleKey key in Keys)
            {
                key.ProgramMode = 0;
            }
        }

        /// <summary>
        /// Like setDefault, and it also clears each key's customised colour and key code list and
        /// fills its five ProgramValue slots with 65535. ProgramValue must hold at least five
        /// entries. Only the current profile is affected.
        /// </summary>
        public void Restore()
        {
            LedOption = 3;
            LedSpeed = 1;
            LedBright = 7;
            LedColor = 1;

            foreach (SingleKey key in Keys)
            {
                key.setLedCustomizedColor(Constants.NO_Color);
                key.ProgramMode = 0;
                key._keyCodeList.Clear();
                for (int i = 0; i < 5; i++)
                {
                    key.ProgramValue[i] = 65535;
                }
            }
        }

        /// <summary>
        /// Number of keys in each row, counted once from profile 1's layout; both profiles share
        /// that layout. Summing the entries gives each row's first and last position in Keys, for
        /// example row 2 covers 41 to 61.
        /// </summary>
        public int[] KeysPerRow = new int[TotalRows];

        /// <summary>
        /// The steps run in a fixed order: settings, then both key lists, then row counts, then
        /// centre lookup and rainbow palette. The last two read Keys and TotalColumns, which exist
        /// only after the key lists are built.
        /// </summary>
        public KeyboardModel()
        {
            if (this.ModelType == 1)
            {
                Pid = 36994;
            }
            EffectStatus = 0;
            MacroMode = true;

            NeedSendMusicCommand = false;
            NeedShowMusicEffect = false;

            TotalKeys = 108;
            this.LaserOffset = 0;

            KeysArray = new ObservableCollection<ObservableCollection<SingleKey>>();

            LedOption = 3;
            LedSpeed = 1;
            LedBright = 7;
            LedColor = 1;

            // Must be set before anything reads Keys. findLaserExplosionIndices at the end of the
            // constructor goes through Keys, which indexes KeysArray by CurrentProfile minus one.
            CurrentProfile = 1;

            // Builds profiles 1 and 2 at KeysArray positions 0 and 1. Each call also recomputes
            // TotalColumns from scratch.
            for (int i = 0; i < 2; i++)
            {
                this.KeysArray.Add(this.CreateKeys(i));
            }

            for (int row = 0; row < TotalRows; row++)
            {
                KeysPerRow[row] = 0;
            }

            // Starts a new count each time a key's Row differs from the running row number. This
            // works because Row values run 0, 1, 2 and so on in list order. The first key (Row 0)
            // moves current_row from -1 to 0. With this layout the result is 20, 21, 21, 16, 17
            // and 13.
            int current_row = -1;
            ObservableCollection<SingleKey> keys = KeysArray[0];
            foreach (SingleKey key in keys)
            {
                if (key.Row != current_row)
                {
                    current_row++;
                }
                KeysPerRow[current_row]++;
            }

            // One explosion centre per row, from top to bottom. findLaserExplosionIndices matches
            // them in this order in a single pass. With this layout they resolve to list positions
            // 6, 26, 47, 68, 84 and 98.
            ExplosionCenterLegend[0] = "F6";
            ExplosionCenterLegend[1] = "6";
            ExplosionCenterLegend[2] = "Y";
            ExplosionCenterLegend[3] = "H";
            ExplosionCenterLegend[4] = "N";
            ExplosionCenterLegend[5] = "<Space>";
            // Needs Keys and each key's Row, which exist only after the profiles are built.
            findLaserExplosionIndices();
            // Needs TotalColumns, which AssignColumnNumber set while the profiles were built.
            findRainbowRgb();
        }

        /// <summary>
        /// Fixed scale for the music levels sent to the device, separate from any row's key count.
        /// Each band's level therefore runs from 0 to 22.
        /// </summary>
        public int KeysPerRow4Music = 22;

        /// <summary>
        /// Shows each key's own customised colour as a steady colour and clears its highlight.
        /// </summary>
        public void runCustomizedEffect()
        {
            foreach (SingleKey key in Keys)
            {
                key.changeColor(key.LedCustomizedColor);
                key.Highlight = false;
                key.HighlightChanged = true;
                key.LedEffectStatus = LedEffects.Constant;
            }
        }

        /// <summary>
        /// Puts every key into breathing mode, starting from red with slope 0. The level argument
        /// goes to each key's setBreathingSpeed.
        /// </summary>
        public void runBreathingEffect(int level)
        {
            foreach (SingleKey key in Keys)
            {
                key.initBreathing();
                key.BreathSlope = 0;
                key.BreathColor = System.Drawing.Color.Red;
                key.changeColor(key.BreathColor);
                key.setBreathingSpeed(level);
                key.LedEffectStatus = LedEffects.Breathe;
            }
        }

        /// <summary>
        /// Blanks every key and restarts the sweep at step 0. The caller then calls
        /// continueLaserEffect() once per frame.
        /// </summary>
        public void runLaserEffect()
        {
            this.LaserOffset = 0;

            foreach (SingleKey key in Keys)
            {
                key.changeColor(Constants.NO_Color);
                key.LedEffectStatus = LedEffects.Laser;
            }
        }

        /// <summary>
        /// On step 0 the centre key is highlighted, and on step 1 the highlight is cleared again.
        /// The sweep routine runs with the current step and the step is then increased. When the
        /// routine reports that the sweep has passed both ends of the row, the step goes back to 0,
        /// so the next frame starts a new sweep from the centre.
        /// </summary>
        public void continueLaserEffect()
        {
            if (this.LaserOffset == 0)
            {
                this.Keys[this.LaserCenterArrayIndex].Highlight = true;
                this.Keys[this.LaserCenterArrayIndex].HighlightChanged = true;
            }
            else if (this.LaserOffset == 1)
            {
                this.Keys[this.LaserCenterArrayIndex].Highlight = false;
                this.Keys[this.LaserCenterArrayIndex].HighlightChanged = true;
            }
            if (!this.continueLaserEffect(this.LaserCenterRow, this.LaserCenterArrayIndex, this.LaserOffset++))
            {
                this.LaserOffset = 0;
            }
        }

        /// <summary>
        /// Walks Keys once. It records the list position and Row of the laser centre, and fills
        /// ExplosionCenterLegendIndex in order, moving to the next explosion legend only after the
        /// current one matches. After the sixth match the loop stops, which also ends the laser
        /// search. A legend that is never found leaves its slot, and every later slot, at 0.
        /// </summary>
        public void findLaserExplosionIndices()
        {
            int explosionIndex = 0;
            foreach (var key in Keys)
            {
                if (key.Legend.Equals(LaserCenterLegend))
                {
                    this.LaserCenterArrayIndex = this.Keys.IndexOf(key);
                    this.LaserCenterRow = key.Row;
                }
                if (key.Legend.Equals(ExplosionCenterLegend[explosionIndex]))
                {
                    ExplosionCenterLegendIndex[explosionIndex] = Keys.IndexOf(key);
                    if (++explosionIndex >= 6)
                    {
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Blanks every key and staggers the rows' start steps. Row 3 (centre H) starts at once,
        /// rows 2 and 4 one frame later, rows 1 and 5 two frames later, and row 0 three frames
        /// later. The sweep therefore spreads up and down from the middle as well as sideways.
        /// </summary>
        public void runExplosionEffect()
        {
            this.ExplosionOffset = 0;

            foreach (SingleKey key in Keys)
            {
                key.changeColor(Constants.NO_Color);
                key.Highlight = false;
                key.HighlightChanged = true;
                key.LedEffectStatus = LedEffects.Explode;
            }

            this.ExplosionCenterLegendOffset[0] = -3;
            this.ExplosionCenterLegendOffset[1] = -2;
            this.ExplosionCenterLegendOffset[2] = -1;
            this.ExplosionCenterLegendOffset[3] = 0;
            this.ExplosionCenterLegendOffset[4] = -1;
            this.ExplosionCenterLegendOffset[5] = -2;
        }

        /// <summary>
        /// Blanks every key and restarts the palette rotation. continueRainbowEffect then paints
        /// the columns on each frame.
        /// </summary>
        public void runRainbowEffect()
        {
            this.RainbowOffset = 0;

            foreach (SingleKey key in Keys)
            {
                key.changeColor(Constants.NO_Color);
                key.Highlight = false;
                key.HighlightChanged = true;
                key.LedEffectStatus = LedEffects.Rainbow;
            }
        }

        /// <summary>
        /// Paints one step of a sweep that moves outward from center within one row's slice of
        /// Keys. It erases the pair lit on the previous step, then lights the pair at the current
        /// distance. It returns false once both sides are past the row's ends, and true otherwise.
        /// A negative offset paints nothing and returns true. center must lie inside the row's
        /// slice.
        /// </summary>
        public bool continueLaserEffect(int row, int center, int offset)
        {
            if (offset < 0)
            {
                return true;
            }
            // First slice position = sum of the earlier rows' counts. Last = that sum plus this
            // row's count, minus one. For row 2: first is 20 + 21 = 41, and last is 41 + 21 - 1 =
            // 61.
            int firstKeyArrayIndex = 0;
            for (int i = 0; i < row; ++i)
            {
                firstKeyArrayIndex += KeysPerRow[i];
            }
            int lastKeyArrayIndex = 0;
            for (int i = 0; i <= row; ++i)
            {
                lastKeyArrayIndex += KeysPerRow[i];
            }
            --lastKeyArrayIndex;
            // Example for the laser centre O at position 50 in row 2 (41 to 61). Step 12 gives 38
            // < 41 and 62 > 61, so the sweep ends. The row's two end keys are blanked as a final
            // clean-up and the method returns false.
            if ((center - offset) < firstKeyArrayIndex && (center + offset) > lastKeyArrayIndex)
            {
                this.Keys[firstKeyArrayIndex].changeColor(Constants.NO_Color);
                this.Keys[lastKeyArrayIndex].changeColor(Constants.NO_Color);
                return false;
            }
            // Step 0 lights only the centre. It also blanks the row's two end keys, which clears
            // whatever the last sweep left at the edges.
            if (offset == 0)
            {
                this.Keys[firstKeyArrayIndex].changeColor(Constants.NO_Color);
                this.Keys[lastKeyArrayIndex].changeColor(Constants.NO_Color);
                this.Keys[center].changeColor(Constants.GetBuiltinColor(7, LedColor));
            }
            else
            {
                // Each bound check lets one side carry on alone once the other has run off the
                // row. With centre 50 in row 2, step 10 lights only position 60 and step 11 lights
                // only 61, because the left side already passed 41 at step 9.
                if ((center - (offset - 1)) >= firstKeyArrayIndex)
                {
                    this.Keys[center - (offset - 1)].changeColor(Constants.NO_Color);
                }
                if ((center + (offset - 1)) <= lastKeyArrayIndex)
                {
                    this.Keys[center + (offset - 1)].changeColor(Constants.NO_Color);
                }
                if ((center - offset) >= firstKeyArrayIndex)
                {
                    this.Keys[center - offset].changeColor(Constants.GetBuiltinColor(7, LedColor));
                }
                if ((center + offset) <= lastKeyArrayIndex)
                {
                    this.Keys[center + offset].changeColor(Constants.GetBuiltinColor(7, LedColor));
                }
            }
            return true;
        }

        /// <summary>
        /// Advances every row's sweep by one step. Row 3's centre is highlighted on its step 0 and
        /// cleared on step 1.
        /// </summary>
        public void continueExplosionEffect()
        {
            bool isExplosionEnd = true;

            if (this.ExplosionCenterLegendOffset[3] == 0)
            {
                this.Keys[this.ExplosionCenterLegendIndex[3]].Highlight = true;
                this.Keys[this.ExplosionCenterLegendIndex[3]].HighlightChanged = true;
            }
            else if (this.ExplosionCenterLegendOffset[3] == 1)
            {
                this.Keys[this.ExplosionCenterLegendIndex[3]].Highlight = false;
                this.Keys[this.ExplosionCenterLegendIndex[3]].HighlightChanged = true;
            }

            // A finished row keeps returning false on later steps and only re-blanks its ends, so
            // it stays dark. The whole explosion restarts only on the first frame on which all six
            // rows report that they are finished.
            for (int i = 0; i < TotalRows; ++i)
            {
                if (this.continueLaserEffect(i, ExplosionCenterLegendIndex[i], this.ExplosionCenterLegendOffset[i]++))
                {
                    isExplosionEnd = false;
                }
            }

            // Puts back the same staggered start steps as runExplosionEffect, so the next frame
            // begins a new burst.
            if (isExplosionEnd)
            {
                this.ExplosionCenterLegendOffset[0] = -3;
                this.ExplosionCenterLegendOffset[1] = -2;
                this.ExplosionCenterLegendOffset[2] = -1;
                this.ExplosionCenterLegendOffset[3] = 0;
                this.ExplosionCenterLegendOffset[4] = -1;
                this.ExplosionCenterLegendOffset[5] = -2;
            }
        }

        /// <summary>
        /// Only the key with legend K breathes, in the built-in colour at brightness 7, and is
        /// highlighted. Every other key is switched off, left unhighlighted and given effect None.
        /// </summary>
        public void runSingleClickEffect(int level)
        {
            foreach (SingleKey key in this.Keys)
            {
                if (key.Legend == "K")
                {
                    key.initBreathing();
                    key.BreathColor = Constants.GetBuiltinColor(7, LedColor);
                    key.changeColor(key.BreathColor);
                    key.setBreathingClickSpeed(level);
                    key.LedEffectStatus = LedEffects.SingleClick;
                    key.Highlight = true;
                    key.HighlightChanged = true;
                }
                else
                {
                    key.changeColor(Constants.NO_Color);
                    key.LedEffectStatus = LedEffects.None;
                    key.Highlight = false;
                    key.HighlightChanged = true;
                }
            }
        }

        /// <summary>
        /// Builds a palette that runs from red to green, from green to blue, and from blue back
        /// toward red across the columns. It returns early when there are fewer than three columns,
        /// because c13 would be 0 and the divisions below would fail. In that case RainbowRGB keeps
        /// its earlier value and is not rebuilt.
        /// </summary>
        public void findRainbowRgb()
        {
            if (TotalColumns < 3)
            {
                return;
            }
            RainbowRGB = new Color[TotalColumns];

            // The first two segments have c13 columns each; the last segment also takes the
            // remainder. Example with TotalColumns = 22: c13 = 7, t3 = 14, r1 = 255/7 = 36 and r2
            // = 255/(7+1) = 31.
            int c13 = TotalColumns / 3;
            int c23 = c13;
            int t3 = 2 * c13;

            // The integer steps keep every component within 0 to 255, as Color.FromArgb requires.
            // With the numbers above, n = 6 gives (39,216,0), n = 7 gives (0,255,0), n = 14 gives
            // (0,0,255) and n = 21 gives (217,0,38).
            int r1 = 255 / c13;
            int r2 = 255 / (c13 + TotalColumns % 3);

            // n picks a segment: from 0 up to c23 red fades into green, up to t3 green fades into
            // blue, and the rest fades from blue back toward red at step r2.
            for (int n = 0; n < TotalColumns; ++n)
            {
                if (n < c23)
                {
                    this.RainbowRGB[n] = Color.FromArgb(255 - r1 * n, r1 * n, 0);
                }
                else if (n < t3)
                {
                    this.RainbowRGB[n] = Color.FromArgb(0, 255 - r1 * (n - c23), r1 * (n - c23));
                }
                else
                {
                    this.RainbowRGB[n] = Color.FromArgb(r2 * (n - t3), 0, 255 - r2 * (n - t3));
                }
            }
        }

        /// <summary>
        /// For each key, the inner loop finds the column equal to its Column. The key gets palette
        /// entry (column + RainbowOffset), wrapped to the column count. Example with 22 columns:
        /// offset 20 gives column 5 the entry 25 - 22 = 3. Keys marked NO_LED or with shape 255
        /// keep their colour. RainbowRGB must already be built.
        /// </summary>
        public void continueRainbowEffect()
        {
            int n, t;

            foreach (var key in this.Keys)
            {
                for (t = 0; t < TotalColumns; ++t)
                {
                    n = t + RainbowOffset;
                    if (n >= TotalColumns)
                    {
                        n -= TotalColumns;
                    }
                    if (key.Column == t && key.ButtonShape != Constants.NO_LED && key.ButtonShape != 255)
                    {
                        key.changeColor(RainbowRGB[n]);
                    }
                }
            }
            // The offset is advanced and wrapped twice per call, so the bands move two columns per
            // frame. With 22 columns the offset runs 0, 2, 4 and so on up to 20, then back to 0.
            if (++RainbowOffset >= TotalColumns)
            {
                RainbowOffset = 0;
            }

            if (++RainbowOffset >= TotalColumns)
            {
                RainbowOffset = 0;
            }
        }

        /// <summary>
        /// The only effect here that uses LedBright for brightness. Every key shows the same steady
        /// built-in colour.
        /// </summary>
        public void runAllOnEffect()
        {
            foreach (SingleKey key in Keys)
            {
                key.changeColor(Constants.GetBuiltinColor(LedBright, LedColor));
                key.Highlight = false;
                key.HighlightChanged = true;
                key.LedEffectStatus = LedEffects.Constant;
            }
        }

        public void runAllOffEffect()
        {
            foreach (SingleKey key in Keys)
            {
                key.changeColor(Constants.NO_Color);
                key.Highlight = false;
                key.HighlightChanged = true;
                key.LedEffectStatus = LedEffects.Constant;
            }
        }

        /// <summary>
        /// Paints every key white and steady, with no highlight, and sets EffectStatus to -1.
        /// </summary>
        public void stopAllEffect()
        {
            foreach (SingleKey key in Keys)
            {
                key.changeColor(System.Drawing.Color.White);
                key.Highlight = false;
                key.HighlightChanged = true;
                key.LedEffectStatus = LedEffects.Constant;
            }
            EffectStatus = -1;
        }

        public void showSetSoundColors(int changedRow = -1)
        {
        }

        /// <summary>
        /// Blanks the keys and puts them into Music mode, then makes sure a capture is running on
        /// SoundCardName. If a capture was started on a different card and a SoundCapture object
        /// exists, it is stopped first, so the block below can start a new one on the chosen card.
        /// </summary>
        public void runSoundEffect()
        {
            foreach (var key in this.Keys)
            {
                key.changeColor(Constants.NO_Color);
                key.Highlight = false;
                key.HighlightChanged = true;
            }

            MusicUpdateLed = false;

            foreach (var key in this.Keys)
            {
                key.LedEffectStatus = LedEffects.Music;
            }

            if (BeingCapturedSoundCardName != "" && 
                BeingCapturedSoundCardName != SoundCardName &&
                soundCapture != null)
            {
                // Clears IsCapturing, which lets the following block create a capture for the
                // newly chosen card.
                this.stopSoundEffect();
            }
            // IsCapturing guards against starting a second capture while one is running. Calling
            // this again on the same card only resets the key colours and effect state. With no
            // card selected nothing is captured, so IsCapturing stays false.
            if (!IsCapturing)
            {
                if (SoundCardName != "")
                {
                    IsCapturing = true;
                    Console.WriteLine("new SoundCapture");
                    // A new SoundCapture is built for each start. The handler is attached before
                    // startCapture, so the first FFT result already reaches FftCalculated.
                    soundCapture = new SoundCapture(SoundCardName);
                    soundCapture.assignEventHandler(FftCalculated);
                    soundCapture.startCapture();
                    BeingCapturedSoundCardName = SoundCardName;
                }
            }
        }

        /// <summary>
        /// Stopping leaves soundCapture in place. A later runSoundEffect replaces it with a new
        /// object instead of restarting it.
        /// </summary>
        public void stopSoundEffect()
        {
            Console.WriteLine("stopSoundEffect");
            // Stops only when a capture was marked as running. BeingCapturedSoundCardName keeps
            // the last card name.
            if (IsCapturing)
            {
                IsCapturing = false;
                soundCapture.stopCapture();
            }
        }

        /// <summary>
        /// Runs for each FFT result from the capture. It averages the real parts' magnitudes over
        /// six fixed bin ranges, one band per keyboard row, and scales and clamps each band. It
        /// turns each band into a 0 to 22 level for the device and a lit-key count for the preview
        /// row. It may then send the six levels over HID, at most once every 100 ms. e.Result must
        /// hold at least 964 entries.
        /// </summary>
        private void FftCalculated(object sender, FftEventArgs e)
        {
            int[] FFTResult = new int[6];
            float[] intensities = new float[6];
            int count = 0;

            // Bass
            count = 1;
            for (int i = 50; i < 80; ++i)
            {
                intensities[0] += Math.Abs(e.Result[i].X);
                if (Math.Abs(e.Result[i].X) > 0.0001)
                {
                    count++;
                }
            }
            intensities[0] = intensities[0] / count;

            // Low Mid
            count = 1;
            // Bins 80 to 104, 25 bins. The later bands cover 282, 113, 253 and 211 bins, and use
            // the same divisor rule.
            for (int i = 80; i < 105; ++i)
            {
                intensities[1] += Math.Abs(e.Result[i].X);
                if (Math.Abs(e.Result[i].X) > 0.0001)
                {
                    count++;
                }
            }
            intensities[1] = intensities[1] / count;

            // High Mid
            count = 1;
            for (int i = 105; i < 387; ++i)
            {
                intensities[2] += Math.Abs(e.Result[i].X);
                if (Math.Abs(e.Result[i].X) > 0.0001)
                {
                    count++;
                }
            }
            intensities[2] = intensities[2] / count;

            // Upper Mid
            count = 1;
            for (int i = 387; i < 500; ++i)
            {
                intensities[3] += Math.Abs(e.Result[i].X);
                if (Math.Abs(e.Result[i].X) > 0.0001)
                {
                    count++;
                }
            }
            intensities[3] = intensities[3] / count;

            // Presence
            count = 1;
            for (int i = 500; i < 753; ++i)
            {
                intensities[4] += Math.Abs(e.Result[i].X);
                if (Math.Abs(e.Result[i].X) > 0.0001)
                {
                    count++;
                }
            }
            intensities[4] = intensities[4] / count;

            // Brilliance
            count = 1;
            for (int i = 753; i < 964; ++i)
            {
                intensities[5] += Math.Abs(e.Result[i].X);
                if (Math.Abs(e.Result[i].X) > 0.0001)
                {
                    count++;
                }
            }
            intensities[5] = intensities[5] / count;

            for (int i = 0; i < 6; ++i)
            {
                // Scales each average to an integer. Convert.ToInt32 on a float rounds to the
                // nearest value, so 0.0026 becomes 130, the bass ceiling used below.
                FFTResult[i] = Convert.ToInt32(intensities[i] * 50000);
            }

            int counter = 0;
            int[] musicLevels = new int[6];
            byte[] musicBytes = new byte[6];
            // Row r of the preview shows band r: bass on the top row and the highest band on the
            // bottom row. counter holds the list position where the current row's slice starts.
            for (int row = 0; row < TotalRows; ++row)
            {
                if (row == 0)
                {
                    if (FFTResult[row] > 130)
                    {
                        FFTResult[row] = 130;
                    }
                    // musicLevels is the level on a fixed 22-step scale for the keyboard; FFTResult
                    // becomes the number of preview keys to light in this row. Floor acts on an
                    // integer product, so only the final rounding matters. Example: bass 65 gives
                    // 65*22/130 = 11 steps and 65*20/130 = 10 lit keys.
                    musicLevels[row] = Convert.ToInt32(Math.Floor((double)(FFTResult[row] * KeysPerRow4Music)) / 130);
                    FFTResult[row] = Convert.ToInt32(Math.Floor((double)(FFTResult[row] * KeysPerRow[row])) / 130);
                }
                else
                {
                    // The other five bands clamp at 100 instead of 130. The division is done in
                    // double and Convert.ToInt32 then rounds to nearest, with halves going to the
                    // even value. Example: 70 on row 1 gives 70*22/100 = 15.4, so level 15, and
                    // 70*21/100 = 14.7, so 15 lit keys. A full value of 100 lights every key in
                    // the row.
                    if (FFTResult[row] > 100)
                    {
                        FFTResult[row] = 100;
                    }
                    musicLevels[row] = Convert.ToInt32(Math.Floor((double)(FFTResult[row] * KeysPerRow4Music)) / 100);
                    FFTResult[row] = Convert.ToInt32(Math.Floor((double)(FFTResult[row] * KeysPerRow[row])) / 100);
                }

                // musicLevels is at most KeysPerRow4Music (22), so the byte cast never truncates.
                musicBytes[row] = (byte)musicLevels[row];

                if (ShowVisualEffect)
                {
                    // Within the row's slice, the first FFTResult[row] keys from the left take the
                    // row's colour and the rest are set to NO_Color. Each row uses its own fixed
                    // colour.
                    for (int i = counter; i < (counter + KeysPerRow[row]); ++i)
                    {
                        if (i < (FFTResult[row] + counter))
                        {
                            if (row == 0)
                            {
                                Keys[i].setMusicColor(Color.Red);
                            }
                            else if (row == 1)
                            {
                                Keys[i].setMusicColor(Color.Green);
                            }
                            else if (row == 2)
                            {
                                Keys[i].setMusicColor(Color.Blue);
                            }
                            else if (row == 3)
                            {
                                Keys[i].setMusicColor(Color.Yellow);
                            }
                            else if (row == 4)
                            {
                                Keys[i].setMusicColor(Color.Pink);
                            }
                            else if (row == 5)
                            {
                                Keys[i].setMusicColor(Color.Cyan);
                            }
                        }
                        else
                        {
                            Keys[i].setMusicColor(Constants.NO_Color);
                        }
                    }
                    // counter only moves forward while the preview is drawn, and it is only read
                    // inside this branch.
                    counter += KeysPerRow[row];
                }
            }

            if (NeedSendMusicCommand)
            {
                DateTime dt = DateTime.Now;
                // Throttles sends to at least 100 ms apart, measured in milliseconds taken from
                // DateTime.Now ticks. Results that arrive sooner are dropped, not queued.
                if (((dt.Ticks / TimeSpan.TicksPerMillisecond) - _lastCmdTime_ms) >= 100)
                {
                    // Each level is at most 22, so it fits in the low five bits. XOR with row
                    // times 32 then acts like adding the row number in the top three bits.
                    // Example: row 3 at level 15 gives 96 + 15 = 111. Row 0 carries tag 0 and is
                    // sent unchanged.
                    musicBytes[1] = (byte)(musicBytes[1] ^ 0x20);
                    musicBytes[2] = (byte)(musicBytes[2] ^ 0x40);
                    musicBytes[3] = (byte)(musicBytes[3] ^ 0x60);
                    musicBytes[4] = (byte)(musicBytes[4] ^ 0x80);
                    musicBytes[5] = (byte)(musicBytes[5] ^ 0xa0);
                    Console.WriteLine("\t{0}, {1}, {2}, {3}, {4}, {5}", musicBytes[0], musicBytes[1], musicBytes[2], musicBytes[3], musicBytes[4], musicBytes[5]);

                    // A new HidUtility is built for each send, and it writes only when Init
                    // returns 0.
                    HidUtility hidUtility = new HidUtility(3897, Pid);
                    if (hidUtility.Init() == 0)
                    {
                        hidUtility.writeMusic(musicBytes);
                    }
                    // The timestamp is taken after the attempt, whether or not Init succeeded. A
                    // device that fails to open is therefore tried again only after another 100
                    // ms.
                    _lastCmdTime_ms = ((DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond));
                }
            }
            else
            {
                Console.WriteLine("\t\tno need");
            }

            // Set on every callback, including when nothing was drawn or sent.
            MusicUpdateLed = true;
        }
    }
}

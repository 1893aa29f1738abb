/*
 * Holds one on-screen key: its geometry, its programming slots, its LED colour state and the GDI+
 * bitmaps that draw it. setOriginalBitmap must run first, because every later drawing call reads
 * OriginalBitmap and the Width and Height values. Each bitmap is Width+2·HIGHLIGHT_THICK by
 * Height+2·HIGHLIGHT_THICK, with the coloured inner area offset by HIGHLIGHT_THICK. changeColor
 * and setHighlightBitmap build the colour and frame layers, and getBitmap or getEffectBitmap stack
 * them into a new image. The animation methods change _LedColor one step per call, and blink tells
 * the caller when a period has passed. The notifying properties raise PropertyChanged only when
 * the value actually differs.
 */
using System.IO;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;
using System.Windows.Media.Imaging;
using ModernMessageBoxLib;


namespace CalleVan
{
    public class SingleKey : System.ComponentModel.INotifyPropertyChanged
    {
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// The handler is copied to a local first, so an unsubscribe between the null check and the
        /// call cannot cause a null dereference.
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            var handler = PropertyChanged;

            if (null != handler)
                handler(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }
        /// <summary>
        /// Width in pixels of the frame band around the key. For example, a key with Width 40 gives
        /// bitmaps 50 pixels wide, and its inner area starts at x = 5.
        /// </summary>
        public const int HIGHLIGHT_THICK = 5;

        /// <summary>
        /// ProgramMode values; each is also the key's ProgramValue slot for that mode.
        /// </summary>
        public enum Mode
        {
            MODE_DEFAULT = 0,
            MODE_MACRO = 1,
            MODE_MULTIMEDIA = 2,
            MODE_SHORTCUT = 3,
            MODE_DISABLED = 4
        }

        public ObservableCollection<KeyCode> _keyCodeList;

        //includes outer selected area
        public int PosX { get; set; }
        public int PosY { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public byte Width2 { get; set; }
        public byte Height2 { get; set; }

        //excludes outer selected area
        public int Row { get; set; }
        public int Column { get; set; }

        public byte Index { get; set; }
        public byte KeyCode { get; set; }
        public byte ButtonShape { get; set; }
        public int PosX2 { get; set; }
        public int PosY2 { get; set; }

        public string Legend { get; set; }

        public bool LedOn
        {
            get
            {
                return _LedOn;
            }
            set
            {
                if (_LedOn != value)
                {
                    _LedOn = value;
                    OnPropertyChanged("LedOn");
                }
            }
        }
        public System.Drawing.Color BreathColor { get; set; }
        public byte RepeatCount { get; set; }

        /// <summary>
        /// Five slots, one per Mode value, and each starts at 0xffff.
        /// </summary>
        public int[] ProgramValue = new int[] { 0xffff, 0xffff, 0xffff, 0xffff, 0xffff};

        public byte ProgramMode
        {
            get
            {
                return _ProgramMode;
            }
            set
            {
                if (_ProgramMode != value)
                {
                    _ProgramMode = value;
                    OnPropertyChanged("ProgramMode");
                }
            }
        }
        public byte Tested
        {
            get
            {
                return _Tested;
            }
            set
            {
                if (_Tested != value)
                {
                    _Tested = value;
                    OnPropertyChanged("Tested");
                }
            }
        }

        public LedEffects LedEffectStatus { get; set; }

        public System.Drawing.Color LedColor
        {
            get
            {
                return _LedColor;
            }
            set
            {
                if (_LedColor != value)
                {
                    _LedColor = value;
                    OnPropertyChanged("LedColor");
                }
            }
        }

        public System.Drawing.Color LedCustomizedColor
        {
            get
            {
                return _LedCustomizedColor;
            }
            set
            {
                if (_LedCustomizedColor != value)
                {
                    _LedCustomizedColor = value;
                    OnPropertyChanged("LedCustomizedColor");
                }
            }
        }

        /// <summary>
        /// Unlike the colour properties, this setter raises no PropertyChanged. changeColor and
        /// useCustomizedColor set it to true.
        /// </summary>
        public bool EffectConstants
        {
            get
            {
                return _effectConstants;
            }
            set
            {
                _effectConstants = value;
            }
        }

        /// <summary>
        /// setMusicColor, breathe and breatheSingleClick write _LedColor directly, so their
        /// animation steps raise no LedColor change notification.
        /// </summary>
        private System.Drawing.Color _LedColor;
        private System.Drawing.Color _LedCustomizedColor;
        private bool _LedOn;
        private byte _ProgramMode;
        private byte _Tested;
        private int _blinkDuration;
        private bool _effectConstants = false;

        public Image OriginalBitmap { get; set; }
        public Image ColorBitmap;
        public Image HighlightBitmap { get; set; }
        

        public bool Highlight { get; set; }
        /// <summary>
        /// Set true whenever breatheSingleClick flips Highlight. Only the constructor sets it false
        /// here.
        /// </summary>
        public bool HighlightChanged { get; set; }

        public Rectangle OuterRect { get; set; }
        public Rectangle InnerRect { get; set; }
        
        private int _effectAlphaValue = 255;
        private bool _effectAlphaDown = true;
        /// <summary>
        /// Step size per breathe or breatheSingleClick call. The two speed setters change it.
        /// </summary>
        private int _alphaInterval = 3;
        public bool _effectBlink = true;
        /// <summary>
        /// Chooses the colour ramp in breathe: 0 moves red into green, 1 moves green into blue, and
        /// 2 moves blue into red. Any other value leaves the colour unchanged.
        /// </summary>
        public int BreathSlope;

        //This is class constructor  
        public SingleKey()
        {
            LedCustomizedColor = Constants.NO_Color;
            _LedColor = Constants.NO_Color;
            _effectAlphaValue = 255;
            _effectAlphaDown = true;
            _effectBlink = true;
            _blinkDuration = 0;

            Highlight = false;
            HighlightChanged = false;

            _keyCodeList = new ObservableCollection<KeyCode>();
        }

        /// <summary>
        /// Converts the WPF crop into a GDI+ image by encoding it as PNG into memory.
        /// Image.FromStream needs its stream to stay open for the image's lifetime, so ms is left
        /// undisposed.
        /// </summary>
        public void setOriginalBitmap(System.Windows.Media.Imaging.CroppedBitmap cropped)
        {
            MemoryStream ms = new MemoryStream();
            PngBitmapEncoder enc = new PngBitmapEncoder();
            enc.Frames.Add(BitmapFrame.Create(cropped));
            enc.Save(ms);
            OriginalBitmap = System.Drawing.Image.FromStream(ms);
            
            //copy whole bitmap including transparent background
            ColorBitmap = new Bitmap(OriginalBitmap);
        }

        /// <summary>
        /// Builds an overlay that is transparent except for a gray frame. Needs OriginalBitmap,
        /// Width and Height to be set already.
        /// </summary>
        public void setHighlightBitmap()
        {
            //copy whole bitmap including transarent background
            HighlightBitmap = new Bitmap(OriginalBitmap);

            Graphics g = Graphics.FromImage(HighlightBitmap);

            //inset makes ink not flushed at boundaries thus most outer pixels not changed
            //to not remain ink at outmost pixles
            Pen p = new Pen(Color.Gray, HIGHLIGHT_THICK);
            // With Inset alignment the 5-pixel stroke lies wholly inside r. It covers only the
            // band from the edge inward, and nothing is clipped off the bitmap.
            p.Alignment = PenAlignment.Inset;
            Rectangle r = new Rectangle(0, 0, Width + HIGHLIGHT_THICK*2, Height + HIGHLIGHT_THICK * 2);
            g.DrawRectangle(p, r);

            //cut out black rectangle in the center
            Rectangle rc = new Rectangle(HIGHLIGHT_THICK, HIGHLIGHT_THICK, Width, Height);
            // Clearing the clipped centre removes any gray or original pixels inside the key face,
            // so only the frame remains.
            g.SetClip(rc);
            g.Clear(Color.Transparent);
            g.ResetClip();

            g.Dispose();
            p.Dispose();
        }
 
        public void setLedCustomizedColor(System.Drawing.Color c)
        {
            LedCustomizedColor = c;
            changeColor(c);
        }
        //fill black inner rectangle with selectedColor
        public void changeColor(System.Drawing.Color c)
        {
            if (ColorBitmap != null)
            {
                ColorBitmap.Dispose();
            }
            ColorBitmap = new Bitmap(OriginalBitmap.Width, OriginalBitmap.Height);
            Graphics g = Graphics.FromImage(ColorBitmap);
            g.Clear(Color.Transparent);
            Rectangle r = new Rectangle(HIGHLIGHT_THICK, HIGHLIGHT_THICK, Width, Height);

            SolidBrush sb = new SolidBrush(c);
            
            g.FillRectangle(sb, r);
            g.Dispose();
            sb.Dispose();
            LedColor = c;
            _effectConstants = true;
        }
        
        /// <summary>
        /// Layers the colour fill under OriginalBitmap, whose transparent parts let the fill show
        /// through, and then the optional frame. Each call returns a new Bitmap that this class
        /// does not keep.
        /// </summary>
        public Image getBitmap(bool highlight)
        {
            Bitmap b = new Bitmap(OriginalBitmap.Width, OriginalBitmap.Height);
            Graphics g = Graphics.FromImage(b);
            g.DrawImage(ColorBitmap, 0, 0, Width + HIGHLIGHT_THICK * 2, Height + HIGHLIGHT_THICK * 2);
            g.DrawImage(OriginalBitmap, 0, 0, Width + HIGHLIGHT_THICK * 2, Height + HIGHLIGHT_THICK * 2);

            //bitmaps in numpad are not in highlighted state
            if (highlight)
            {
                g.DrawImage(HighlightBitmap, 0, 0);
            }
            g.Dispose();
            return b;
        }

        /// <summary>
        /// Like getBitmap, but the fill comes from the live _LedColor instead of ColorBitmap, so
        /// animation steps and setMusicColor appear here.
        /// </summary>
        public Bitmap getEffectBitmap(bool highlight)
        {
            Bitmap b = new Bitmap(OriginalBitmap.Width, OriginalBitmap.Height);
            Graphics g = Graphics.FromImage(b);
            g.Clear(Color.Transparent);

            //for single click only draw ink when effect is ON
            //for others even _effectBlink is OFF, still draw ink but effect is using alpha value trick
            if (!((LedEffectStatus == LedEffects.SingleClick) && (_effectBlink == false)))
            {
                Rectangle r = new Rectangle(HIGHLIGHT_THICK, HIGHLIGHT_THICK, Width, Height);
                SolidBrush sb = new SolidBrush(_LedColor);
                g.FillRectangle(sb, r);
                sb.Dispose();
            }

            g.DrawImage(OriginalBitmap, 0, 0, Width + HIGHLIGHT_THICK * 2, Height + HIGHLIGHT_THICK * 2);
            if (highlight)
            {
                g.DrawImage(HighlightBitmap, 0, 0, Width + HIGHLIGHT_THICK * 2, Height + HIGHLIGHT_THICK * 2);
            }
            g.Dispose();
            return b;
        }

        /// <summary>
        /// Counts calls and returns true once a period passes, then restarts the count. The
        /// post-increment compares the old value, so with a threshold of 50 it returns true on
        /// every 52nd call, and with a threshold of 5 on every 7th. Only the Blink effect also
        /// toggles _effectBlink.
        /// </summary>
        public bool blink()
        {
            int bdThreshold = (LedEffectStatus == LedEffects.Blink) ? 50 : 5;

            if (_blinkDuration++ > bdThreshold)
            {
                if (LedEffectStatus == LedEffects.Blink)
                {
                    _effectBlink = !_effectBlink;
                }
                _blinkDuration = 0;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Changes only the live colour. ColorBitmap and LedColor notifications are untouched.
        /// </summary>
        public void setMusicColor(System.Drawing.Color c)
        {
            _LedColor = c;
        }

        /// <summary>
        /// Levels 0, 1 and 2 map to steps of 5, 10 and 15. Any other level keeps the current step.
        /// </summary>
        public void setBreathingSpeed(int level)
        {
            if (level == 0)
            {
                _alphaInterval = 5;
            }
            else if(level == 1)
            {
                _alphaInterval = 10;
            }
            else if (level == 2)
            {
                _alphaInterval = 15;
            }
        }

        /// <summary>
        /// Levels 0, 1 and 2 map to steps of 3, 5 and 7. Any other level keeps the current step.
        /// </summary>
        public void setBreathingClickSpeed(int level)
        {
            if (level == 0)
            {
                _alphaInterval = 3;
            }
            else if (level == 1)
            {
                _alphaInterval = 5;
            }
            else if (level == 2)
            {
                _alphaInterval = 7;
            }
        }

        /// <summary>
        /// Moves one step along a red→green→blue→red ramp and forces alpha to 0xff. Clamping makes
        /// sure the endpoints are reached. For example, with step 10 red falls 255, 245, …, 5, then
        /// −5, which clamps to 0. Green rises to 260, which clamps to 255. After 26 calls the slope
        /// switches to 1.
        /// </summary>
        public void breathe()
        {
            int R = _LedColor.R;
            int G = _LedColor.G;
            int B = _LedColor.B;
            if (BreathSlope == 0) //R --
            {
                R -= _alphaInterval; G += _alphaInterval;
                if (R < 0) R = 0;
                if (G > 255) G = 255;
                if (R == 0 && G == 255) BreathSlope = 1;
            }
            else if (BreathSlope == 1) //G --
            {
                G -= _alphaInterval; B += _alphaInterval;
                if (G < 0) G = 0;
                if (B > 255) B = 255;
                if (G == 0 && B == 255) BreathSlope = 2;
            }
            else if (BreathSlope == 2) //B --
            {
                B -= _alphaInterval; R += _alphaInterval;
                if (B < 0) B = 0;
                if (R > 255) R = 255;
                if (B == 0 && R == 255) BreathSlope = 0;
            }
            _LedColor = Color.FromArgb(0xff, R, G, B);
        }

        public void breatheSingleClick()
        {
            int R = _LedColor.R;
            int G = _LedColor.G;
            int B = _LedColor.B;

            // While fading down, the frame is dropped once and each channel above the R value of
            // Constants.NO_Color falls by one step. That R value serves as the threshold for all
            // three channels.
            if (_effectAlphaDown)
            {
                if (Highlight)
                {
                    Highlight = false;
                    HighlightChanged = true;
                }
                if (R > Constants.NO_Color.R)
                {
                    R -= _alphaInterval;
                }
                if (G > Constants.NO_Color.R)
                {
                    G -= _alphaInterval;
                }
                if (B > Constants.NO_Color.R)
                {
                    B -= _alphaInterval;
                }
            }
            // A nonzero channel that falls to or below the threshold jumps back to 0xff, so
            // channels fade and restart at full. Channels at 0 never exceed the threshold, so they
            // stay at 0.
            if (R != 0 && R <= Constants.NO_Color.R)
            {
                R = 0xff;
            }
            if (G != 0 && G <= Constants.NO_Color.R)
            {
                G = 0xff;
            }
            if (B != 0 && B <= Constants.NO_Color.R)
            {
                B = 0xff;
            }
            _LedColor = Color.FromArgb(0xff, R, G, B);
            // The frame comes back whenever the faded colour lands exactly on BreathColor,
            // comparing full ARGB values.
            if (_LedColor.ToArgb() == BreathColor.ToArgb())
            {
                Highlight = true;
                HighlightChanged = true;
            }
            
        }

        /// <summary>
        /// Restores the stored custom colour as both the fill and LedColor after effects have
        /// changed _LedColor.
        /// </summary>
        public void useCustomizedColor()
        {
            changeColor(LedCustomizedColor);
            EffectConstants = true;
        }

        /// <summary>
        /// Resets the fade state to full strength and fading down.
        /// </summary>
        public void initBreathing()
        {
            _effectAlphaValue = 255;
            _effectAlphaDown = true;
        }
  
    }

}

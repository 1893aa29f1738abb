using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Xunit;

namespace CalleVan.Tests
{
    /// <summary>
    /// The lighting effects, run through KeyboardModel the way LightOptionPage starts them and
    /// MainWindow's animation tick steps them.
    /// </summary>
    public class KeyboardEffectTests
    {
        private const int LaserCenter = 50;   // "O", in row 2 (keys 41 to 61)

        /// <summary>
        /// A model whose keys have pictures of the cropped size, as MainWindow gives them.
        /// </summary>
        private static KeyboardModel CreateModel()
        {
            KeyboardModel model = new KeyboardModel();
            foreach (SingleKey key in model.Keys)
            {
                // Each picture is HIGHLIGHT_THICK larger than the key on every side, which is the
                // cropped size MainWindow gives.
                key.OriginalBitmap = new Bitmap(key.Width + 2 * SingleKey.HIGHLIGHT_THICK, key.Height + 2 * SingleKey.HIGHLIGHT_THICK);
                key.setHighlightBitmap();
            }
            model.ShowVisualEffect = true;
            return model;
        }

        private static HashSet<int> LitKeys(KeyboardModel model)
        {
            // Compared by ToArgb because Color equality also weighs the name, so a named colour
            // and the same ARGB value would differ.
            return new HashSet<int>(Enumerable.Range(0, model.Keys.Count)
                .Where(i => model.Keys[i].LedColor.ToArgb() != Constants.NO_Color.ToArgb()));
        }

        private static int IndexOf(KeyboardModel model, string legend)
        {
            // First throws if no key has the legend, so a renamed legend fails the test here.
            return model.Keys.IndexOf(model.Keys.First(k => k.Legend == legend));
        }

        [Fact]
        public void AllOnTakesTheBuiltinColourAtTheModelsBrightnessAndPaintsIt()
        {
            KeyboardModel model = CreateModel();
            model.LedColor = 2;

            model.runAllOnEffect();

            // Arguments are brightness then colour, so this is colour 2 at full brightness 7,
            // which is pure green.
            Color expected = Constants.GetBuiltinColor(7, 2);
            Assert.Equal(Color.FromArgb(0, 255, 0).ToArgb(), expected.ToArgb());
            Assert.All(model.Keys, k => Assert.Equal(expected.ToArgb(), k.LedColor.ToArgb()));
            SingleKey esc = model.Keys[0];
            using (Bitmap frame = esc.getEffectBitmap(false))
            {
                Assert.Equal(expected.ToArgb(), frame.GetPixel(esc.Width / 2, esc.Height / 2).ToArgb());
            }
        }

        [Fact]
        public void BuiltinColourScalesWithBrightnessBelowTheFullLevelAndNeverMeetsNoColor()
        {
            // Red (colour 1) at brightness 3 is 109; white (colour 7) at brightness 1 is 36 in
            // each channel; brightness 0 is black.
            Assert.Equal(Color.FromArgb(109, 0, 0).ToArgb(), Constants.GetBuiltinColor(3, 1).ToArgb());
            Assert.Equal(Color.FromArgb(36, 36, 36).ToArgb(), Constants.GetBuiltinColor(1, 7).ToArgb());
            Assert.Equal(Color.Black.ToArgb(), Constants.GetBuiltinColor(0, 4).ToArgb());
            // No built-in colour equals NO_Color, even black, so LitKeys counts every key an
            // effect paints.
            for (int brightness = 0; brightness <= 7; brightness++)
            {
                for (int colour = 1; colour <= 7; colour++)
                {
                    Assert.NotEqual(Constants.NO_Color.ToArgb(), Constants.GetBuiltinColor(brightness, colour).ToArgb());
                }
            }
        }

        [Fact]
        public void LaserSweepsOutFromOAlongItsRowAndEndsPastBothRowEnds()
        {
            KeyboardModel model = CreateModel();
            model.runLaserEffect();

            // The first step lights only the centre, at full brightness, and highlights it.
            model.continueLaserEffect();
            Assert.Equal(new HashSet<int> { LaserCenter }, LitKeys(model));
            Assert.Equal(Constants.GetBuiltinColor(7, model.LedColor).ToArgb(), model.Keys[LaserCenter].LedColor.ToArgb());
            Assert.True(model.Keys[LaserCenter].Highlight);

            // Each step moves one key further out both ways, darkening the keys it leaves and
            // clearing the highlight.
            model.continueLaserEffect();
            Assert.Equal(new HashSet<int> { LaserCenter - 1, LaserCenter + 1 }, LitKeys(model));
            Assert.False(model.Keys[LaserCenter].Highlight);

            // Offsets 2 to 11: the left side leaves the row at 41, the right side reaches 61.
            for (int i = 2; i <= 11; i++)
            {
                model.continueLaserEffect();
            }
            // 50 + 11 = 61 is the row's last key, while 50 - 11 = 39 is already outside the row.
            Assert.Equal(new HashSet<int> { 61 }, LitKeys(model));

            // At offset 12 both sides have passed the row ends.
            model.continueLaserEffect();
            Assert.Empty(LitKeys(model));

            // The sweep then starts again from the centre.
            model.continueLaserEffect();
            Assert.Equal(new HashSet<int> { LaserCenter }, LitKeys(model));
        }

        [Fact]
        public void ExplosionStartsItsRowsStaggeredFromRowThree()
        {
            KeyboardModel model = CreateModel();
            model.runExplosionEffect();
            // One centre per row, from the F6 row at index 0 down to the space row at index 5.
            int[] centres = new[] { "F6", "6", "Y", "H", "N", "<Space>" }.Select(l => IndexOf(model, l)).ToArray();

            // Row 3 starts first. Rows 2 and 4 start one step later while row 3 spreads one key
            // each way. Rows 1 and 5 start on the step after, and row 0 starts last.
            model.continueExplosionEffect();
            Assert.Equal(new HashSet<int> { centres[3] }, LitKeys(model));

            model.continueExplosionEffect();
            Assert.Equal(new HashSet<int> { centres[2], centres[3] - 1, centres[3] + 1, centres[4] }, LitKeys(model));

            model.continueExplosionEffect();
            HashSet<int> lit = LitKeys(model);
            Assert.Contains(centres[1], lit);
            Assert.Contains(centres[5], lit);
            Assert.DoesNotContain(centres[0], lit);

            model.continueExplosionEffect();
            Assert.Contains(centres[0], LitKeys(model));
        }

        [Fact]
        public void RainbowColoursKeysByColumnAndMovesTwoColumnsAStep()
        {
            KeyboardModel model = CreateModel();
            model.runRainbowEffect();

            model.continueRainbowEffect();
            // Keys without an LED stay at NO_Color and are left out of the column check.
            List<SingleKey> lit = model.Keys.Where(k => k.ButtonShape != Constants.NO_LED).ToList();
            Dictionary<int, int> firstStep = new Dictionary<int, int>();
            foreach (SingleKey key in lit)
            {
                int colour;
                // Every key in one column must share a single colour.
                if (firstStep.TryGetValue(key.Column, out colour))
                {
                    Assert.Equal(colour, key.LedColor.ToArgb());
                }
                firstStep[key.Column] = key.LedColor.ToArgb();
            }
            // There are 22 columns, each with its own colour.
            Assert.Equal(22, firstStep.Count);
            Assert.Equal(22, firstStep.Values.Distinct().Count());
            Assert.All(model.Keys.Where(k => k.ButtonShape == Constants.NO_LED),
                k => Assert.Equal(Constants.NO_Color.ToArgb(), k.LedColor.ToArgb()));

            model.continueRainbowEffect();
            // Each step, column c takes the colour column c + 2 had. The wrap past the last column
            // is not checked.
            foreach (SingleKey key in lit.Where(k => k.Column + 2 < 22))
            {
                Assert.Equal(firstStep[key.Column + 2], key.LedColor.ToArgb());
            }
        }

        [Fact]
        public void BreathingWalksRedToGreenToBlueAndBack()
        {
            KeyboardModel model = CreateModel();
            model.runBreathingEffect(0);
            SingleKey key = model.Keys[0];
            Assert.Equal(LedEffects.Breathe, key.LedEffectStatus);
            Assert.Equal(Color.Red.ToArgb(), key.LedColor.ToArgb());

            // Speed 0 moves 5 a step, so each leg takes 51 ticks.
            Color[] legs = { Color.FromArgb(0, 255, 0), Color.FromArgb(0, 0, 255), Color.FromArgb(255, 0, 0) };
            // The legs run red to green, green to blue and blue back to red, and only the end
            // colour of each is checked.
            foreach (Color end in legs)
            {
                for (int i = 0; i < 51; i++)
                {
                    key.breathe();
                }
                Assert.Equal(end.ToArgb(), key.LedColor.ToArgb());
            }
        }

        [Fact]
        public void SingleClickRunsOnKAloneAndFadesBackToItsColour()
        {
            KeyboardModel model = CreateModel();
            model.LedColor = 7;
            model.runSingleClickEffect(2);

            // Only K is put into SingleClick. Every other key stays at None and unlit.
            SingleKey k = model.Keys.Single(key => key.LedEffectStatus == LedEffects.SingleClick);
            Assert.Equal("K", k.Legend);
            Assert.Equal(new HashSet<int> { model.Keys.IndexOf(k) }, LitKeys(model));
            Assert.All(model.Keys.Where(key => key != k), key => Assert.Equal(LedEffects.None, key.LedEffectStatus));

            // Speed 2 fades 7 a step; a channel at or below NO_Color's jumps back to full.
            k.breatheSingleClick();
            // One step takes 255 - 7 = 248 in each channel and clears the highlight.
            Assert.False(k.Highlight);
            Assert.Equal(Color.FromArgb(248, 248, 248).ToArgb(), k.LedColor.ToArgb());
            int steps = 1;
            // The step bound makes a fade that never comes back fail instead of looping forever.
            while (!k.Highlight && steps < 100)
            {
                k.breatheSingleClick();
                steps++;
            }
            Assert.True(k.Highlight);
            Assert.Equal(Color.White.ToArgb(), k.LedColor.ToArgb());
        }

        [Fact]
        public void CustomEffectShowsEachKeysOwnColour()
        {
            KeyboardModel model = CreateModel();
            // A near-black custom colour still counts as lit because it differs from NO_Color.
            model.Keys[3].setLedCustomizedColor(Color.FromArgb(1, 2, 3));
            model.Keys[70].setLedCustomizedColor(Color.FromArgb(200, 100, 50));
            // All keys are switched off first, so any lit key comes only from the custom effect.
            model.runAllOffEffect();
            Assert.Empty(LitKeys(model));

            model.runCustomizedEffect();

            Assert.Equal(new HashSet<int> { 3, 70 }, LitKeys(model));
            Assert.All(model.Keys, k => Assert.Equal(k.LedCustomizedColor.ToArgb(), k.LedColor.ToArgb()));
        }

        [Fact]
        public void RestoreClearsColoursCodesAndProgramValues()
        {
            KeyboardModel model = CreateModel();
            SingleKey key = model.Keys[10];
            key.setLedCustomizedColor(Color.Orange);
            key.ProgramMode = (byte)SingleKey.Mode.MODE_MACRO;
            key.ProgramValue[(int)SingleKey.Mode.MODE_MULTIMEDIA] = 4;
            key._keyCodeList.Add(new KeyCode() { Mode = Constants._CodeModes.CODE_MODE_PRESS, HidCode = 4, Name = "A" });
            model.LedOption = 6;
            model.LedBright = 2;

            model.Restore();

            // Restore resets LedOption to 3, LedBright to 7, ProgramMode to 0 and every
            // ProgramValue to 0xffff.
            Assert.Equal(3, model.LedOption);
            Assert.Equal(7, model.LedBright);
            Assert.Equal(Constants.NO_Color.ToArgb(), key.LedCustomizedColor.ToArgb());
            Assert.Equal(Constants.NO_Color.ToArgb(), key.LedColor.ToArgb());
            Assert.Equal(0, key.ProgramMode);
            Assert.Empty(key._keyCodeList);
            Assert.All(key.ProgramValue, v => Assert.Equal(0xffff, v));
        }

        [Fact]
        public void MusicEffectWithNoSoundCardPaintsTheKeysAndStopsCleanly()
        {
            KeyboardModel model = CreateModel();

            // Even with no capture device, the effect marks every key as Music.
            model.runSoundEffect();
            Assert.All(model.Keys, k => Assert.Equal(LedEffects.Music, k.LedEffectStatus));

            model.stopSoundEffect();
            Assert.Equal("", model.BeingCapturedSoundCardName);
        }

        [Fact]
        public void StopAllEffectLeavesKeysWhiteAndMarksTheStop()
        {
            KeyboardModel model = CreateModel();
            model.runRainbowEffect();
            model.continueRainbowEffect();

            model.stopAllEffect();

            // An EffectStatus of -1 marks a stop, and every key is left constant white.
            Assert.Equal(-1, model.EffectStatus);
            Assert.All(model.Keys, k =>
            {
                Assert.Equal(Color.White.ToArgb(), k.LedColor.ToArgb());
                Assert.Equal(LedEffects.Constant, k.LedEffectStatus);
            });
        }
    }
}

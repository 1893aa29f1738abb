/*
 * Tests that SampleAggregator gathers samples into windows of FftLength and raises FftCalculated
 * once per full window, but only while PerformFFT is set. One test checks that a cosine's
 * strongest output lands on the expected bin. The other counts events for a given number of
 * samples.
 */
using System;
using System.Linq;
using Xunit;

namespace CalleVan.Tests
{
    public class SampleAggregatorTests
    {
        private const int FftLength = 1024;

        [Fact]
        public void ACosineAtTheCentreOfABinPeaksAtThatBin()
        {
            const int bin = 100;
            SampleAggregator aggregator = new SampleAggregator(FftLength) { PerformFFT = true };
            float[] magnitudes = null;
            aggregator.FftCalculated += (s, e) => magnitudes = e.Result.Select(c => Math.Abs(c.X)).ToArray();

            for (int n = 0; n < FftLength; n++)
            {
                aggregator.Add((float)Math.Cos(2 * Math.PI * bin * n / FftLength));
            }

            Assert.NotNull(magnitudes);
            int peak = Array.IndexOf(magnitudes, magnitudes.Max());
            // A real cosine gives a mirrored spectrum, so the peak may be at bin 100 or at 1024 -
            // 100 = 924.
            Assert.Contains(peak, new[] { bin, FftLength - bin });
        }

        [Fact]
        public void FftCalculatedIsRaisedOncePerWindowAndOnlyWhilePerformFftIsOn()
        {
            SampleAggregator aggregator = new SampleAggregator(FftLength);
            int raised = 0;
            aggregator.FftCalculated += (s, e) => raised++;

            for (int n = 0; n < FftLength; n++)
            {
                aggregator.Add(0.5f);
            }
            // PerformFFT starts off here, so one full window raises nothing.
            Assert.Equal(0, raised);

            aggregator.PerformFFT = true;
            for (int n = 0; n < 3 * FftLength + 10; n++)
            {
                aggregator.Add(0.5f);
            }
            Assert.Equal(3, raised);
            // 3 * 1024 + 10 samples make three full windows, which leaves 10 samples in the
            // current window.
            Assert.Equal(10, aggregator.fftPos);
        }
    }
}

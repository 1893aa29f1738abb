using System;
using NAudio.Dsp;

namespace CalleVan
{
    public class FftEventArgs : EventArgs
    {
        public FftEventArgs(Complex[] result)
        {
            Result = result;
        }

        public Complex[] Result { get; private set; }
    }

    /// <summary>
    /// Gathers samples into windows of fftLength. While PerformFFT is on and FftCalculated has a
    /// handler, each full window is weighted by a Hann window, transformed, and handed to
    /// FftCalculated.
    /// </summary>
    public class SampleAggregator
    {
        public event EventHandler<FftEventArgs> FftCalculated;

        public bool PerformFFT { get; set; }

        /// <summary>
        /// The slot the next sample goes into.
        /// </summary>
        public int fftPos;

        private readonly int _fftLength;
        private readonly int _m;
        private readonly Complex[] _fftBuffer;
        private readonly FftEventArgs _fftArgs;

        /// <summary>
        /// fftLength must be a power of two.
        /// </summary>
        public SampleAggregator(int fftLength)
        {
            _fftLength = fftLength;
            _m = (int)Math.Round(Math.Log(fftLength, 2.0));
            _fftBuffer = new Complex[fftLength];
            _fftArgs = new FftEventArgs(_fftBuffer);
        }

        public void Add(float value)
        {
            if (!PerformFFT || FftCalculated == null)
            {
                return;
            }
            _fftBuffer[fftPos].X = (float)(value * FastFourierTransform.HannWindow(fftPos, _fftLength));
            _fftBuffer[fftPos].Y = 0;
            fftPos++;
            if (fftPos >= _fftLength)
            {
                fftPos = 0;
                FastFourierTransform.FFT(true, _m, _fftBuffer);
                FftCalculated(this, _fftArgs);
            }
        }
    }
}

/*
 * Listens to what an active output device is playing through WASAPI loopback and passes the first
 * 32-bit float of each audio frame to a SampleAggregator, whose FFT results reach the handlers
 * added by assignEventHandler. The constructor picks the device by friendly name, and startCapture
 * and stopCapture switch recording on and off. Each stop swaps in a fresh capture object for the
 * next start. While the device keeps sending empty buffers, the aggregator is reset and fed a
 * window of zeros, so silence shows up as music off.
 */
using System;
using System.Windows.Threading;
using System.Windows.Controls;
using System.Windows;
using Microsoft.Win32;
using System.IO.Ports;
using System.Windows.Media.Animation;
using System.Media;
using System.Timers;
using NAudio.Wave;
using NAudio.CoreAudioApi;

namespace CalleVan
{
    public class SoundCapture
    {
        
        /// <summary>
        /// Static fields are set before any instance field, so this aggregator is built with the
        /// fftLength of 1024 below.
        /// </summary>
        public SampleAggregator sampleAggregator = new SampleAggregator(fftLength);
        
        public bool isCapturing { get; set; }

        private WasapiLoopbackCapture CaptureInstance;
        private MMDevice _device;
        private bool bMusicOn = true;
        /// <summary>
        /// Counts empty callbacks in a row while music is on; any recorded sample sets it back to
        /// zero.
        /// </summary>
        private int _nMusicOffCounts;

        public static int fftLength = 1024;


        /// <summary>
        /// If no active render endpoint has exactly this friendly name, CaptureInstance stays null
        /// and startCapture does nothing.
        /// </summary>
        public SoundCapture(String soundCard)
        {
            isCapturing = false;
            sampleAggregator.PerformFFT = true;
            var enumerator = new MMDeviceEnumerator();

            foreach (var endpoint in enumerator.EnumerateAudioEndPoints(DataFlow.Render, DeviceState.Active))
            {
                if (endpoint.FriendlyName == soundCard)
                {
                    _device = endpoint;
                    CaptureInstance = new WasapiLoopbackCapture(endpoint);
                    CaptureInstance.DataAvailable += waveIn_DataAvailable;
                    // The capture is disposed when recording stops; stopCapture puts a new one on
                    // the same device in its place, so capture can be started again.
                    CaptureInstance.RecordingStopped += captureStopped;
                    break;
                }
            }
        }
        private void captureStopped(object s, StoppedEventArgs a)
        {
            WasapiLoopbackCapture loopback = s as WasapiLoopbackCapture;
            loopback.Dispose();
        }

        public void assignEventHandler(EventHandler<FftEventArgs> func)
        {
            sampleAggregator.FftCalculated += func;
        }

        public void startCapture()
        {
            if (CaptureInstance != null)
            {
                try
                {
                    CaptureInstance.StartRecording();
                    isCapturing = true;
                }
                catch (System.Runtime.InteropServices.COMException ex)
                {
                    Console.WriteLine(ex.Message);
                    ModernMessageBoxLib.QModernMessageBox.Show("Fail to work with the selected sound card", "Music Effect", ModernMessageBoxLib.QModernMessageBox.QModernMessageBoxButtons.OK, ModernMessageBoxLib.ModernMessageboxIcons.Error, true);
                    CaptureInstance.Dispose();
                }
            }
        }

        private void waveIn_DataAvailable(object sender, WaveInEventArgs e )
        {
            WasapiLoopbackCapture captureInstance = sender as WasapiLoopbackCapture;
            byte[] buffer = e.Buffer;
            int bytesRecorded = e.BytesRecorded;
            // Stepping by BlockAlign reads only the first channel of each frame; for two-channel
            // 32-bit float audio BlockAlign is 8, so a 3840-byte buffer yields 480 samples.
            int bufferIncrement = captureInstance.WaveFormat.BlockAlign;
            float sample32;
            for (int index = 0; index < bytesRecorded; index += bufferIncrement)
            {
                sample32 = System.BitConverter.ToSingle(buffer, index);
                sampleAggregator.Add(sample32);
                bMusicOn = true;
                _nMusicOffCounts = 0;
            }
            if(bytesRecorded == 0 && bMusicOn)
            {
                _nMusicOffCounts++;
            }
            // After more than 10 empty callbacks, fftPos is reset and fftLength zeros are added so
            // the aggregator's data goes silent; bMusicOn then stops the count until sound
            // returns.
            if(_nMusicOffCounts > 10)
            {
                sampleAggregator.fftPos = 0;
                for(int i = 0; i < fftLength; i++)
                {
                    sampleAggregator.Add(0);
                }
                Console.WriteLine("\tMusic off");
                bMusicOn = false;
                _nMusicOffCounts = 0;
            }
        }
        public void stopCapture()
        {
            // Only a capture that startCapture started without an exception is stopped; otherwise
            // isCapturing is still false and nothing changes.
            if (!isCapturing)
                return;

            if (CaptureInstance != null)
            {
                CaptureInstance.StopRecording();
                CaptureInstance = new WasapiLoopbackCapture(_device);
                CaptureInstance.DataAvailable += waveIn_DataAvailable;
                CaptureInstance.RecordingStopped += captureStopped;
            }
                isCapturing = false;
        }
    }

}

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Numerics;
using System.Runtime.CompilerServices;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using EventArgsLibrary;
using FftSharp.Windows;
using SciChart.Charting.Model.DataSeries;
using SciChart.Data.Model;
using SciChart.Examples.ExternalDependencies.Data;
using Utilities;

namespace WpfSpectrumAnalyzerControlNS
{
    public partial class WpfSpectrumAnalyzer : UserControl
    {
        readonly DispatcherTimer _timer;
        private readonly Random _random = new Random();

        private readonly FFT2 _transform;
        private double samplingFrequency = 512000;  // sampling frequency in Hz
        private readonly XyDataSeries<double, double> _xyDataSeries = new XyDataSeries<double, double>();  // generated x,y points series (x values: frequency buckets, y values: Power)
        /// <summary>
        /// Always 2^LogFFTWindowSize, e.g. 12 gives 4096.
        /// </summary>
        private UInt32 FFTWindowSize;  // FFT window size (2, or power of 2 (2^2, ..., 2^13))


        double[] realTemporalSerieA;
        double[] realTemporalSerieB;
        double[] imaginaryTemporalSerieA;
        double[] imaginaryTemporalSerieB;

        private uint LogFFTWindowSize = 12;  // Log de base 2 of the FFT Window Size (12 corresponds 2^12 = 4096)
        /// <summary>
        /// Must be a power of two so the padded length stays one, since FftSharp's FFT needs a
        /// power-of-two input.
        /// </summary>
        private int ZeroPaddingFactor = 2;   // Value used to multiply FFTWindow Size

        private enum FFTWindowType
        {
            None = 0,
            Hamming = 1,
            Hann = 2,
            BlackmanHarris = 3
        }
        private FFTWindowType FFTWindowTypeSelected = FFTWindowType.Hamming;  // tapering window

        /// <summary>
        /// While one buffer fills, the other already holds the carried-over tail. A full buffer is
        /// cloned into the queue so both arrays can keep being reused.
        /// </summary>
        private bool isASerieActive = true;  // boolean to control usage of two buffers (serie A or serie B) 
        private int dataSerieIndex = 0;   // Index used in unwrapping input buffer

        private double overlappingFactor = 0.0; // Factor beetween (0,1) used to compute FFT on overlapping buffer.
                                                // [Sample #0----Sample #(FFTWindowSize-1)]...[Sample #(FFTWindowSize*(overlappingFactor-1))....Sample#(FFTWindowSize*overlappingFactor)] 
        Queue<double[]> SeriesforFFT = new Queue<double[]>();

        /// <summary>
        /// Constructot of the spectrum analyzer
        /// </summary>

        public WpfSpectrumAnalyzer()
        {
            InitializeComponent();

            _transform = new FFT2();

            Init(LogFFTWindowSize, ZeroPaddingFactor);


            // create parallel thread for FFT real time processing
            var threadHandling = new Thread(() =>
            {
                // Polls every 5 ms. As a background thread it does not keep the process alive.
                while (true)
                {
                    ThreadFFTOperation();
                    // Slow processing to save sources
                    Thread.Sleep(5);
                }
            });
 
            threadHandling.SetApartmentState(ApartmentState.STA);
            threadHandling.Priority = ThreadPriority.Lowest;
            threadHandling.IsBackground = true;
            threadHandling.Start();
        }


        ///<summary> Initlaize spectrum analyzer parameters</summary> 
       
        private void Init(uint LogWndSize, int zeroPaddingFactor)
        {
            LogFFTWindowSize = LogWndSize;
            ZeroPaddingFactor = zeroPaddingFactor;
            _transform.init(LogFFTWindowSize);
            FFTWindowSize = (UInt32)Math.Pow(2, LogFFTWindowSize);
            ((MelLabelProvider)sciChartSpectrumAnalyzer.XAxis.LabelProvider).SetMaxFrequency(samplingFrequency / 2);
            ((MelLabelProvider)sciChartSpectrumAnalyzer.XAxis.LabelProvider).SetZeroPaddingFactor(zeroPaddingFactor);

            // Only the first FFTWindowSize entries are ever written, so the rest stay zero as
            // padding. 4096 × 2 = 8192 halves the bin spacing, e.g. 512000 / 8192 = 62.5 Hz.
            realTemporalSerieA = new double[FFTWindowSize * ZeroPaddingFactor];
            imaginaryTemporalSerieA = new double[FFTWindowSize * ZeroPaddingFactor];

            realTemporalSerieB = new double[FFTWindowSize * ZeroPaddingFactor];
            imaginaryTemporalSerieB = new double[FFTWindowSize * ZeroPaddingFactor];

            // Every Init, including SetFFTWindowSize, resets the window to Hamming and drops an
            // earlier SetFFTWindowType choice.
            FFTWindowTypeSelected = FFTWindowType.Hamming;
        }
        ///<summary> Change LOG FFT Window Size </summary> 
        /// <param name="wndSize">New window size</param>
        /// <remarks>Reset all parameters</remarks>
        public void SetFFTWindowSize(int wndSize)
        {
            // Takes the base-2 log, not the sample count: 12 means 4096 samples.
            Init((uint)wndSize, ZeroPaddingFactor);
        }
        ///<summary> Change sampling frequency </summary> 
        /// <param name="fEch">New sampling frequency</param>
        public void SetSamplingFrequency(double fEch)
        {
            samplingFrequency = fEch;
            // Invoke is synchronous, so the caller blocks until the UI thread has updated the
            // label provider.
            sciChartSpectrumAnalyzer.Dispatcher.Invoke(() =>
            {
                ((MelLabelProvider)sciChartSpectrumAnalyzer.XAxis.LabelProvider).SetMaxFrequency(samplingFrequency / 2);
            });
        }

        ///<summary> Private method used in debug mode to simulate serie A</summary> 
        private void SimulateDataSeries()
        {
            // Simulate Serie A
            double noiseLev = 100000;
            for (int i = 0; i < FFTWindowSize; i++)
            {
                realTemporalSerieA[i] = 1.0 * Math.Sin(2.0 * Math.PI * i * 20000 / samplingFrequency)
                                       + 0.1 * Math.Sin(2.0 * Math.PI * i * 150000 / samplingFrequency)
                                       + 0.2 * _random.NextDouble();
                imaginaryTemporalSerieA[i] = 0.0;
            }
        }

        /// <summary> Update buffers A or B with serie of samplings before computing FFT </summary>
        public void UpdateDataSeries(double[] realSerie)
        {
            // With 0, startIndex is FFTWindowSize - 1 and nothing carries over. With 0.5 and 4096,
            // startIndex is 2047, so 2048 samples are copied and filling resumes at index 2048.
            overlappingFactor = 0;


            for (int i = 0; i < realSerie.Length; i++)
            {

                if (isASerieActive)
                {
                    // Only triggers when Init has shrunk the buffers below the current index.
                    if (dataSerieIndex >= realTemporalSerieA.Length) dataSerieIndex = 0;   // safety mechanism
                    realTemporalSerieA[dataSerieIndex] = realSerie[i];
                    if (++dataSerieIndex >= FFTWindowSize)
                    {
                        int startIndex = (int)((1 - overlappingFactor) * (FFTWindowSize - 1));
                        Array.Copy(realTemporalSerieA, startIndex, realTemporalSerieB, 0, (FFTWindowSize - 1) - startIndex);
                        dataSerieIndex = (int)((FFTWindowSize - 1) - startIndex);
                        isASerieActive = false;

                        lock (SeriesforFFT) SeriesforFFT.Enqueue((double[])realTemporalSerieA.Clone());
                    }
                }
                else
                {
                    if (dataSerieIndex >= realTemporalSerieB.Length) dataSerieIndex = 0;  // safety mechanism
                    realTemporalSerieB[dataSerieIndex] = realSerie[i];
                    if (++dataSerieIndex >= FFTWindowSize)
                    {
                        int startIndex = (int)((1 - overlappingFactor) * (FFTWindowSize - 1));
                        Array.Copy(realTemporalSerieB, startIndex, realTemporalSerieA, 0, (FFTWindowSize - 1) - startIndex);
                        dataSerieIndex = (int)((FFTWindowSize - 1) - startIndex);
                        isASerieActive = true;

                        lock (SeriesforFFT) SeriesforFFT.Enqueue((double[])realTemporalSerieB.Clone());
                    }
                }
            }

        }

        /// <summary> Private method used to process the latest queued serie (FFT and display update)</summary>
        private void ThreadFFTOperation()
        {
            // Only this thread dequeues, so a count seen here is still non-zero inside the lock.
            if (SeriesforFFT.Count > 0)
            {
                double[] data;
                lock (SeriesforFFT)
                {
                    while (SeriesforFFT.Count > 1) SeriesforFFT.Dequeue();  // Take new samplings and forget old
                    data = SeriesforFFT.Dequeue();
                }
                ComputeFFT(data);
                UpdateSpectrumAnalyzer();
            }
        }

        /// <summary> Set the type of pondering window.</summary>  
        /// <param name="wndType">None, Hamming (default), Hann, BlackmanHarris</param>
        public void SetFFTWindowType(string wndType)
        {
            switch (wndType)
            {
                case "None": FFTWindowTypeSelected = FFTWindowType.None; break;
                case "Hamming": FFTWindowTypeSelected = FFTWindowType.Hamming; break;
                case "Hann": FFTWindowTypeSelected = FFTWindowType.Hann; break;
                case "BlackmanHarris": FFTWindowTypeSelected = FFTWindowType.BlackmanHarris; break;
                // Any unrecognised name turns windowing off.
                default: FFTWindowTypeSelected = FFTWindowType.None; break;
            }
        }

        /// <summary> Set the maximum value that will be used for y-axis (gain)</summary>
        /// <param name="gain">Max value of y-axis (gain)</param>
        public void SetMaxGain(int gain)
        {
            sciChartSpectrumAnalyzer.YAxis.AutoRange = SciChart.Charting.Visuals.Axes.AutoRange.Never;  //need to set to Never before can update the VisibleRange
            if (sciChartSpectrumAnalyzer.YAxis.VisibleRange != null)
            {
                // Applied only when the new max stays above the current min; otherwise the call
                // does nothing.
                if (gain > (double)sciChartSpectrumAnalyzer.YAxis.VisibleRange.Min)
                    sciChartSpectrumAnalyzer.YAxis.VisibleRange.SetMinMax((double)sciChartSpectrumAnalyzer.YAxis.VisibleRange.Min, (double)gain);
            }
        }

        /// <summary> Set the mininmum value that will be used for y-axis (gain)</summary>
        /// <param name="gain">Min value of y-axis (gain)</param>
        public void SetMinGain(int gain)
        {
            sciChartSpectrumAnalyzer.YAxis.AutoRange = SciChart.Charting.Visuals.Axes.AutoRange.Never;  //need to set to Never before can update the VisibleRange
            if (sciChartSpectrumAnalyzer.YAxis.VisibleRange != null)
            {
                // Applied only when the new min stays below the current max; otherwise the call
                // does nothing.
                if (gain < (double)sciChartSpectrumAnalyzer.YAxis.VisibleRange.Max)
                    sciChartSpectrumAnalyzer.YAxis.VisibleRange.SetMinMax((double)gain, (double)sciChartSpectrumAnalyzer.YAxis.VisibleRange.Max);
            }
        }

        ///<summary> Private method used to compute FFT of a serie.</summary>  
        private void ComputeFFT(double[] realTemporalSerie)
        {
            // Start timing the calculation
            var sw = Stopwatch.StartNew();

            if (realTemporalSerie != null)
            {
                lock (this)
                {
                    // Apply the FFT Window to the samples, not to the zero padding, and compute stop time calculation
                    var samples = realTemporalSerie.Take((int)FFTWindowSize).ToArray();
                    switch (FFTWindowTypeSelected)
                    {

                        case FFTWindowType.Hamming:
                            var hamming = new Hamming();
                            hamming.ApplyInPlace(samples, false);
                            break;

                        case FFTWindowType.Hann:
                            var hanning = new Hanning();
                            hanning.ApplyInPlace(samples, false);
                            break;

                        case FFTWindowType.BlackmanHarris:
                            var blackman = new Blackman();
                            blackman.ApplyInPlace(samples, false);
                            break;

                        default:
                            break;
                    }
                    // Writes the windowed samples back into the head of the queued clone. The
                    // padded tail is unchanged.
                    Array.Copy(samples, realTemporalSerie, samples.Length);
                    Console.WriteLine($"FFT Windowing time: {sw.ElapsedMilliseconds:D2} ms");

                    var fftComplexSpectrum = FftSharp.FFT.ForwardReal(realTemporalSerie);
                    Console.WriteLine($"FFT Spectrum time: {sw.ElapsedMilliseconds:D2} ms");
                    var fftPowerSpectrum   = FftSharp.FFT.Power(fftComplexSpectrum, false);
                    var fftFrequencyScale  = FftSharp.FFT.FrequencyScale(fftPowerSpectrum.Length, samplingFrequency, true);
                    var fftMelSpectrum     = Toolbox.ExtractMelSpectrum(fftFrequencyScale, fftPowerSpectrum, ZeroPaddingFactor);
                    sw.Stop();
                    Console.WriteLine($"FFT total Calcul time: {sw.ElapsedMilliseconds:D2} ms");

                    // The same series object is reused every frame and is handed to the chart on
                    // the UI thread.
                    _xyDataSeries.Clear(); // forget previous content to avoid accumulation in time
                    _xyDataSeries.Append(fftFrequencyScale, fftMelSpectrum);

                    // Raise event
                    OnSpectrum(fftFrequencyScale, fftMelSpectrum);
                }
            }
        }
        /// <summary>
        /// Raised on the FFT worker thread while lock(this) is held. Handlers must dispatch any UI
        /// work themselves.
        /// </summary>
        public event EventHandler<SpectrumArgs> OnSpectrumEvent;

        // Raise the OnSpectrumEvent; called whenever a frequency spectrum is available 
        public virtual void OnSpectrum(double[] freqs, double[] gains)
        {
            // Copying to a local keeps an unsubscribe between the null check and the call from
            // causing a null call.
            EventHandler<SpectrumArgs> handler = OnSpectrumEvent;
            {
                if (handler != null)
                {
                    handler(this, new SpectrumArgs() { freqs = freqs, gains = gains });
                }
            }
        }
        ///<summary> Method used to update the sciChart Spectrum Analyzer UI </summary>
        public void UpdateSpectrumAnalyzer()
        {
            // Background priority and BeginInvoke keep the worker thread from waiting on the UI.
            SpectrumAnalyzerSeries.Dispatcher.BeginInvoke(DispatcherPriority.Background, (Action)(() =>
            {
                SpectrumAnalyzerSeries.DataSeries = _xyDataSeries;
                SpectrumAnalyzerSeries.InvalidateVisual();
            }));
        }

        public void SetTitle(string title)
        {
            titleText.Text = title;
        }


    }

    public class MelLabelProvider : SciChart.Charting.Visuals.Axes.LabelProviders.LabelProviderBase
    {
        double maxFrequency = 0;
        double zeroPaddingFactor = 2;

        public void SetMaxFrequency(double freq)
        {
            maxFrequency = freq;
        }
        public void SetZeroPaddingFactor(int f)
        {
            zeroPaddingFactor = f;
        }

        public override string FormatLabel(IComparable dataValue)
        {
            double maxFreqLin = (double)ParentAxis.VisibleRange.Max / zeroPaddingFactor;
            // Mel value of the top frequency: 256000 Hz gives 2595 × log10(1 + 256000 / 700),
            // about 6654 mel.
            double maxFreqMel = 2595 * Math.Log10(1 + maxFrequency / 700);  // Mel frequency
            // The two divisions by zeroPaddingFactor cancel, so the label is dataValue /
            // VisibleRange.Max × maxFreqMel. Half the visible max gives about 3327 mel.
            double FreqLin = (double)dataValue / zeroPaddingFactor / maxFreqLin * maxFreqMel;  // back to frequency domain (initial frequency)
            // 3327 mel gives 700 × (10^(3327 / 2595) - 1), about 12704 Hz.
            FreqLin = 700 * (Math.Pow(10, FreqLin / 2595) - 1);   // to frequency Hertz
            // Truncates to a multiple of 100: 12704 becomes 12700.
            FreqLin = (int)(FreqLin / 100) * 100;  // round to avoid too many labels
            return (FreqLin).ToString("N0");
        }

        /// <summary>
        /// Cursor labels are always blank.
        /// </summary>
        public override string FormatCursorLabel(IComparable dataValue)
        {
            var date = Convert.ToInt32(dataValue);
            return "";
        }
    }

}

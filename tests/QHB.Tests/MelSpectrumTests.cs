/*
 * Puts a single 20 kHz tone into a 4097-bin spectrum and maps it through
 * Toolbox.ExtractMelSpectrum. It then checks that MelLabelProvider, set for 256 kHz and a padding
 * factor of 2, labels the tone's new position with a frequency near 20 kHz.
 */
using System.Globalization;
using System.Linq;
using SciChart.Charting.Visuals.Axes;
using SciChart.Data.Model;
using Utilities;
using WpfSpectrumAnalyzerControlNS;
using Xunit;

namespace QHB.Tests
{
    public class MelSpectrumTests
    {
        [Fact]
        public void ToneStandsWhereTheMelAxisLabelsItsFrequency()
        {
            // spectre de 4097 raies entre 0 et 256 kHz (FFT de 8192 points à 512 kHz), une raie à 20 kHz
            double[] freqs = Enumerable.Range(0, 4097).Select(i => i * 62.5).ToArray();
            double[] power = new double[freqs.Length];
            // Bin 320 x 62.5 Hz = 20000 Hz.
            power[320] = 1;

            double[] mel = Toolbox.ExtractMelSpectrum(freqs, power, 2);

            MelLabelProvider labels = new MelLabelProvider();
            labels.SetMaxFrequency(256000);
            labels.SetZeroPaddingFactor(2);
            NumericAxis xAxis = new NumericAxis { VisibleRange = new DoubleRange(0, 256000) };
            xAxis.LabelProvider = labels;
            // The tone is found where the Mel spectrum holds exactly 1.0. Its label, parsed with
            // the current culture's thousands separator, must fall between 19900 and 20000, and
            // its position must lie past 640.
            int tonePosition = System.Array.IndexOf(mel, 1.0);
            double label = double.Parse(labels.FormatLabel(freqs[tonePosition]), NumberStyles.AllowThousands, CultureInfo.CurrentCulture);
            Assert.InRange(label, 19900, 20000);
            Assert.True(tonePosition > 320 * 2);  // l'échelle Mel étire les basses fréquences
        }
    }
}

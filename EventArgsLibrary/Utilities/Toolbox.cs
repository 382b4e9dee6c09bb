using System;

namespace Utilities
{
    public static class Toolbox
    {
        /// <summary>
        /// Mise à l'échelle d'un échantillon IMU : le time stamp est gardé, chaque axe brut vaut raw * scale / 32768
        /// </summary>
        public static IMUData Normalize(RAWIMUData raw, byte scale, byte sr)
        {
            return new IMUData()
            {
                timeStamp = raw.timeStamp,
                accelX = Scale(raw.accelX, scale),
                accelY = Scale(raw.accelY, scale),
                accelZ = Scale(raw.accelZ, scale),
                gyroX = Scale(raw.gyroX, scale),
                gyroY = Scale(raw.gyroY, scale),
                gyroZ = Scale(raw.gyroZ, scale),
                magX = Scale(raw.magX, scale),
                magY = Scale(raw.magY, scale),
                magZ = Scale(raw.magZ, scale)
            };
        }

        /// <summary>
        /// Mise à l'échelle d'un échantillon 3 axes : le time stamp est gardé, chaque axe brut vaut raw * scale / 32768
        /// </summary>
        public static SensorXYZData Normalize(RAWXYZData raw, float sr, byte scale)
        {
            return new SensorXYZData()
            {
                timeStamp = raw.timeStamp,
                X = Scale(raw.X, scale),
                Y = Scale(raw.Y, scale),
                Z = Scale(raw.Z, scale)
            };
        }

        /// <summary>
        /// Example: raw 16384 with scale 4 gives 2.0. The result is in the units of scale.
        /// </summary>
        static double Scale(short raw, byte scale)
        {
            // -32768 gives exactly -scale, while 32767 gives slightly less than +scale.
            return raw * (double)scale / 32768;
        }

        static double HzToMel(double f)
        {
            // Mel scale formula: 1000 Hz gives about 1000 mel, and 8000 Hz about 2840 mel.
            return 2595 * Math.Log10(1 + f / 700);
        }

        /// <summary>
        /// Spectre en échelle Mel : pour chaque fréquence freqs[i], la puissance à la fréquence dont la valeur Mel
        /// est à la même fraction de la plage Mel que freqs[i] de la plage linéaire (inverse de MelLabelProvider.FormatLabel)
        /// </summary>
        public static double[] ExtractMelSpectrum(double[] freqs, double[] power, int zeroPaddingFactor)
        {
            // The last element of freqs is taken as the maximum frequency. An empty array throws.
            double maxFreq = freqs[freqs.Length - 1];
            double maxMel = HzToMel(maxFreq);
            double[] melSpectrum = new double[freqs.Length];
            for (int i = 0; i < freqs.Length; i++)
            {
                // Example with maxFreq 8000: freqs[i] = 4000 is half the Mel range (1420 mel),
                // which maps back to about 1768 Hz.
                double freq = 700 * (Math.Pow(10, freqs[i] / maxFreq * maxMel / 2595) - 1);  // back to frequency Hertz
                // Maps the frequency onto the index range of power, which may differ in length
                // from freqs. freqs[i] = maxFreq gives the last index.
                int index = (int)Math.Round(freq / maxFreq * (power.Length - 1));
                melSpectrum[i] = power[index];
            }
            return melSpectrum;
        }
    }
}

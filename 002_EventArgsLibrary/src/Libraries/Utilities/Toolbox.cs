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

        static double Scale(short raw, byte scale)
        {
            return raw * (double)scale / 32768;
        }
    }
}

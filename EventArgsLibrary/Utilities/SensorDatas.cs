using System;

namespace Utilities
{
    /// <summary>
    /// Point (x, y) : temps et valeur d'un échantillon
    /// </summary>
    public struct PointD
    {
        /// <summary>
        /// X holds the time and Y the sample value when used for channel samples.
        /// </summary>
        public double X;
        public double Y;

        public PointD(double x, double y)
        {
            X = x;
            Y = y;
        }
    }

    /// <summary>
    /// Classe de base des données capteurs brutes
    /// </summary>
    public class Data
    {
    }

    /// <summary>
    /// Echantillon brut de l'unité IMU (accéléromètre, gyroscope, magnétomètre)
    /// </summary>
    public class RAWIMUData : Data
    {
        /// <summary>
        /// Raw time stamp. Normalize copies it into the double field without changing units.
        /// </summary>
        public uint timeStamp;
        /// <summary>
        /// Signed 16-bit counts. Scale maps the range -32768..32767 onto about -scale..+scale.
        /// </summary>
        public short accelX, accelY, accelZ;
        public short gyroX, gyroY, gyroZ;
        public short magX, magY, magZ;
    }

    /// <summary>
    /// Echantillon de l'unité IMU mis à l'échelle
    /// </summary>
    public class IMUData
    {
        /// <summary>
        /// Time stamp copied unchanged from RAWIMUData.timeStamp.
        /// </summary>
        public double timeStamp;
        public double accelX, accelY, accelZ;
        public double gyroX, gyroY, gyroZ;
        public double magX, magY, magZ;
    }

    /// <summary>
    /// Echantillon brut d'un capteur 3 axes
    /// </summary>
    public class RAWXYZData
    {
        public uint timeStamp;
        /// <summary>
        /// Signed 16-bit counts, scaled per axis like the IMU axes.
        /// </summary>
        public short X, Y, Z;
    }

    /// <summary>
    /// Echantillon d'un capteur 3 axes mis à l'échelle
    /// </summary>
    public class SensorXYZData
    {
        public double timeStamp;
        public double X, Y, Z;
    }

    public class LightData
    {
        public double timeStamp;
        /// <summary>
        /// Raw unsigned counts from 0 to 65535 for each channel.
        /// </summary>
        public ushort ch0;
        public ushort ch1;
    }

    public class PressureData
    {
        public double timeStamp;
        public float pressure;
    }

    public class TemperatureData
    {
        public double timeStamp;
        public float temperature;
    }

    /// <summary>
    /// Données d'un fix GPS
    /// </summary>
    public class GPSDatas
    {
        /// <summary>
        /// Date of the fix; the other fields describe that fix.
        /// </summary>
        public DateTime dateOfFix;
        public bool fix;
        public byte fixQuality;
        public float latitude;
        public char latitudeDirection;
        public float longitude;
        public char longitudeDirection;
        public float speed;
        public float angle;
        public float altitude;
        public byte satellites;
        public byte antenna;
    }
}

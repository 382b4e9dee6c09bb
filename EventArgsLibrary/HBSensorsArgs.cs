using System;

namespace EventArgsLibrary
{
    /// <summary>
    /// EventArgs de transfert des données de configuration d'un capteur
    /// </summary>
    public class QHBSensorConfigArgs : EventArgs
    {
        /// <summary>
        /// Type du capteur
        /// </summary>
        public Constants.SensorType sensorType;
        /// <summary>
        /// Identifiant du capteur
        /// </summary>
        public byte id;
        /// <summary>
        /// Echelle de gain du capteur
        /// </summary>
        public float rangeScale;
        /// <summary>
        /// Fréquence d'échantillonnage du capteur
        /// </summary>
        public float samplingFreq;
    }

    /// <summary>
    /// EventArgs de transfert des données de configuration des capteurs de QHB
    /// </summary>
    public class QHBSensorsConfigArgs : EventArgs
    {
        /// <summary>
        /// Gain du capteur de lumière
        /// </summary>
        public int lightSensorGain;
        /// <summary>
        /// Temps d'intégration du capteur de lumière
        /// </summary>
        public int lightSensorIntegrationTime;
        /// <summary>
        /// Fréquence d'échantillonnage du capteur de pression
        /// </summary>
        public float pressureSensorFraq;
        /// <summary>
        /// Fréquence d'échantillonnage du capteur d'accélération
        /// </summary>
        public float accelSensorFreq;
        /// <summary>
        /// Range du capteur d'accélération
        /// </summary>
        public float accelSensorRange;
        /// <summary>
        /// Fréquence d'échantillonnage du capteur gyroscopique
        /// </summary>
        public float gyroSensorFreq;
        /// <summary>
        /// Range du capteur gyroscopique
        /// </summary>
        public float gyroSensorScale;
        /// <summary>
        /// Fréquence d'échantillonnage de la boussole
        /// </summary>
        public float magSensorFreq;
        /// <summary>
        /// Range de la boussole
        /// </summary>
        public float magSensorScale;
    }
}

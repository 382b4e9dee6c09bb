using System;
using System.Collections.Generic;
using Utilities;

namespace EventArgsLibrary
{
    /// <summary>
    /// Un EventArgs pour le transfert d'informations sur les données de la carte d'acquisition
    /// </summary>
    public class QHBAudioDatasArgs : EventArgs
    {
        /// <summary>
        /// Intervalle de temps entre deux relevés de données de la carte d'acquisition
        /// </summary>
        public double deltaT;
        /// <summary>
        /// Echantillons de chaque voie (temps, valeur normalisée)
        /// </summary>
        public List<PointD> chan1Samples;
        /// <summary>
        /// Channels 2 to 6 use the same (time, value) layout as chan1Samples, one list per channel.
        /// </summary>
        public List<PointD> chan2Samples;
        public List<PointD> chan3Samples;
        public List<PointD> chan4Samples;
        public List<PointD> chan5Samples;
        public List<PointD> chan6Samples;
    }

    /// <summary>
    /// Un EventArgs pour le transfert de données de QHB
    /// </summary>
    public class QHBDatasArgs : EventArgs
    {

    }

    /// <summary>
    /// Un EventArgs pour le transfert de données de l'unité IMU QHB
    /// </summary>
    public class QHBIMUDataArgs : EventArgs
    {
        /// <summary>
        /// IMUData is the scaled form that Toolbox.Normalize builds from RAWIMUData, with each axis
        /// equal to raw * scale / 32768.
        /// </summary>
        public IMUData data;
    }

    /// <summary>
    /// Un EventArgs pour le transfert de données X, Y, Z de QHB
    /// </summary>
    public class QHBXYZDataArgs : EventArgs
    {
        /// <summary>
        /// SensorXYZData is the scaled form that Toolbox.Normalize builds from RAWXYZData. The time
        /// stamp is copied unchanged.
        /// </summary>
        public SensorXYZData data;
    }

    /// <summary>
    /// Un EventArgs pour le transfert des données du capteur de lumière
    /// </summary>
    public class QHBLightDataArgs : EventArgs
    {
        /// <summary>
        /// Carries the two raw light channels as 16-bit counts; no conversion is applied to them in
        /// LightData.
        /// </summary>
        public LightData data;
    }

    /// <summary>
    /// EventArgs de transert des données du capteur de pression
    /// </summary>
    public class QHBPressureDataArgs : EventArgs
    {
        /// <summary>
        /// The pressure value and its time stamp travel as stored in PressureData.
        /// </summary>
        public PressureData data;
    }

    /// <summary>
    /// Un EventArgs pour le transfert des données du capteur de température
    /// </summary>
    public class QHBTemperatureDataArgs : EventArgs
    {
        /// <summary>
        /// The temperature value and its time stamp travel as stored in TemperatureData.
        /// </summary>
        public TemperatureData data;
    }

    /// <summary>
    /// Un EventArgs pour le transfert de données GPS de QHB
    /// </summary>
    public class QHBGPSDataArgs : EventArgs
    {
        /// <summary>
        /// One GPS fix per event; the fix field tells whether the position values are meaningful.
        /// </summary>
        public GPSDatas datas;
    }

    /// <summary>
    /// Un EventArgs pour le transfert d'un message décodé
    /// </summary>
    public class MessageDecodedArgs : EventArgs
    {
        /// <summary>
        /// Fonction du message
        /// </summary>
        public int MsgFunction { get; set; }
        /// <summary>
        /// longueur du payload du message, s'il existe
        /// </summary>
        public int MsgPayloadLength { get; set; }
        /// <summary>
        /// Payload du message, s'il existe
        /// </summary>
        public byte[] MsgPayload { get; set; }
    }

    /// <summary>
    /// Permet le transfert d'un tableau d'octet contenant un message encodé
    /// </summary>
    public class MessageEncodedArgs : EventArgs
    {
        /// <summary>
        /// Tableau d'octets contenant le message encodé
        /// </summary>
        public byte[] Msg { get; set; }
    }

    /// <summary>
    /// Permet le transfert d'un message à envoyer à QHB
    /// </summary>
    public class MessageToQHBArgs : EventArgs
    {
        /// <summary>
        /// Fonction du message
        /// </summary>
        public ushort MsgFunction { get; set; }
        /// <summary>
        /// Longueur du payload du message, s'il existe
        /// </summary>
        public ushort MsgPayloadLength { get; set; }
        /// <summary>
        /// Payload du message, s'il existe
        /// </summary>
        public byte[] MsgPayload { get; set; }
    }

    /// <summary>
    /// Permet le transfert d'une varible de type bool
    /// </summary>
    public class BoolEventArgs : EventArgs
    {
        /// <summary>
        /// Lower-case name kept as is. MsgGenerator reads it to build the one-byte GPS
        /// enable/disable payload (1 or 0).
        /// </summary>
        public bool value { get; set; }
    }

    /// <summary>
    /// Permet le transfert des informations de statut de QHB
    /// </summary>
    public class QHBStatusEventArgs : EventArgs
    {
        /// <summary>
        /// Fréquence d'échatillonnage
        /// </summary>
        public uint samplingFreq;
        /// <summary>
        /// Nombre de voies enregistrées
        /// </summary>
        public int nbChanUsed;
        /// <summary>
        /// Résolution en bits des échantillons
        /// </summary>
        public int resolution;
        /// <summary>
        /// Date et heure
        /// </summary>
        public DateTime boardDT;
        /// <summary>
        /// UUID
        /// </summary>
        public byte[] UUID;
        /// <summary>
        /// QHB est-il en mode acquisition ?
        /// </summary>
        public bool isRecording;
        /// <summary>
        /// Nombre de paquets complets reçus de la Red Pitaya
        /// </summary>
        public uint spiPacketReceived;
        /// <summary>
        /// Version du firmware
        /// </summary>
        public ushort FWVersion;
        /// <summary>
        /// Tension batterie
        /// </summary>
        public ushort battVoltageMV;
    }

    /// <summary>
    /// Permet le transfert des informations de configuration de QHB
    /// </summary>
    public class QHBConfigEventArgs : EventArgs
    {
        /// <summary>
        /// Fréquence d'échatillonnage
        /// </summary>
        public uint samplingFreq;
        /// <summary>
        /// Nombre de voies enregistrées
        /// </summary>
        public int nbChanUsed;
        /// <summary>
        /// Résolution en bits des échantillons
        /// </summary>
        public int resolution;
        /// <summary>
        /// Filtre hardware actif
        /// </summary>
        public int filterSelection;
        /// <summary>
        /// Date et heure
        /// </summary>
        public DateTime boardDT;
        /// <summary>
        /// Etat de l'utilisation ou non d'un intervalle de temps pour démarrer/arrêter un enregistrement
        /// </summary>
        public bool useTimeInterval;
        /// <summary>
        /// Etat de démarrage/arrêt automatique d'un enregistrement en fonction de l'intervalle de temps
        /// </summary>
        public bool autoStart;
        /// <summary>
        /// Durée d'enregistrement, en minute, d'après l'intervalle de temps
        /// </summary>
        public int recordTime;
        /// <summary>
        /// Durée d'attente, en minute, entre deux enregistrements, d'après l'intervalle de temps
        /// </summary>
        public int stoppingTime;
        /// <summary>
        ///Durée en minute de mise en écoute de QHB
        /// </summary>
        public int sleepTime;
        /// <summary>
        /// Durée d'attente, en minute entre deux cycles sleep-wakeup
        /// </summary>
        public int bootTime;
        /// <summary>
        /// Taille maximale d'un fichier
        /// </summary>
        public int fileSizeLimit;
        /// <summary>
        /// Destination de l'enregistrement
        /// </summary>
        public byte storageTarget;
}

    /// <summary>
    /// Permet le transfert d'une instance de type string
    /// </summary>
    public class StringEventArgs : EventArgs
    {
        /// <summary>
        /// Chaine contenue dans l'EventArgs
        /// </summary>
        public string value { get; set; }
    }

    /// <summary>
    /// Un EventArgs pour le transfert d'informations
    /// </summary>
    public class SpeedConsigneToMotorArgs : EventArgs
    {
        /// <summary>
        /// Tension motrice fournie au moteur
        /// </summary>
        public double V { get; set; }
        /// <summary>
        /// Numéro du moteur
        /// </summary>
        public byte MotorNumber { get; set; }
    }

    /// <summary>
    /// Permet le transfert d'une variable de type Int32
    /// </summary>
    public class Int32EventArgs : EventArgs
    {
        /// <summary>
        /// Eléments tansportés
        /// </summary>
        public int value { get; set; }
    }

    /// <summary>
    /// Carries a date and time. GenerateMessageSetBoardTime sends its Year to Second fields exactly
    /// as held, with no time-zone conversion.
    /// </summary>
    public class DateTimeEventArgs : EventArgs
    {
        /// <summary>
        /// Only whole seconds are sent to the board; milliseconds are dropped.
        /// </summary>
        public DateTime value { get; set; }
    }
}

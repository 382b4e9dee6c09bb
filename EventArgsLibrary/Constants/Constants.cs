namespace Constants
{
    /// <summary>
    /// Fonctions des messages reçus de la carte (valeurs distinctes de CommandFromRespi : même switch)
    /// </summary>
    public enum CommandToRespi
    {
        /// <summary>
        /// Uses the 0x01xx range so it cannot collide with the 0x02xx values of CommandFromRespi.
        /// </summary>
        INPUT_AUDIO_PACKET = 0x0100
    }

    /// <summary>
    /// Fonctions des messages reçus de la carte
    /// </summary>
    public enum CommandFromRespi
    {
        STATUSE = 0x0200,
        ERROR_TEXT = 0x0201,
        OUTPUT_SENSOR_DATA = 0x0202,
        OUTPUT_SENSOR_RT_DATA = 0x0203,
        OUTPUT_GPS_DATA = 0x0204,
        OUTPUT_GPS_PPS = 0x0205
    }

    /// <summary>
    /// Types de capteurs de QHB
    /// </summary>
    public enum SensorType
    {
        IMU = 0,
        ACCELERATION = 1,
        GYRO = 2,
        MAG = 3,
        TEMPERATURE = 4,
        PRESSURE = 5,
        LIGHT = 6
    }

    /// <summary>
    /// Fonctions des messages envoyés à la carte
    /// </summary>
    public static class UnitToBoardMessageFunctions
    {
        public const ushort MSG_START_STOP_CMD = 0x0001;
        public const ushort Bootloader_CMD_ENTER = 0x0002;
        public const ushort MSG_INIT_CREATE_FILE_OVER_TCP = 0x0003;
        public const ushort MSG_APPEND_FILE_OVER_TCP = 0x0004;
        public const ushort MSG_SET_BOARD_TIME = 0x0005;
        public const ushort MSG_RESET_BOARD_TIME = 0x0006;
        public const ushort MSG_CONFIG_SENSORS_CMD = 0x0007;
        public const ushort MSG_ENABLE_DISABLE_GPS = 0x0008;
    }

    /// <summary>
    /// 8 = 1 (start/stop) + 4 (frequency) + 1 (channels) + 1 (resolution) + 1 (filter) bytes.
    /// </summary>
    public static class BoardUnitConfigConstants
    {
        /// <summary>
        /// start/stop, fréquence d'échantillonnage (4), voies, résolution, filtre
        /// </summary>
        public const ushort CONFIGURATION_SIZE_CMD_INIT_STOP = 8;
    }

    /// <summary>
    /// 10 = 1 (type) + 1 (id) + 4 (float range) + 4 (float frequency) bytes.
    /// </summary>
    public static class BoardSensorConfigConstants
    {
        /// <summary>
        /// type, id, range (float), fréquence d'échantillonnage (float)
        /// </summary>
        public const ushort SENSORCONFIG_PAYLOAD_SIZE = 10;
    }

    /// <summary>
    /// One byte per field; storing year minus 2000 keeps it within a byte, covering years 2000 to
    /// 2255.
    /// </summary>
    public static class BoardDateTimeConstants
    {
        /// <summary>
        /// année - 2000, mois, jour, heure, minute, seconde
        /// </summary>
        public const int DATETIME_PAYLOAD_SIZE = 6;
    }

    public static class BoardLifeCycleConstants
    {
        public const bool INIT = true;
        public const bool NOT_INIT = false;
    }
}

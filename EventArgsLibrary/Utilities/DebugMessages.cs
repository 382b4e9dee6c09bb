namespace Utilities
{
    /// <summary>
    /// Fonctions des messages de debug de la carte (WpfDebugConsole)
    /// </summary>
    public enum MsgFunctions
    {
        /// <summary>
        /// Values are 16-bit function codes carried in the frame's function field. They must stay
        /// equal to the codes used by the board.
        /// </summary>
        GetConfiguration = 0x0001,
        Console = 0x0002,
        Debug = 0x0003,
        RecordInfo = 0x0004,
        StateInfo = 0x0005,
        ModemInfo = 0x0006,
        AcousticActivity = 0x0007
    }

    /// <summary>
    /// Etats d'enregistrement de la carte
    /// </summary>
    public enum REC_STATE
    {
        /// <summary>
        /// Explicit numeric values: adding or reordering members must not change them.
        /// </summary>
        SHUTDOWN = 0,
        PREPARING = 1,
        RECORDING = 2,
        STOPPING = 3,
        CNN_DETECTION = 4,
        DATA_SEND = 5,
        PREPARING_FOR_DATA_SEND = 6,
        DATA_SEND_FINISHED = 7,
        IDLE = 8
    }
}

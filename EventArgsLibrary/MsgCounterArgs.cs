using System;

namespace EventArgsLibrary
{
    /// <summary>
    /// Permet le transfert des compteurs de messages IMU et odométrie
    /// </summary>
    public class MsgCounterArgs : EventArgs
    {
        /// <summary>
        /// The two counters are independent. Either one stays 0 if not set.
        /// </summary>
        public int nbMessageIMU { get; set; }
        public int nbMessageOdometry { get; set; }

    }
}

using System;

namespace EventArgsLibrary
{
    /// <summary>
    /// Classe pour le transfert d'un tableau d'octets
    /// </summary>
    public class DataReceivedArgs : EventArgs
    {
        /// <summary>
        /// Données transférées
        /// </summary>
        public byte[] Data { get; set; }
    }
}

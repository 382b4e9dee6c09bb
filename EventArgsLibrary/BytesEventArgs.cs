using System;

namespace EventArgsLibrary
{
    /// <summary>
    /// Un EventArgs pour le transfert d'un tableau d'octets
    /// </summary>
    public class BytesEventArgs : EventArgs
    {
        /// <summary>
        /// Valeur transférée
        /// </summary>
        public byte[] Value { get; set; }
    }
}

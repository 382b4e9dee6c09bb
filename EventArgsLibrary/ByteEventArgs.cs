using System;

namespace EventArgsLibrary
{
    /// <summary>
    /// Un EventArgs pour le transfert d'une variable de type byte (octet)
    /// </summary>
    public class ByteEventArgs : EventArgs
    {
        /// <summary>
        /// Valeur transférée
        /// </summary>
        public byte Value { get; set; }
    }
}

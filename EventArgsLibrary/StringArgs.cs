using System;

namespace EventArgsLibrary
{
    /// <summary>
    /// Permet le transfert d'une variable de type "string"
    /// </summary>
    public class StringArgs : EventArgs
    {
        /// <summary>
        /// Valeur transférée
        /// </summary>
        public string Value { get; set; }
    }
}

using System;

namespace EventArgsLibrary
{
    /// <summary>
    /// Permet le transfert d'une variable de type Int16
    /// </summary>
    public class Int16EventArgs : EventArgs
    {
        /// <summary>
        /// Carries only -32768 to 32767. Wider values need another EventArgs.
        /// </summary>
        public Int16 value { get; set; }
    }
}

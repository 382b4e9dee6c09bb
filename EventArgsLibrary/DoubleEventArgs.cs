using System;

namespace EventArgsLibrary
{
    /// <summary>
    /// Un EventArgs pour le transfert d'une variable de type double
    /// </summary>
    public class DoubleEventArgs : EventArgs
    {    
            /// <summary>
            /// Variable pour le transfert.
            /// </summary>
            public double Value { get; set; }
    }
}

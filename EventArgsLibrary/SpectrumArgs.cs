using System;

namespace EventArgsLibrary
{
    /// <summary>
    /// Un EventArgs pour le transfert d'informations sur le spectre d'un filtre
    /// </summary>
    public class SpectrumArgs : EventArgs
    {
        /// <summary>
        /// Bandes de fréquences
        /// </summary>
        public double[] freqs;
        /// <summary>
        /// Gains filtres
        /// </summary>
        public double[] gains;
    }
}

using System;

namespace EventArgsLibrary
{
    /// <summary>
    /// Un EventArgs pour définir le nombre de pas d'un moteur et la direction de rotation
    /// </summary>
    public class MotorDoStepsArgs : EventArgs
    {
        /// <summary>
        /// Numéro du moteur
        /// </summary>
        public int motorNum;
        /// <summary>
        /// Nombre de pas transférés, sa valeur peut être positive ou négative, ce qui définit la direction de rotation
        /// </summary>
        public int steps;
    }
}

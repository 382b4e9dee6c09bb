using System;

namespace EventArgsLibrary
{
    /// <summary>
    /// Classe EventArgs pour le transfert des informations sur le fichier en cours d'enregistement
    /// </summary>
    public class FileParametersArgs : EventArgs
    {
        /// <summary>
        /// Both fields stay null until the sender assigns them.
        /// </summary>
        public string fileName;
        public string fileContent;
    }

}

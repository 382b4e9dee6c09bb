using System;

namespace EventArgsLibrary
{
    /// <summary>
    /// Classe permettant les transferts des paramètres d'acquisition d'un objet "Launcher" vers les instances "Logger"
    /// </summary>
    public class AcqParametersArgs : EventArgs
    {
        /// <summary>
        /// Résolution en bit des échantillons
        /// </summary>
        public int resolution;
        /// <summary>
        /// Fréquence d'échantillonnage
        /// </summary>
        public int samplingFrequency;
        /// <summary>
        /// Nombre de voie utilisés
        /// </summary>
        public int chanCount;
        /// <summary>
        /// Etat de démarrage/arrêt de l'enregistrement
        /// </summary>
        public bool start;
        /// <summary>
        /// Sélection du filtrage sur les voies
        /// </summary>
        public byte filterSel;
        /// <summary>
        /// Etat du sauvegarde ou non d'un fichier WAV
        /// </summary>
        public bool saveWAVFile;
        /// <summary>
        /// Etat de sauvegarde ou non des info complémentaire dasn le fichier WAV
        /// </summary>
        public bool saveAdditionnalDatas;
        /// <summary>
        /// durée maximale d'un fichier en minutes
        /// </summary>
        public int fileDurationMinutes;
        /// <summary>
        /// Etat de sortie sur sortie audio
        /// </summary>
        public bool outputAudio { get; set; }
        /// <summary>
        /// Copier un EventArgsAcqPara dans une instance
        /// </summary>
        /// <returns>Le clone</returns>
        public AcqParametersArgs Copy()
        {
            // Every member is a value type (int, bool or byte), so this field-by-field copy shares
            // nothing with the source. Changing the clone never changes the original, and the
            // reverse holds too.
            AcqParametersArgs ap = new AcqParametersArgs();
            ap.resolution = resolution;
            ap.samplingFrequency = samplingFrequency;
            ap.chanCount = chanCount;
            ap.start = start;
            ap.filterSel = filterSel;
            ap.saveWAVFile = saveWAVFile;
            ap.saveAdditionnalDatas = saveAdditionnalDatas;
            ap.fileDurationMinutes = fileDurationMinutes;
            // outputAudio is a property rather than a field, but it is copied the same way.
            ap.outputAudio = outputAudio;
            // Any member added to the class must also be copied above. Otherwise the clone
            // silently keeps its default value (0 or false).
            return ap;
        }
    }
}

/*
 * Plain settings holder for the extractor, with public fields and no logic or checks.
 */
namespace DataExtractor_NS
{
    public class ExtractorParameters
    {
        public bool extractAudioData;
        public bool extractAdditionnalDatas;
        public bool splitAudioFiles;
        /// <summary>
        /// Fields left unset stay false or zero; values are not range-checked here.
        /// </summary>
        public long splitAudioFileSize;
        public bool splitAudioFilesByTime;
        public long splitAudioFilesTime;
    }
}

/*
 * Holds the header fields of a QHB recording as plain public fields, with no parsing or checking
 * of its own.
 */
namespace HighBlueHeader_NS
{
    /// <summary>
    /// Entête d'un enregistrement QHB
    /// </summary>
    public class HighBlueHeader
    {
        public uint headerSize;
        public ushort versionNumber;
        public byte numberOfChan;
        public byte resolutionBits;
        public uint samplingFrequency;
        public uint dmaBlockSize;
        public uint sizeOfAdditionnalDataBuffer;
    }
}

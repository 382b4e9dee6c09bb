/*
 * Writes a PCM WAV file in three steps. CreateWavFile writes a 44-byte header with zero sizes,
 * appendToWAVFile (an event handler) appends raw sample bytes as they arrive, and
 * ActualizeAndCloseFile patches both sizes and closes the file. All three methods lock the same
 * object, so appends from another thread cannot land in the middle of header writes. Bytes that
 * arrive before creation or after closing are dropped, because the writer is null then.
 */
using System.IO;
using System.Text;
using EventArgsLibrary;

namespace WAVUtilities_NS
{
    /// <summary>
    /// Ecriture d'un fichier WAV PCM : entête, échantillons entrelacés, tailles RIFF et data mises à jour à la fermeture
    /// </summary>
    public class WAVSaver
    {
        private BinaryWriter writer;
        private readonly object lockFile = new object();

        public void CreateWavFile(string path, int chanCount, int resolution, uint samplingFrequency)
        {
            lock (lockFile)
            {
                // This is the number of bytes per sample frame. For example, 2 channels at 16 bits
                // give 4, and at 48000 Hz the byte rate is then 192000.
                int blockAlign = chanCount * resolution / 8;
                writer = new BinaryWriter(new FileStream(path, FileMode.Create));
                writer.Write(Encoding.ASCII.GetBytes("RIFF"));
                writer.Write(0);                                    // taille RIFF, écrite à la fermeture
                writer.Write(Encoding.ASCII.GetBytes("WAVEfmt "));
                writer.Write(16);                                   // taille du bloc fmt
                writer.Write((short)1);                             // PCM
                writer.Write((short)chanCount);
                writer.Write(samplingFrequency);
                writer.Write((uint)(samplingFrequency * blockAlign)); // octets par seconde
                writer.Write((short)blockAlign);
                writer.Write((short)resolution);
                writer.Write(Encoding.ASCII.GetBytes("data"));
                writer.Write(0);                                    // taille data, écrite à la fermeture
            }
        }

        public void appendToWAVFile(object sender, BytesEventArgs e)
        {
            lock (lockFile)
            {
                writer?.Write(e.Value);
            }
        }

        public void ActualizeAndCloseFile()
        {
            lock (lockFile)
            {
                if (writer == null)
                    return;
                // The RIFF size leaves out the 8 bytes of the RIFF tag and its size field. The
                // data size, stored at offset 40, leaves out the whole 44-byte header.
                uint fileLength = (uint)writer.BaseStream.Length;
                writer.Seek(4, SeekOrigin.Begin);
                writer.Write(fileLength - 8);
                writer.Seek(40, SeekOrigin.Begin);
                writer.Write(fileLength - 44);
                writer.Close();
                writer = null;
            }
        }
    }
}

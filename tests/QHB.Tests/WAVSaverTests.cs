/*
 * Runs two audio packets through DataExtractor into WAVSaver, using the extractor's default 4
 * channels of 24 bits. It checks the finished file's 44-byte header and that the samples land
 * interleaved.
 */
using System;
using System.IO;
using System.Linq;
using DataExtractor_NS;
using EventArgsLibrary;
using WAVUtilities_NS;
using Xunit;

namespace QHB.Tests
{
    public class WAVSaverTests
    {
        [Fact]
        public void AudioPacketsAreWrittenInterleavedWithTheRightSizes()
        {
            string path = Path.GetTempFileName();
            try
            {
                // comme Program.StartAcquisition / StopAcquisition, avec les paramètres par défaut de l'extracteur (4 voies, 24 bits)
                DataExtractor extractor = new DataExtractor();
                WAVSaver wavSaver = new WAVSaver();
                extractor.OnNewAudioDataListBytesFromExtractorGeneratedEvent += wavSaver.appendToWAVFile;
                wavSaver.CreateWavFile(path, 4, 24, 512000);
                // Each 24-bit channel block is 16200 bytes (5400 samples of 3 bytes), so channel 2
                // starts at 731 + 16200. The 4 channels fill 64800 bytes.
                byte[] packet = new byte[65531];
                packet[731] = 0x11;                 // voie 1, échantillon 0
                packet[731 + 16200] = 0x22;         // voie 2, échantillon 0
                extractor.ReorganizeAudioDataBloc(null, new BytesEventArgs { Value = packet });
                extractor.ReorganizeAudioDataBloc(null, new BytesEventArgs { Value = packet });
                // The file is read only after this call, and its header sizes must then match the
                // two packets written.
                wavSaver.ActualizeAndCloseFile();

                byte[] wav = File.ReadAllBytes(path);
                // 44 header bytes plus 2 packets x 64800 sample bytes.
                Assert.Equal(44 + 2 * 64800, wav.Length);
                Assert.Equal("RIFF", System.Text.Encoding.ASCII.GetString(wav, 0, 4));
                Assert.Equal(wav.Length - 8, BitConverter.ToInt32(wav, 4));
                Assert.Equal("WAVEfmt ", System.Text.Encoding.ASCII.GetString(wav, 8, 8));
                // The fmt chunk has size 16, PCM format 1, 4 channels and 512000 Hz. Byte rate
                // 512000 x 12 and block align 12 follow from 4 channels x 3 bytes, then 24 bits
                // per sample.
                Assert.Equal(new object[] { 16, (short)1, (short)4, 512000, 512000 * 12, (short)12, (short)24 },
                    new object[] { BitConverter.ToInt32(wav, 16), BitConverter.ToInt16(wav, 20), BitConverter.ToInt16(wav, 22), BitConverter.ToInt32(wav, 24), BitConverter.ToInt32(wav, 28), BitConverter.ToInt16(wav, 32), BitConverter.ToInt16(wav, 34) });
                Assert.Equal("data", System.Text.Encoding.ASCII.GetString(wav, 36, 4));
                Assert.Equal(2 * 64800, BitConverter.ToInt32(wav, 40));
                // Interleaved, channel 1 sample 0 (0x11, 0, 0) is followed by channel 2 sample 0
                // (0x22, 0, 0). The second packet repeats this at 44 + 64800.
                Assert.Equal(new byte[] { 0x11, 0, 0, 0x22, 0, 0 }, wav.Skip(44).Take(6));
                Assert.Equal(new byte[] { 0x11, 0, 0, 0x22, 0, 0 }, wav.Skip(44 + 64800).Take(6));
            }
            finally
            {
                File.Delete(path);
            }
        }
    }
}

/*
 * Checks DataExtractor on its own and behind the decoder and processor. It covers reading a
 * HighBlueHeader from a file, turning an audio packet into per-channel points scaled to plus or
 * minus one, interleaving planar sample blocks, and raising sensor events that become XML
 * elements. Samples in an audio packet start at byte 731, laid out planar and little-endian: all
 * of channel 1, then channel 2, and so on. The sampling frequency, channel count and resolution
 * from the status decide how a packet is cut and how far apart its points are.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;
using Constants;
using DataExtractor_NS;
using EventArgsLibrary;
using HighBlueHeader_NS;
using MessageDecoder;
using MessageProcessor;
using XMLManager;
using Xunit;
using static QHB.Tests.Frames;

namespace QHB.Tests
{
    public class DataExtractorTests
    {
        readonly DataExtractor extractor = new DataExtractor();

        /// <summary>
        /// Each test starts from cleared extraction time stamps, so its sensor frames are not held
        /// back by time stamps seen earlier.
        /// </summary>
        public DataExtractorTests()
        {
            extractor.ResetExtractionTimeStamps();
        }

        /// <summary>
        /// ExtractHighBlueHeader reads from a FileStream, so the bytes go through a temporary file.
        /// The finally block deletes it even when extraction throws, as it does in the bad-size
        /// cases.
        /// </summary>
        static HighBlueHeader ReadHeader(DataExtractor extractor, byte[] file)
        {
            string path = Path.GetTempFileName();
            File.WriteAllBytes(path, file);
            try
            {
                using (FileStream stream = File.OpenRead(path))
                    return extractor.ExtractHighBlueHeader(stream);
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void HeaderIsReadAndABadSizeIsRefused()
        {
            // Sixteen bytes follow the size word: version 0x0003, 4 channels, 24 bits, then the
            // sampling frequency, DMA block size and additional buffer size, each as a big-endian
            // 32-bit value.
            byte[] header = new byte[] { 0x00, 0x03, 4, 24 }.Concat(BigEndian(512000u)).Concat(BigEndian(64800u)).Concat(BigEndian(729u)).ToArray();
            // The leading size of 16 counts exactly those bytes; the 10 trailing bytes are never
            // read.
            HighBlueHeader h = ReadHeader(extractor, BigEndian(16u).Concat(header).Concat(new byte[10]).ToArray());
            Assert.Equal(new uint[] { 16, 3, 4, 24, 512000, 64800, 729 },
                new uint[] { h.headerSize, h.versionNumber, h.numberOfChan, h.resolutionBits, h.samplingFrequency, h.dmaBlockSize, h.sizeOfAdditionnalDataBuffer });

            // A size of 8 is below the 16 bytes of fields, and 17 runs one byte past the end of
            // this file. Both are refused with InvalidDataException.
            Assert.Throws<InvalidDataException>(() => ReadHeader(extractor, BigEndian(8u).Concat(header).ToArray()));
            Assert.Throws<InvalidDataException>(() => ReadHeader(extractor, BigEndian(17u).Concat(header).ToArray()));
        }

        [Fact]
        public void AudioPacketGivesChannelSamplesAndSensorDataForTheXMLFile()
        {
            // chaîne de Program : décodeur -> processeur -> extracteur
            MsgDecoder decoder = new MsgDecoder();
            MsgProcessor processor = new MsgProcessor();
            decoder.OnAudioDataBlockDecodedEvent += processor.ProcessDecodedMessage;
            decoder.OnMessageDecodedEvent += processor.ProcessDecodedMessage;
            processor.OnStatusFromQHBGeneratedEvent += extractor.OnParametersChanged;
            processor.OnInputAudioPacketFromQHBGeneratedEvent += extractor.ReorganizeAudioDataBlocAsDoubleList;
            QHBAudioDatasArgs audio = null;
            extractor.OnNewAudioDataListDoubleFromExtractorGeneratedEvent += (s, e) => audio = e;
            // écritures XML de Program
            XmlDocument xmlDoc = XmlManager.CreateXMLDocument();
            extractor.OnNewAccelDataFromExtractorGeneratedEvent += (s, d) => xmlDoc.DocumentElement.AppendChild(XmlManager.AddAccelData(0, d.data.timeStamp, d.data.X, d.data.Y, d.data.Z, xmlDoc));
            extractor.OnNewPressureDataFromExtractorGeneratedEvent += (s, d) => xmlDoc.DocumentElement.AppendChild(XmlManager.AddPressureData(0, d.data.timeStamp, d.data.pressure, xmlDoc));
            extractor.OnNewGPSPPSFromExtractorGeneratedEvent += (s, d) => xmlDoc.DocumentElement.AppendChild(XmlManager.AddGPSPPS(d.Value, xmlDoc));

            // The 29-byte status payload holds 16000 Hz big-endian, 2 channels and 16 bits, with
            // the rest zero.
            byte[] status = BigEndian(16000u).Concat(new byte[] { 2, 16 }).Concat(new byte[23]).ToArray();
            // 65531 bytes = 731 bytes before the samples plus 2 channels x 16200 samples x 2 bytes
            // (64800), so the samples end exactly with the packet.
            byte[] packet = new byte[65531];
            // These sensor frames ride inside the packet's additional data from byte 1: an
            // accelerometer sample, a 32-bit pressure float and a PPS time stamp of 7.
            byte[] additionnal = Frame((int)CommandFromRespi.OUTPUT_SENSOR_RT_DATA, Accel(40, 8192, 0, -8192))
                .Concat(Frame((int)CommandFromRespi.OUTPUT_SENSOR_RT_DATA, SensorRT(SensorType.PRESSURE, 1, 32, 41000, BitConverter.GetBytes(2.5f))))
                .Concat(Frame((int)CommandFromRespi.OUTPUT_GPS_PPS, new byte[] { 0, 0, 0, 0, 0, 0, 0, 7 })).ToArray();
            additionnal.CopyTo(packet, 1);
            // 16200 échantillons par voie, voie 1 puis voie 2, little-endian
            BitConverter.GetBytes((short)16384).CopyTo(packet, 731);
            BitConverter.GetBytes((short)-32768).CopyTo(packet, 731 + 2);
            BitConverter.GetBytes((short)-8192).CopyTo(packet, 731 + 16200 * 2);
            // The status frame and the audio frame arrive in one buffer, so the decoder has to
            // split them. The status reaches the extractor before the packet it describes.
            decoder.DecodeMsgReceived(null, new DataReceivedArgs { Data = Frame((int)CommandFromRespi.STATUSE, status).Concat(Frame((int)CommandToRespi.INPUT_AUDIO_PACKET, packet)).ToArray() });

            // chan3Samples stays null because the status announced only 2 channels.
            Assert.Equal(16200, audio.chan1Samples.Count);
            Assert.Equal(16200, audio.chan2Samples.Count);
            Assert.Null(audio.chan3Samples);
            // 16-bit samples are divided by 32768: 16384 gives 0.5, -32768 gives -1 and -8192
            // gives -0.25.
            Assert.Equal(new[] { 0.5, -1, 0 }, audio.chan1Samples.Take(3).Select(p => p.Y));
            Assert.Equal(new[] { -0.25, 0 }, audio.chan2Samples.Take(2).Select(p => p.Y));
            // Points are 1/16000 s apart, matching the sampling frequency from the status.
            Assert.Equal(1 / 16000.0, audio.chan1Samples[1].X - audio.chan1Samples[0].X, 9);
            // In the expected XML, the accelerometer's 8192 becomes 4, the pressure time stamp
            // 41000 becomes 41, and PPS 7 becomes 70 ns.
            Assert.Equal("<data><Accel ID=\"0\" TimeStamp=\"40\" ACCX=\"4\" ACCY=\"0\" ACCZ=\"-4\" /><Pressure ID=\"0\" TimeStamp=\"41\" PRESS=\"2.5\" /><GPS_PPS TimeStampNS=\"70\" /></data>",
                xmlDoc.OuterXml);

            // le fichier XML se lit de la même façon quel que soit le séparateur décimal de la machine
            CultureInfo culture = CultureInfo.CurrentCulture;
            // fr-FR writes 2.5 as 2,5, yet the attribute must still read 2.5. The old culture is
            // put back in finally so later tests see it unchanged.
            CultureInfo.CurrentCulture = new CultureInfo("fr-FR");
            try
            {
                Assert.Equal("2.5", XmlManager.AddPressureData(0, 41, 2.5, xmlDoc).GetAttribute("PRESS"));
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
        }

        [Fact]
        public void TwentyFourBitSamplesKeepTheirSign()
        {
            QHBAudioDatasArgs audio = null;
            extractor.OnNewAudioDataListDoubleFromExtractorGeneratedEvent += (s, e) => audio = e;
            // The parameters are set by hand here: 1 channel of 24-bit samples at 16 kHz.
            extractor.OnParametersChanged(null, new QHBStatusEventArgs { samplingFreq = 16000, nbChanUsed = 1, resolution = 24 });
            byte[] packet = new byte[65531];
            // These are three 3-byte samples. 0x800000 gives -8388608, 0x7FFFFF gives 8388607 and
            // 0x400000 gives 4194304; each is divided by 8388608, giving -1, just under 1, and
            // 0.5.
            new byte[] { 0x00, 0x00, 0x80, 0xFF, 0xFF, 0x7F, 0x00, 0x00, 0x40 }.CopyTo(packet, 731);   // little-endian

            extractor.ReorganizeAudioDataBlocAsDoubleList(null, new BytesEventArgs { Value = packet });

            Assert.Equal(new[] { -1, 8388607 / 8388608.0, 0.5 }, audio.chan1Samples.Take(3).Select(p => p.Y));
        }

        [Fact]
        public void PlanarBlockIsInterleaved()
        {
            // 3 voies 24 bits, 2 échantillons par voie
            byte[] planar = Enumerable.Range(0, 18).Select(i => (byte)i).ToArray();
            // The planar input holds channel 0 in bytes 0-5, channel 1 in 6-11 and channel 2 in
            // 12-17, with two 3-byte samples each. The output takes sample 0 of every channel,
            // then sample 1.
            extractor.ReorganizeAudioDataBloc(3, 24, planar, planar.Length, out byte[] interleaved);

            Assert.Equal(new byte[] { 0, 1, 2, 6, 7, 8, 12, 13, 14, 3, 4, 5, 9, 10, 11, 15, 16, 17 }, interleaved);
        }

        [Fact]
        public void ResetExtractionTimeStampsLetsARepeatedTimeStampThrough()
        {
            List<double> accel = new List<double>();
            extractor.OnNewAccelDataFromExtractorGeneratedEvent += (s, d) => accel.Add(d.data.timeStamp);
            byte[] frame = Frame((int)CommandFromRespi.OUTPUT_SENSOR_RT_DATA, Accel(50, 1, 2, 3));

            // The second identical frame is dropped because its time stamp 50 is not newer than
            // the last one. After the reset the same time stamp is accepted again, giving two
            // events.
            extractor.ProcessAdditionnalDataBuffer(frame);
            extractor.ProcessAdditionnalDataBuffer(frame);
            extractor.ResetExtractionTimeStamps();
            extractor.ProcessAdditionnalDataBuffer(frame);

            Assert.Equal(new double[] { 50, 50 }, accel);
        }
    }
}

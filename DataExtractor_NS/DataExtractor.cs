/*
 * Reads a recorder's binary output and turns it into typed data that is republished as events.
 * ExtractHighBlueHeader decodes the length-prefixed file header and leaves the stream just past
 * it. ExtractAdditionnalDataBuffer and ProcessAdditionnalDataBuffer move side-data bytes into the
 * message decoder. The audio paths convert a block stored channel after channel either into
 * interleaved bytes or into per-channel lists of normalized doubles stamped with a running time.
 * Decoded side data goes from the decoder to the processor and then to this class's handlers,
 * which re-raise it from this object; channel count, resolution and sampling rate are shared
 * fields read at the start of each frame.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using HighBlueHeader_NS;
using EventArgsLibrary;
using Utilities;
using MessageDecoder;
using MessageProcessor;

namespace DataExtractor_NS
{
    /// <summary>
    /// Owns one decoder and one processor for its whole lifetime, so their state and the running
    /// sample time persist from frame to frame until one of the reset methods is called. Callers
    /// subscribe to the events declared at the end of this class rather than to the decoder or
    /// processor.
    /// </summary>
    public class DataExtractor
    {
       

        double _samplingFrequency;           // Frequence d'echantillonage des données audio en Hz
        int _resolution;                     // Resolution des echantillions audio en bits
        int _chanCount;                      // Nombre de canaux audio contenus dans les données
        /// <summary>
        /// Running time given to each converted sample, in seconds when the sampling frequency is
        /// in Hz. It grows by 1 / _samplingFrequency per sample index and carries over between
        /// frames, so consecutive frames share one continuous time axis until ResetVirtualTimeStamp
        /// sets it back to 0.
        /// </summary>
        double timeStampVirtual;

        /// <summary>
        /// Public, so callers can feed it bytes directly or subscribe to it; anything it decodes
        /// still goes through the processor wired in the constructor and comes back out as this
        /// class's events.
        /// </summary>
        public MsgDecoder decoder;
        /// <summary>
        /// Receives every message the decoder reports and raises per-sensor events that this class
        /// forwards; its last-timestamp properties are the ones ResetExtractionTimeStamps zeroes.
        /// </summary>
        MsgProcessor processor;

        /// <summary>
        /// Constructeur de la classe DataExtractor
        /// </summary>
        public DataExtractor()
        {
            // These defaults apply until OnParametersChanged supplies values: 512000 Hz, 24-bit
            // samples and 4 channels. They give 5400 samples per channel in a 64800-byte audio
            // block (64800 / (4 × 3)).
            _samplingFrequency = 512000;
            _resolution = 24;
            _chanCount = 4;
            timeStampVirtual = 0;
            // Both objects must exist before the subscriptions below, and the subscriptions must
            // be in place before any bytes are decoded; otherwise messages decoded earlier would
            // have no handler attached.
            decoder = new MsgDecoder();
            processor = new MsgProcessor();

            // Chains the decoder to the processor, so every message the decoder reports is handed
            // to ProcessDecodedMessage.
            decoder.OnMessageDecodedEvent += new EventHandler<MessageDecodedArgs>(processor.ProcessDecodedMessage); 
            // Each processor event below is bound to the matching OnNew...FromExtractor method,
            // which re-raises it with this extractor as sender. Nine kinds are forwarded this way:
            // IMU, accelerometer, gyroscope, magnetometer, light, pressure, temperature, GPS and
            // PPS.
            processor.OnIMUDataFromQHBGeneratedEvent += new EventHandler<QHBIMUDataArgs>(OnNewIMUDataFromExtractor);
            processor.OnAccelDataFromQHBGeneratedEvent += new EventHandler<QHBXYZDataArgs>(OnNewAccelDataFromExtractor);
            processor.OnGyroDataFromQHBGeneratedEvent += new EventHandler<QHBXYZDataArgs>(OnNewGyroDataFromExtractor);
            processor.OnMagDataFromQHBGeneratedEvent += new EventHandler<QHBXYZDataArgs>(OnNewMagDataFromExtractor);
            processor.OnLightDataFromQHBGeneratedEvent += new EventHandler<QHBLightDataArgs>(OnNewLightDataFromExtractor);
            processor.OnPressureDataFromQHBGeneratedEvent += new EventHandler<QHBPressureDataArgs>(OnNewPressureDataFromExtractor);
            processor.OnTemperatureDataFromQHBGeneratedEvent+= new EventHandler<QHBTemperatureDataArgs>(OnNewTemperatureDataFromExtractor);
            processor.OnGPSDataFromQHBGeneratedEvent += new EventHandler<QHBGPSDataArgs>(OnNewGPSDataFromExtractor);
            processor.OnGPSPPSFromQHBGeneratedEvent += new EventHandler<DoubleEventArgs>(OnNewGPSPPSFromExtractor);


        }

        /// <summary>
        /// Extrait l'entête FBH d'un stream binaire lu a partir d'un enregisteur QHB, l'enregisteur est positionné au debut du fichier binaire avant l'extraction
        /// D'abord les 4 premiers octets sont traduit en int afin d'obtenir la taille de la trame entete en octets
        /// Une fois l'extraction faite l'enregisteur est positionné au debut des données
        /// </summary>
        /// <param name="stream">Stream contenant les données du fichier binaire</param>
        /// <returns>Retourne l'objet HighBlueHeader contenant les valeur de l'entete</returns>
        public HighBlueHeader ExtractHighBlueHeader(FileStream stream)
        {
            HighBlueHeader highBlueHeader = new HighBlueHeader(); // Creation d'un objet HighBlueHeader
            
            byte[] tempBuffer = new byte[4]; // Buffer temporaire pour la lecture des 4 premiers octet ou est encodé la longueur de l'entete

            stream.Read(tempBuffer, 0, 4); // Lecture des 4 premiers octets

            highBlueHeader.headerSize = tempBuffer.GetUInt32BigEndian(); // Construction de la longueur de l'entete en octet a partir des 4 premiers octet dans l'ordre BigEndian

            // L'entete doit contenir au moins les 16 octets decodés ci-dessous et ne peut depasser la fin du fichier
            if (highBlueHeader.headerSize < 16 || highBlueHeader.headerSize > stream.Length - stream.Position)
                throw new InvalidDataException("Taille d'entete invalide : " + highBlueHeader.headerSize);

            // The 4-byte length prefix is not counted in headerSize; the header body is the
            // headerSize bytes that follow it. With headerSize 16 the body is file bytes 4 to 19,
            // and the next read on the stream starts at byte 20.
            tempBuffer = new byte[highBlueHeader.headerSize]; // Redefinition de la taille du buffer a l'aide de la lonegueur de l'entete

            stream.Read(tempBuffer, 0, (int)highBlueHeader.headerSize); // Lecture de l'entete, le stream est ensuite positionné au debut des données

            // The offsets below are relative to the header body, not to the file. Bytes 0-1 hold
            // the version, 2 the channel count, 3 the resolution, 4-7 the sampling frequency, 8-11
            // the DMA block size and 12-15 the additional-data size. The size check above
            // guarantees these 16 bytes exist; any further bytes are read past but not decoded.
            highBlueHeader.versionNumber = tempBuffer.GetRange(0, 2).GetUInt16(); // Decodage de la version en fesant une extraction des 2 premier octets du buffers et une conversion en UInt16
            // A single byte, so at most 255 channels can be stated; the audio converters in this
            // class branch on counts 1 to 6.
            highBlueHeader.numberOfChan = tempBuffer[2];
            highBlueHeader.resolutionBits = tempBuffer[3]; // Aucune methode de conversion puisque la valeur tient sur un octet
            // Read big-endian like the length prefix. This header value is not copied into
            // _samplingFrequency, which only OnParametersChanged changes.
            highBlueHeader.samplingFrequency = tempBuffer.GetRange(4, 4).GetUInt32BigEndian();
            highBlueHeader.dmaBlockSize = tempBuffer.GetRange(8, 4).GetUInt32BigEndian(); // Convertit le tableau compris entre index 8 et 12 (qui correspond au 4 octet en question) en uint en utilisant la méthode Extensions.GetUInt32BigEndian()
            highBlueHeader.sizeOfAdditionnalDataBuffer = tempBuffer.GetRange(12, 4).GetUInt32BigEndian();

            // The stream now sits on the first byte after the header body, which is where the next
            // read on it begins.
            return highBlueHeader;
        }

        


        /// <summary>
        /// Zeroes seven last-timestamp properties kept by the processor: gyroscope, light,
        /// magnetometer, PPS, accelerometer, temperature and pressure. No IMU or GPS timestamp is
        /// touched, and timeStampVirtual is left for ResetVirtualTimeStamp.
        /// </summary>
        public void ResetExtractionTimeStamps()
        {
            processor.LastGyroTimeStamp = 0;
            processor.LastLightTimeStamp = 0;
            processor.LastMagTimeStamp = 0;
            processor.LastPPSTimeStampNS = 0;
            processor.LastAccelTimeStamp = 0;
            processor.LastTemperatureTimeStamp = 0;
            processor.LastPressureTimeStamp = 0;
        }

        /// <summary>
        /// Restarts the running sample time at 0, so the next converted sample is stamped 0; the
        /// processor's per-sensor timestamps are left as they are.
        /// </summary>
        public void ResetVirtualTimeStamp()
        {
            timeStampVirtual = 0;
        }

        /// <summary>
        /// Allocates exactly additionnalDataBufferLength bytes and fills them from the stream's
        /// current position, so the caller has to position the stream before calling. A length of 0
        /// gives an empty array and reads nothing.
        /// </summary>
        public void ExtractAdditionnalDataBuffer(FileStream stream, uint additionnalDataBufferLength, out byte[] outputBuffer)
        {
            outputBuffer = new byte[additionnalDataBufferLength];
            stream.Read(outputBuffer, 0, (int)additionnalDataBufferLength);
        }

        /// <summary>
        /// Hands a side-data block straight to the decoder; whatever it decodes reaches subscribers
        /// through the processor and the forwarding handlers. Unlike the frame path in
        /// ReorganizeAudioDataBlocAsDoubleList, no Reset call on the decoder precedes it here.
        /// </summary>
        public void ProcessAdditionnalDataBuffer(byte[] buffer)
        {
            decoder.DecodePayload(buffer);
        }

        /// <summary>
        /// Event-handler form that takes a whole frame in arg.Value, pulls out its audio block,
        /// interleaves it using the current channel count and resolution, and raises the byte-array
        /// event with the result.
        /// </summary>
        public void ReorganizeAudioDataBloc(object sender, BytesEventArgs arg)
        {
            // Fixed audio block size per frame. With the default 4 channels at 24 bits this is
            // 5400 samples per channel; bytes beyond a whole number of chanCount ×
            // bytes-per-sample frames are not placed.
            int payloadsize = 64800;
            byte[] reorganiseBuffer;
            // The audio block begins at frame offset 731, the same offset
            // ReorganizeAudioDataBlocAsDoubleList uses. The fields are narrowed to byte to match
            // the overload below.
            ReorganizeAudioDataBloc((byte)this._chanCount, (byte)this._resolution, arg.Value.GetRange(731, payloadsize), payloadsize, out reorganiseBuffer);
            OnNewAudioDataListBytesFromExtractor(reorganiseBuffer);
        }

        /// <summary>
        /// Converts a block stored channel after channel into frames. In the input, all samples of
        /// channel 0 come first, then all of channel 1, and so on, each channel taking blockSize /
        /// chanCount bytes. In the output, each sample index holds one sample from every channel in
        /// order. The bytes of a sample are copied in their stored order, so endianness is kept.
        /// Channel counts 1 to 6 and resolutions 8, 16 and 24 are handled; any other channel count
        /// returns an all-zero output.
        /// </summary>
        public void ReorganizeAudioDataBloc(byte chanCount, byte resolution, byte[] rawBuffer, long blockSize, out byte[] outputBuffer)
        {
            // The output is the same size as the input block, and rawBuffer must hold at least
            // blockSize bytes.
            outputBuffer = new byte[blockSize];

            // counter is the sample index within a channel and is shared by every branch. Each
            // branch keeps its own output index, which grows by one full frame (chanCount × bytes
            // per sample) per step.
            int counter = 0;
            long maxNbSamplePerChannel = 0;
            switch (chanCount)
            {
                // A single channel is already in frame order, so the block is copied byte for byte
                // whatever the resolution.
                case 1:
                    for(int i = 0;i < blockSize;i++)
                    {
                        outputBuffer[i] = rawBuffer[i];
                    }
                    break;

                case 2:
                    // Samples per channel: with 2 channels at 16 bits and blockSize 8, this is 8 /
                    // (2 × 16 / 8) = 2. chanCount × resolution is multiplied before dividing by 8,
                    // so 24 bits counts exactly 3 bytes.
                    maxNbSamplePerChannel = blockSize / (chanCount * resolution / 8);
                    int index = 0;
                    while (counter < maxNbSamplePerChannel)
                    {
                        switch (resolution)
                        {
                            // One byte per sample: channel 1's copy of sample counter sits
                            // blockSize / chanCount bytes after channel 0's.
                            case 8:
                                outputBuffer[index] = rawBuffer[counter];
                                outputBuffer[index + 1] = rawBuffer[counter + blockSize / chanCount];
                                index = index + 2;
                                counter++;
                                break;

                            // Two bytes per sample, and counter × 2 is the sample's byte offset
                            // inside each channel. With blockSize 8, counter 1 reads raw bytes 2-3
                            // and 6-7 and writes output bytes 4-7.
                            case 16:
                                outputBuffer[index] = rawBuffer[counter * 2];
                                outputBuffer[index + 1] = rawBuffer[counter * 2 + 1];
                                outputBuffer[index + 2] = rawBuffer[counter * 2 + blockSize / chanCount];
                                outputBuffer[index + 3] = rawBuffer[counter * 2 + 1 + blockSize / chanCount];
                                index = index + 4;
                                counter++;
                                break;

                            // Three bytes per sample. With blockSize 12, sample 1 comes from raw
                            // bytes 3-5 (channel 0) and 9-11 (channel 1) and lands in output bytes
                            // 6-11.
                            case 24:
                                outputBuffer[index] = rawBuffer[counter * 3];
                                outputBuffer[index + 1] = rawBuffer[counter * 3 + 1];
                                outputBuffer[index + 2] = rawBuffer[counter * 3 + 2];
                                outputBuffer[index + 3] = rawBuffer[counter * 3 + blockSize / chanCount];
                                outputBuffer[index + 4] = rawBuffer[counter * 3 + 1 + blockSize / chanCount];
                                outputBuffer[index + 5] = rawBuffer[counter * 3 + 2 + blockSize / chanCount];
                                index = index + 6;
                                counter++;
                                break;

                        }
                    }
                    break;

                // Three channels: channel k starts at k × (blockSize / chanCount). The integer
                // division is done before the multiply, so every resolution branch uses the same
                // channel stride.
                case 3:
                    maxNbSamplePerChannel = blockSize / (chanCount * resolution / 8);
                    int index1 = 0;
                    while (counter < maxNbSamplePerChannel)
                    {
                        switch (resolution)
                        {
                            case 8:
                                outputBuffer[index1] = rawBuffer[counter];
                                outputBuffer[index1 + 1] = rawBuffer[counter + blockSize / chanCount];
                                outputBuffer[index1 + 2] = rawBuffer[counter + 2 * (blockSize / chanCount)];
                                index1 = index1 + 3;
                                counter++;
                                break;

                            case 16:
                                outputBuffer[index1] = rawBuffer[counter * 2];
                                outputBuffer[index1 + 1] = rawBuffer[counter * 2 + 1];
                                outputBuffer[index1 + 2] = rawBuffer[counter * 2 + blockSize / chanCount];
                                outputBuffer[index1 + 3] = rawBuffer[counter * 2 + 1 + blockSize / chanCount];
                                outputBuffer[index1 + 4] = rawBuffer[counter * 2 + 2 * (blockSize / chanCount)];
                                outputBuffer[index1 + 5] = rawBuffer[counter * 2 + 1 + 2 * (blockSize / chanCount)];
                                index1 = index1 + 6;
                                counter++;
                                break;

                            case 24:
                                outputBuffer[index1] = rawBuffer[counter * 3];
                                outputBuffer[index1 + 1] = rawBuffer[counter * 3 + 1];
                                outputBuffer[index1 + 2] = rawBuffer[counter * 3 + 2];
                                outputBuffer[index1 + 3] = rawBuffer[counter * 3 + blockSize / chanCount];
                                outputBuffer[index1 + 4] = rawBuffer[counter * 3 + 1 + blockSize / chanCount];
                                outputBuffer[index1 + 5] = rawBuffer[counter * 3 + 2 + blockSize / chanCount];
                                outputBuffer[index1 + 6] = rawBuffer[counter * 3 + 2 * (blockSize / chanCount)];
                                outputBuffer[index1 + 7] = rawBuffer[counter * 3 + 1 + 2 * (blockSize / chanCount)];
                                outputBuffer[index1 + 8] = rawBuffer[counter * 3 + 2 + 2 * (blockSize / chanCount)];
                                index1 = index1 + 9;
                                counter++;
                                break;

                        }
                    }
                    break;

                // Four channels, the constructor default. With the 64800-byte block at 24 bits,
                // each channel spans 16200 bytes and holds 5400 samples, and each output frame is
                // 12 bytes.
                case 4:
                    maxNbSamplePerChannel = blockSize / (chanCount * resolution / 8);
                    int index2 = 0;
                    while (counter < maxNbSamplePerChannel)
                    {
                        switch (resolution)
                        {
                            case 8:
                                outputBuffer[index2] = rawBuffer[counter];
                                outputBuffer[index2 + 1] = rawBuffer[counter + blockSize / chanCount];
                                outputBuffer[index2 + 2] = rawBuffer[counter + 2 * (blockSize / chanCount)];
                                outputBuffer[index2 + 3] = rawBuffer[counter + 3 * (blockSize / chanCount)];
                                index2 = index2 + 4;
                                counter++;
                                break;

                            case 16:
                                outputBuffer[index2] = rawBuffer[counter * 2];
                                outputBuffer[index2 + 1] = rawBuffer[counter * 2 + 1];
                                outputBuffer[index2 + 2] = rawBuffer[counter * 2 + blockSize / chanCount];
                                outputBuffer[index2 + 3] = rawBuffer[counter * 2 + 1 + blockSize / chanCount];
                                outputBuffer[index2 + 4] = rawBuffer[counter * 2 + 2 * (blockSize / chanCount)];
                                outputBuffer[index2 + 5] = rawBuffer[counter * 2 + 1 + 2 * (blockSize / chanCount)];
                                outputBuffer[index2 + 6] = rawBuffer[counter * 2 + 3 * (blockSize / chanCount)];
                                outputBuffer[index2 + 7] = rawBuffer[counter * 2 + 1 + 3 * (blockSize / chanCount)];
                                index2 = index2 + 8;
                                counter++;
                                break;

                            // For the default block, sample counter of channel k is read from
                            // counter × 3 + k × 16200. For example, counter 2 of channel 3 starts
                            // at raw byte 48606 and is written to output bytes 33-35.
                            case 24:
                                outputBuffer[index2] = rawBuffer[counter * 3];
                                outputBuffer[index2 + 1] = rawBuffer[counter * 3 + 1];
                                outputBuffer[index2 + 2] = rawBuffer[counter * 3 + 2];
                                outputBuffer[index2 + 3] = rawBuffer[counter * 3 + blockSize / chanCount];
                                outputBuffer[index2 + 4] = rawBuffer[counter * 3 + 1 + blockSize / chanCount];
                                outputBuffer[index2 + 5] = rawBuffer[counter * 3 + 2 + blockSize / chanCount];
                                outputBuffer[index2 + 6] = rawBuffer[counter * 3 + 2 * (blockSize / chanCount)];
                                outputBuffer[index2 + 7] = rawBuffer[counter * 3 + 1 + 2 * (blockSize / chanCount)];
                                outputBuffer[index2 + 8] = rawBuffer[counter * 3 + 2 + 2 * (blockSize / chanCount)];
                                outputBuffer[index2 + 9] = rawBuffer[counter * 3 + 3 * (blockSize / chanCount)];
                                outputBuffer[index2 + 10] = rawBuffer[counter * 3 + 1 + 3 * (blockSize / chanCount)];
                                outputBuffer[index2 + 11] = rawBuffer[counter * 3 + 2 + 3 * (blockSize / chanCount)];
                                index2 = index2 + 12;
                                counter++;
                                break;

                        }
                    }
                    break;

                // Five channels follow the same pattern. If blockSize is not a multiple of 5 ×
                // bytes per sample, the division above floors, and the output bytes after the last
                // whole frame stay zero.
                case 5:
                    maxNbSamplePerChannel = blockSize / (chanCount * resolution / 8);
                    int index3 = 0;
                    while (counter < maxNbSamplePerChannel)
                    {
                        switch (resolution)
                        {
                            case 8:
                                outputBuffer[index3] = rawBuffer[counter];
                                outputBuffer[index3 + 1] = rawBuffer[counter + blockSize / chanCount];
                                outputBuffer[index3 + 2] = rawBuffer[counter + 2 * (blockSize / chanCount)];
                                outputBuffer[index3 + 3] = rawBuffer[counter + 3 * (blockSize / chanCount)];
                                outputBuffer[index3 + 4] = rawBuffer[counter + 4 * (blockSize / chanCount)];
                                index3 = index3 + 5;
                                counter++;
                                break;

                            case 16:
                                outputBuffer[index3] = rawBuffer[counter * 2];
                                outputBuffer[index3 + 1] = rawBuffer[counter * 2 + 1];
                                outputBuffer[index3 + 2] = rawBuffer[counter * 2 + blockSize / chanCount];
                                outputBuffer[index3 + 3] = rawBuffer[counter * 2 + 1 + blockSize / chanCount];
                                outputBuffer[index3 + 4] = rawBuffer[counter * 2 + 2 * (blockSize / chanCount)];
                                outputBuffer[index3 + 5] = rawBuffer[counter * 2 + 1 + 2 * (blockSize / chanCount)];
                                outputBuffer[index3 + 6] = rawBuffer[counter * 2 + 3 * (blockSize / chanCount)];
                                outputBuffer[index3 + 7] = rawBuffer[counter * 2 + 1 + 3 * (blockSize / chanCount)];
                                outputBuffer[index3 + 8] = rawBuffer[counter * 2 + 4 * (blockSize / chanCount)];
                                outputBuffer[index3 + 9] = rawBuffer[counter * 2 + 1 + 4 * (blockSize / chanCount)];
                                index3 = index3 + 10;
                                counter++;
                                break;

                            case 24:
                                outputBuffer[index3] = rawBuffer[counter * 3];
                                outputBuffer[index3 + 1] = rawBuffer[counter * 3 + 1];
                                outputBuffer[index3 + 2] = rawBuffer[counter * 3 + 2];
                                outputBuffer[index3 + 3] = rawBuffer[counter * 3 + blockSize / chanCount];
                                outputBuffer[index3 + 4] = rawBuffer[counter * 3 + 1 + blockSize / chanCount];
                                outputBuffer[index3 + 5] = rawBuffer[counter * 3 + 2 + blockSize / chanCount];
                                outputBuffer[index3 + 6] = rawBuffer[counter * 3 + 2 * (blockSize / chanCount)];
                                outputBuffer[index3 + 7] = rawBuffer[counter * 3 + 1 + 2 * (blockSize / chanCount)];
                                outputBuffer[index3 + 8] = rawBuffer[counter * 3 + 2 + 2 * (blockSize / chanCount)];
                                outputBuffer[index3 + 9] = rawBuffer[counter * 3 + 3 * (blockSize / chanCount)];
                                outputBuffer[index3 + 10] = rawBuffer[counter * 3 + 1 + 3 * (blockSize / chanCount)];
                                outputBuffer[index3 + 11] = rawBuffer[counter * 3 + 2 + 3 * (blockSize / chanCount)];
                                outputBuffer[index3 + 12] = rawBuffer[counter * 3 + 4 * (blockSize / chanCount)];
                                outputBuffer[index3 + 13] = rawBuffer[counter * 3 + 1 + 4 * (blockSize / chanCount)];
                                outputBuffer[index3 + 14] = rawBuffer[counter * 3 + 2 + 4 * (blockSize / chanCount)];
                                index3 = index3 + 15;
                                counter++;
                                break;

                        }
                    }
                    break;

                // Six channels is the largest count this method handles; a 24-bit frame here is 18
                // bytes.
                case 6:
                    maxNbSamplePerChannel = blockSize / (chanCount * resolution / 8);
                    int index4 = 0;
                    while (counter < maxNbSamplePerChannel)
                    {
                        switch (resolution)
                        {
                            case 8:
                                outputBuffer[index4] = rawBuffer[counter];
                                outputBuffer[index4 + 1] = rawBuffer[counter + blockSize / chanCount];
                                outputBuffer[index4 + 2] = rawBuffer[counter + 2 * (blockSize / chanCount)];
                                outputBuffer[index4 + 3] = rawBuffer[counter + 3 * (blockSize / chanCount)];
                                outputBuffer[index4 + 4] = rawBuffer[counter + 4 * (blockSize / chanCount)];
                                outputBuffer[index4 + 5] = rawBuffer[counter + 5 * (blockSize / chanCount)];
                                index4 = index4 + 6;
                                counter++;
                                break;

                            case 16:
                                outputBuffer[index4] = rawBuffer[counter * 2];
                                outputBuffer[index4 + 1] = rawBuffer[counter * 2 + 1];
                                outputBuffer[index4 + 2] = rawBuffer[counter * 2 + blockSize / chanCount];
                                outputBuffer[index4 + 3] = rawBuffer[counter * 2 + 1 + blockSize / chanCount];
                                outputBuffer[index4 + 4] = rawBuffer[counter * 2 + 2 * (blockSize / chanCount)];
                                outputBuffer[index4 + 5] = rawBuffer[counter * 2 + 1 + 2 * (blockSize / chanCount)];
                                outputBuffer[index4 + 6] = rawBuffer[counter * 2 + 3 * (blockSize / chanCount)];
                                outputBuffer[index4 + 7] = rawBuffer[counter * 2 + 1 + 3 * (blockSize / chanCount)];
                                outputBuffer[index4 + 8] = rawBuffer[counter * 2 + 4 * (blockSize / chanCount)];
                                outputBuffer[index4 + 9] = rawBuffer[counter * 2 + 1 + 4 * (blockSize / chanCount)];
                                outputBuffer[index4 + 10] = rawBuffer[counter * 2 + 5 * (blockSize / chanCount)];
                                outputBuffer[index4 + 11] = rawBuffer[counter * 2 + 1 + 5 * (blockSize / chanCount)];
                                index4 = index4 + 12;
                                counter++;
                                break;

                            case 24:
                                outputBuffer[index4] = rawBuffer[counter * 3];
                                outputBuffer[index4 + 1] = rawBuffer[counter * 3 + 1];
                                outputBuffer[index4 + 2] = rawBuffer[counter * 3 + 2];
                                outputBuffer[index4 + 3] = rawBuffer[counter * 3 + blockSize / chanCount];
                                outputBuffer[index4 + 4] = rawBuffer[counter * 3 + 1 + blockSize / chanCount];
                                outputBuffer[index4 + 5] = rawBuffer[counter * 3 + 2 + blockSize / chanCount];
                                outputBuffer[index4 + 6] = rawBuffer[counter * 3 + 2 * (blockSize / chanCount)];
                                outputBuffer[index4 + 7] = rawBuffer[counter * 3 + 1 + 2 * (blockSize / chanCount)];
                                outputBuffer[index4 + 8] = rawBuffer[counter * 3 + 2 + 2 * (blockSize / chanCount)];
                                outputBuffer[index4 + 9] = rawBuffer[counter * 3 + 3 * (blockSize / chanCount)];
                                outputBuffer[index4 + 10] = rawBuffer[counter * 3 + 1 + 3 * (blockSize / chanCount)];
                                outputBuffer[index4 + 11] = rawBuffer[counter * 3 + 2 + 3 * (blockSize / chanCount)];
                                outputBuffer[index4 + 12] = rawBuffer[counter * 3 + 4 * (blockSize / chanCount)];
                                outputBuffer[index4 + 13] = rawBuffer[counter * 3 + 1 + 4 * (blockSize / chanCount)];
                                outputBuffer[index4 + 14] = rawBuffer[counter * 3 + 2 + 4 * (blockSize / chanCount)];
                                outputBuffer[index4 + 15] = rawBuffer[counter * 3 + 5 * (blockSize / chanCount)];
                                outputBuffer[index4 + 16] = rawBuffer[counter * 3 + 1 + 5 * (blockSize / chanCount)];
                                outputBuffer[index4 + 17] = rawBuffer[counter * 3 + 2 + 5 * (blockSize / chanCount)];
                                index4 = index4 + 18;
                                counter++;
                                break;

                        }
                    }
                    break;

            }
        }

        /// <summary>
        /// Does the same conversion as ReorganizeAudioDataBloc, but for any channel count and any
        /// whole-byte resolution, copying one sample at a time with Array.Copy. The channel stride
        /// is maxNbSamplePerChannel × resolutionByte, which equals blockSize / chanCount when the
        /// block divides evenly. Output bytes after the last whole frame stay zero.
        /// </summary>
        public void ReorganizeAudioDataBlocV2(byte chanCount, byte resolution, byte[] rawBuffer, long blockSize, out byte[] outputBuffer)
        {
            outputBuffer = new byte[blockSize];
            // The resolution is turned into whole bytes, so 24 gives 3.
            int resolutionByte = resolution / 8;
            // For example, chanCount 2, resolution 16 and blockSize 8 give 8 / (2 × 2) = 2 samples
            // per channel.
            long maxNbSamplePerChannel = blockSize / (chanCount * resolutionByte);
            // The outer loop walks sample indices and the inner loop walks channels, so output
            // frames are written in ascending order.
            for (int j = 0; j < maxNbSamplePerChannel; j++)
            {
                // The source is channel i's region plus sample j; the destination is frame j plus
                // slot i. In the example above, channel 1 sample 0 comes from byte 4 and goes to
                // byte 2, while channel 0 sample 1 comes from byte 2 and goes to byte 4.
                for (int i = 0; i < chanCount; i++)
                    Array.Copy(rawBuffer, (i * maxNbSamplePerChannel * resolutionByte) + (j * resolutionByte), outputBuffer, (chanCount * resolutionByte * j) + (i * resolutionByte), resolutionByte);
            }

        }

        /// <summary>
        /// Event-handler form that decodes one whole frame in two independent parts. First, the
        /// audio block at offset 731 becomes one PointD list per channel, each sample paired with
        /// the running time, and is raised as OnNewAudioDataListDoubleFromExtractorGeneratedEvent.
        /// Then the frame's bytes before 731 go to the decoder as side data. Each part has its own
        /// try block, so a failure in one does not stop the other; errors are only written to the
        /// console.
        /// </summary>
        public void ReorganizeAudioDataBlocAsDoubleList(object sender,BytesEventArgs arg)
        {
            byte[] rawBuffer = arg.Value;
            // Samples per channel in the fixed 64800-byte block. The default of 4 channels × 3
            // bytes gives 5400; 3 channels at 24 bits give 64800 / 9 = 7200.
            int maxNbOfSamplePerChannel = 64800 / (this._chanCount * this._resolution / 8);
            QHBAudioDatasArgs audioDatas = new QHBAudioDatasArgs();
            // Seconds between samples: 1 / 512000 ≈ 1.953 µs by default. A default block of 5400
            // samples therefore spans 5400 / 512000 = 0.010546875 s of running time.
            audioDatas.deltaT = 1 / this._samplingFrequency;
            // Byte 0 decides how many leading bytes are skipped before the side data that is
            // handed to the decoder at the end.
            byte timestampType = rawBuffer[0];                                                                   // Type de timestamp de la trame

            // With the fixed 64800-byte block, audio occupies frame bytes 731 to 65530, so
            // rawBuffer must be at least 65531 bytes long.
            int offset = 2 + 729;                                                                            // Les samples ont toujours le meme offset de 731 octets du debut de la trame
            int decalage = 1;                                                                                // Debut des données additionnelles dans la trame en fonction du type de timestamp

            double timestampValue = 0;
            // Types 0 and 1 keep decalage at 1. Any type of 2 or more sets it to 11, so the
            // decoder input skips bytes 0 to 10, which include the 8-byte timestamp at bytes 2-9.
            if (timestampType == 1) decalage = 1;
            else if (timestampType >= 2)                                                                         // Timestamp encodé sur 8 octets
            { 
                decalage = 11;
                // Bytes 2-9 hold the timestamp most significant byte first, and on a little-endian
                // host they are reversed so BitConverter reads them correctly. For example, 00 00
                // 00 00 00 00 01 00 gives 256, which becomes 2560 after the × 10.
                byte[] buffer = rawBuffer.GetRange(2, 8);
                if (BitConverter.IsLittleEndian) Array.Reverse(buffer);
                timestampValue = BitConverter.ToUInt64(buffer, 0);
                timestampValue = timestampValue * 10;
            }
            else decalage = 1;
             

            // Bytes per sample (1, 2 or 3) selects the decoding branch. Any other resolution adds
            // no samples, but the running time still advances once per sample index.
            int resolutionByte = this._resolution / 8;
            try
            {
                // Channel counts 1 to 6 are decoded. For any other count no lists are created, and
                // the event below is still raised with audioDatas as built so far.
                switch (this._chanCount)
                {
                    
                    case 1:
                        // Each channel list is created only in the branch for that channel count,
                        // so the lists for unused channels stay unset on the raised arguments.
                        audioDatas.chan1Samples = new List<PointD>();
                        
                        for (int j = 0; j < maxNbOfSamplePerChannel; j++)
                        {
                            switch (resolutionByte)
                            {
                                case 1:                                                              
                                    
                                    // 8-bit samples are signed: the byte is reinterpreted as sbyte
                                    // and divided by 128, so 0x80 gives -1.0 and 0x7F gives
                                    // 127/128 ≈ 0.992.
                                    audioDatas.chan1Samples.Add(new PointD(this.timeStampVirtual, Convert.ToDouble((sbyte)rawBuffer[offset + j]) / 128));
                                    break;
                                case 2:
                                    // 16-bit samples are little-endian, low byte first, and the
                                    // short cast makes them signed. For example, bytes 00 80 give
                                    // -32768, which becomes -1.0 after dividing by 32768.
                                    short value16 = (short)(rawBuffer[offset + j * 2 + 1] << 8 | rawBuffer[offset + j * 2]); 
                                    double adu16 = (double)value16 / 32768;
                                    audioDatas.chan1Samples.Add(new PointD(this.timeStampVirtual, adu16));
                                    break;
                                case 3:
                                    // 24-bit samples are little-endian over three bytes and are
                                    // first assembled into an unsigned value from 0 to 16777215.
                                    int value24 = rawBuffer[offset + j * 3 + 2] << 16 | rawBuffer[offset + j * 3 + 1] << 8 | rawBuffer[offset + j * 3];
                                    // Sign extension: values at or above 2^23 (8388608) are
                                    // negative, so 2^24 is subtracted. FF FF FF (16777215) becomes
                                    // -1, and 00 00 80 becomes -8388608, which divides to -1.0.
                                    if (value24 >= 8388608) value24 -= 16777216;
                                    double adu24 = (double)value24 / 8388608;
                                    audioDatas.chan1Samples.Add(new PointD(this.timeStampVirtual, adu24));
                                    break;
                            }
                            // The running time advances once per sample index, after every
                            // channel's sample for that index has been stamped with the same
                            // value.
                            this.timeStampVirtual += audioDatas.deltaT;
                        }
                        break;

                    // From two channels on, channel k's block starts k × maxNbOfSamplePerChannel ×
                    // resolutionByte bytes after offset; the 8-bit branch leaves out the ×
                    // resolutionByte because it is 1.
                    case 2:
                        audioDatas.chan1Samples = new List<PointD>();
                        audioDatas.chan2Samples = new List<PointD>();
                        for (int j = 0; j < maxNbOfSamplePerChannel; j++)
                        {
                            switch (resolutionByte)
                            {
                                case 1:
                                    audioDatas.chan1Samples.Add(new PointD(this.timeStampVirtual, Convert.ToDouble((sbyte)rawBuffer[offset + j]) / 128));
                                    // In 8-bit stereo each channel holds 32400 samples, so sample
                                    // 0 of channel 2 is at frame byte 731 + 32400 = 33131.
                                    audioDatas.chan2Samples.Add(new PointD(this.timeStampVirtual, Convert.ToDouble((sbyte)rawBuffer[offset + maxNbOfSamplePerChannel + j]) / 128));
                                    break;
                                case 2:
                                    short value16 = (short)(rawBuffer[offset + j * resolutionByte + 1] << 8 | rawBuffer[offset + j * resolutionByte]); 
                                    double adu16 = (double)value16 / 32768;
                                    audioDatas.chan1Samples.Add(new PointD(this.timeStampVirtual, adu16));

                                    // With 2 channels at 16 bits, each channel holds 16200 samples
                                    // over 32400 bytes, so sample 0 of channel 2 is at frame byte
                                    // 731 + 32400 = 33131.
                                    value16 = (short)(rawBuffer[offset + maxNbOfSamplePerChannel * resolutionByte + j * resolutionByte + 1] << 8 | rawBuffer[offset + maxNbOfSamplePerChannel * resolutionByte + j * resolutionByte]);
                                    adu16 = (double)value16 / 32768;
                                    audioDatas.chan2Samples.Add(new PointD(this.timeStampVirtual, adu16));
                                    

                                    break;
                                case 3:
                                    int value24 = rawBuffer[offset + j * resolutionByte + 2] << 16 | rawBuffer[offset + j * resolutionByte + 1] << 8 | rawBuffer[offset + j * resolutionByte]; 
                                    if (value24 >= 8388608) value24 -= 16777216;
                                    double adu24 = (double)value24 / 8388608;
                                    audioDatas.chan1Samples.Add(new PointD(this.timeStampVirtual , adu24));

                                    // At 24 bits with 2 channels, each channel holds 10800 samples
                                    // spanning 32400 bytes, so channel 2's sample j starts at
                                    // frame byte 33131 + 3j.
                                    value24 = rawBuffer[offset + maxNbOfSamplePerChannel * resolutionByte + j * resolutionByte + 2] << 16 | rawBuffer[offset + maxNbOfSamplePerChannel * resolutionByte + j * resolutionByte + 1] << 8 | rawBuffer[offset + maxNbOfSamplePerChannel * resolutionByte + j * resolutionByte];
                                    if (value24 >= 8388608) value24 -= 16777216;
                                    adu24 = (double)value24 / 8388608 ;
                                    audioDatas.chan2Samples.Add(new PointD(this.timeStampVirtual , adu24));
                                    break;
                            }
                            this.timeStampVirtual += audioDatas.deltaT;
                        }
                    
                        break;

                    // Three channels: at 24 bits each channel holds 7200 samples over 21600 bytes,
                    // so channels 2 and 3 start at frame bytes 22331 and 43931.
                    case 3:
                        audioDatas.chan1Samples = new List<PointD>();
                        audioDatas.chan2Samples = new List<PointD>();
                        audioDatas.chan3Samples= new List<PointD>();
                        for (int j = 0; j < maxNbOfSamplePerChannel; j++)
                        {
                            switch (resolutionByte)
                            {
                                case 1:
                                    audioDatas.chan1Samples.Add(new PointD(this.timeStampVirtual, Convert.ToDouble((sbyte)rawBuffer[offset + j]) / 128));
                                    audioDatas.chan2Samples.Add(new PointD(this.timeStampVirtual, Convert.ToDouble((sbyte)rawBuffer[offset + maxNbOfSamplePerChannel + j]) / 128));
                                    audioDatas.chan3Samples.Add(new PointD(this.timeStampVirtual, Convert.ToDouble((sbyte)rawBuffer[offset + 2 * maxNbOfSamplePerChannel + j]) / 128));
                                    break;
                                case 2:
                                    // j * 2 here is the same as j * resolutionByte, since this
                                    // branch runs only when resolutionByte is 2.
                                    short value16 = (short)(rawBuffer[offset + j * resolutionByte + 1] << 8 | rawBuffer[offset + j * 2]); 
                                    double adu16 = (double)value16 / 32768;
                                    audioDatas.chan1Samples.Add(new PointD(this.timeStampVirtual, adu16));

                                    value16 = (short)(rawBuffer[offset + maxNbOfSamplePerChannel * resolutionByte + j * resolutionByte + 1] << 8 | rawBuffer[offset + maxNbOfSamplePerChannel * resolutionByte + j * resolutionByte]);
                                    adu16 = (double)value16 / 32768;
                                    audioDatas.chan2Samples.Add(new PointD(this.timeStampVirtual, adu16));

                                    value16 = (short)(rawBuffer[offset + 2 * maxNbOfSamplePerChannel * resolutionByte + j * resolutionByte + 1] << 8 | rawBuffer[offset + 2 * maxNbOfSamplePerChannel * resolutionByte + j * resolutionByte]);
                                    adu16 = (double)value16 / 32768;
                                    audioDatas.chan3Samples.Add(new PointD(this.timeStampVirtual, adu16));
                                    
                                    break;
                                case 3:
                                    int value24 = rawBuffer[offset + j * resolutionByte + 2] << 16 | rawBuffer[offset + j * resolutionByte + 1] << 8 | rawBuffer[offset + j * resolutionByte]; 
                                    if (value24 >= 8388608) value24 -= 16777216;
                                    double adu24 = (double)value24 / 8388608;
                                    audioDatas.chan1Samples.Add(new PointD(this.timeStampVirtual, adu24));

                                    value24 = rawBuffer[offset + maxNbOfSamplePerChannel * resolutionByte + j * resolutionByte + 2] << 16 | rawBuffer[offset + maxNbOfSamplePerChannel * resolutionByte + j * resolutionByte + 1] << 8 | rawBuffer[offset + maxNbOfSamplePerChannel * resolutionByte + j * resolutionByte];
                                    if (value24 >= 8388608) value24 -= 16777216;
                                    adu24 = (double)value24 / 8388608;
                                    audioDatas.chan2Samples.Add(new PointD(this.timeStampVirtual, adu24));

                                    value24 = rawBuffer[offset + 2 * maxNbOfSamplePerChannel * resolutionByte + j * resolutionByte + 2] << 16 | rawBuffer[offset + 2 * maxNbOfSamplePerChannel * resolutionByte + j * resolutionByte + 1] << 8 | rawBuffer[offset + 2 * maxNbOfSamplePerChannel * resolutionByte + j * resolutionByte];
                                    if (value24 >= 8388608) value24 -= 16777216;
                                    adu24 = (double)value24 / 8388608;
                                    audioDatas.chan3Samples.Add(new PointD(this.timeStampVirtual, adu24));

                                    break;
                            }
                            this.timeStampVirtual += audioDatas.deltaT;
                        }
                        break;

                    // Four channels is the default configuration. At 24 bits the channels start at
                    // frame bytes 731, 16931, 33131 and 49331.
                    case 4:
                        audioDatas.chan1Samples = new List<PointD>();
                        audioDatas.chan2Samples = new List<PointD>();
                        audioDatas.chan3Samples = new List<PointD>();
                        audioDatas.chan4Samples = new List<PointD>();
                        for (int j = 0; j < maxNbOfSamplePerChannel; j++)
                        {
                            switch (resolutionByte)
                            {
                                case 1:
                                    audioDatas.chan1Samples.Add(new PointD(this.timeStampVirtual, Convert.ToDouble((sbyte)rawBuffer[offset + j]) / 128));
                                    audioDatas.chan2Samples.Add(new PointD(this.timeStampVirtual, Convert.ToDouble((sbyte)rawBuffer[offset + maxNbOfSamplePerChannel + j]) / 128));
                                    audioDatas.chan3Samples.Add(new PointD(this.timeStampVirtual, Convert.ToDouble((sbyte)rawBuffer[offset + 2 * maxNbOfSamplePerChannel + j]) / 128));
                                    audioDatas.chan4Samples.Add(new PointD(this.timeStampVirtual, Convert.ToDouble((sbyte)rawBuffer[offset + 3 * maxNbOfSamplePerChannel + j]) / 128));
                                    break;
                                case 2:
                                    short value16 = (short)(rawBuffer[offset + j * resolutionByte + 1] << 8 | rawBuffer[offset + j * resolutionByte]); 
                                    double adu16 = (double)value16 / 32768;
                                    audioDatas.chan1Samples.Add(new PointD(this.timeStampVirtual, adu16));

                                    value16 = (short)(rawBuffer[offset + maxNbOfSamplePerChannel * resolutionByte + j * resolutionByte + 1] << 8 | rawBuffer[offset + maxNbOfSamplePerChannel * resolutionByte + j * resolutionByte]);
                                    adu16 = (double)value16 / 32768;
                                    audioDatas.chan2Samples.Add(new PointD(this.timeStampVirtual, adu16));

                                    value16 = (short)(rawBuffer[offset + 2 * maxNbOfSamplePerChannel * resolutionByte + j * resolutionByte + 1] << 8 | rawBuffer[offset + 2 * maxNbOfSamplePerChannel * resolutionByte + j * resolutionByte]);
                                    adu16 = (double)value16 / 32768;
                                    audioDatas.chan3Samples.Add(new PointD(this.timeStampVirtual, adu16));

                                    value16 = (short)(rawBuffer[offset + 3 * maxNbOfSamplePerChannel * resolutionByte + j * resolutionByte + 1] << 8 | rawBuffer[offset + 3 * maxNbOfSamplePerChannel * resolutionByte + j * resolutionByte]);
                                    adu16 = (double)value16 / 32768;
                                    audioDatas.chan4Samples.Add(new PointD(this.timeStampVirtual, adu16));

                                    break;
                                case 3:
                                    // Default-case example: sample j of channel 1 is read from
                                    // frame bytes 731 + 3j to 733 + 3j, least significant byte
                                    // first.
                                    int value24 = rawBuffer[offset + j * resolutionByte + 2] << 16 | rawBuffer[offset + j * resolutionByte + 1] << 8 | rawBuffer[offset + j * resolutionByte];
                                    if (value24 >= 8388608) value24 -= 16777216;
                                    double adu24 = (double)value24 / 8388608;
                                    audioDatas.chan1Samples.Add(new PointD(this.timeStampVirtual, adu24));

                                    value24 = rawBuffer[offset + maxNbOfSamplePerChannel * resolutionByte + j * resolutionByte + 2] << 16 | rawBuffer[offset + maxNbOfSamplePerChannel * resolutionByte + j * resolutionByte + 1] << 8 | rawBuffer[offset + maxNbOfSamplePerChannel * resolutionByte + j * resolutionByte];
                                    if (value24 >= 8388608) value24 -= 16777216;
                                    adu24 = (double)value24 / 8388608;
                                    audioDatas.chan2Samples.Add(new PointD(this.timeStampVirtual, adu24));

                                    value24 = rawBuffer[offset + 2 * maxNbOfSamplePerChannel * resolutionByte + j * resolutionByte + 2] << 16 | rawBuffer[offset + 2 * maxNbOfSamplePerChannel * resolutionByte + j * resolutionByte + 1] << 8 | rawBuffer[offset + 2 * maxNbOfSamplePerChannel * resolutionByte + j * resolutionByte];
                                    if (value24 >= 8388608) value24 -= 16777216;
                                    adu24 = (double)value24 / 8388608;
                                    audioDatas.chan3Samples.Add(new PointD(this.timeStampVirtual, adu24));

                                    // With the default settings, sample j of channel 4 is read
                                    // from frame bytes 49331 + 3j to 49333 + 3j.
                                    value24 = rawBuffer[offset + 3 * maxNbOfSamplePerChannel * resolutionByte + j * resolutionByte + 2] << 16 | rawBuffer[offset + 3 * maxNbOfSamplePerChannel * resolutionByte + j * resolutionByte + 1] << 8 | rawBuffer[offset + 3 * maxNbOfSamplePerChannel * resolutionByte + j * resolutionByte];
                                    if (value24 >= 8388608) value24 -= 16777216;
                                    adu24 = (double)value24 / 8388608;
                                    audioDatas.chan4Samples.Add(new PointD(this.timeStampVirtual, adu24));

                                    break;
                            }
                            this.timeStampVirtual += audioDatas.deltaT;
                        }
                        break;

                    // Five channels: at 16 bits each channel holds 6480 samples over 12960 bytes.
                    case 5:
                        audioDatas.chan1Samples = new List<PointD>();
                        audioDatas.chan2Samples = new List<PointD>();
                        audioDatas.chan3Samples = new List<PointD>();
                        audioDatas.chan4Samples = new List<PointD>();
                        audioDatas.chan5Samples = new List<PointD>();
                        for (int j = 0; j < maxNbOfSamplePerChannel; j++)
                        {
                            switch (resolutionByte)
                            {
                                case 1:
                                    audioDatas.chan1Samples.Add(new PointD(this.timeStampVirtual, Convert.ToDouble((sbyte)rawBuffer[offset + j]) / 128));
                                    audioDatas.chan2Samples.Add(new PointD(this.timeStampVirtual, Convert.ToDouble((sbyte)rawBuffer[offset + maxNbOfSamplePerChannel + j]) / 128));
                                    audioDatas.chan3Samples.Add(new PointD(this.timeStampVirtual, Convert.ToDouble((sbyte)rawBuffer[offset + 2 * maxNbOfSamplePerChannel + j]) / 128));
                                    audioDatas.chan4Samples.Add(new PointD(this.timeStampVirtual, Convert.ToDouble((sbyte)rawBuffer[offset + 3 * maxNbOfSamplePerChannel + j]) / 128));
                                    audioDatas.chan5Samples.Add(new PointD(this.timeStampVirtual, Convert.ToDouble((sbyte)rawBuffer[offset + 4 * maxNbOfSamplePerChannel + j]) / 128));
                                    break;
                                case 2:
                                    short value16 = (short)(rawBuffer[offset + j * resolutionByte + 1] << 8 | rawBuffer[offset + j * resolutionByte]); 
                                    double adu16 = (double)value16 / 32768;
                                    audioDatas.chan1Samples.Add(new PointD(this.timeStampVirtual, adu16));

                                    value16 = (short)(rawBuffer[offset + maxNbOfSamplePerChannel * resolutionByte + j * resolutionByte + 1] << 8 | rawBuffer[offset + maxNbOfSamplePerChannel * resolutionByte + j * resolutionByte]);
                                    adu16 = (double)value16 / 32768;
                                    audioDatas.chan2Samples.Add(new PointD(this.timeStampVirtual, adu16));

                                    value16 = (short)(rawBuffer[offset + 2 * maxNbOfSamplePerChannel * resolutionByte + j * resolutionByte + 1] << 8 | rawBuffer[offset + 2 * maxNbOfSamplePerChannel * resolutionByte + j * resolutionByte]);
                                    adu16 = (double)value16 / 32768;
                                    audioDatas.chan3Samples.Add(new PointD(this.timeStampVirtual, adu16));

                                    value16 = (short)(rawBuffer[offset + 3 * maxNbOfSamplePerChannel * resolutionByte + j * resolutionByte + 1] << 8 | rawBuffer[offset + 3 * maxNbOfSamplePerChannel * resolutionByte + j * resolutionByte]);
                                    adu16 = (double)value16 / 32768;
                                    audioDatas.chan4Samples.Add(new PointD(this.timeStampVirtual, adu16));

                                    // At 16 bits, sample j of channel 5 is read from frame bytes
                                    // 52571 + 2j (low) and 52572 + 2j (high).
                                    value16 = (short)(rawBuffer[offset + 4 * maxNbOfSamplePerChannel * resolutionByte + j * resolutionByte + 1] << 8 | rawBuffer[offset + 4 * maxNbOfSamplePerChannel * resolutionByte + j * resolutionByte]);
                                    adu16 = (double)value16 / 32768;
                                    audioDatas.chan5Samples.Add(new PointD(this.timeStampVirtual, adu16));

                                    break;
                                case 3:
                                    int value24 = rawBuffer[offset + j * resolutionByte + 2] << 16 | rawBuffer[offset + j * resolutionByte + 1] << 8 | rawBuffer[offset + j * resolutionByte]; 
                                    if (value24 >= 8388608) value24 -= 16777216;
                                    double adu24 = (double)value24 / 8388608;
                                    audioDatas.chan1Samples.Add(new PointD(this.timeStampVirtual, adu24));

                                    value24 = rawBuffer[offset + maxNbOfSamplePerChannel * resolutionByte + j * resolutionByte + 2] << 16 | rawBuffer[offset + maxNbOfSamplePerChannel * resolutionByte + j * resolutionByte + 1] << 8 | rawBuffer[offset + maxNbOfSamplePerChannel * resolutionByte + j * resolutionByte];
                                    if (value24 >= 8388608) value24 -= 16777216;
                                    adu24 = (double)value24 / 8388608;
                                    audioDatas.chan2Samples.Add(new PointD(this.timeStampVirtual, adu24));

                                    value24 = rawBuffer[offset + 2 * maxNbOfSamplePerChannel * resolutionByte + j * resolutionByte + 2] << 16 | rawBuffer[offset + 2 * maxNbOfSamplePerChannel * resolutionByte + j * resolutionByte + 1] << 8 | rawBuffer[offset + 2 * maxNbOfSamplePerChannel * resolutionByte + j * resolutionByte];
                                    if (value24 >= 8388608) value24 -= 16777216;
                                    adu24 = (double)value24 / 8388608;
                                    audioDatas.chan3Samples.Add(new PointD(this.timeStampVirtual, adu24));

                                    value24 = rawBuffer[offset + 3 * maxNbOfSamplePerChannel * resolutionByte + j * resolutionByte + 2] << 16 | rawBuffer[offset + 3 * maxNbOfSamplePerChannel * resolutionByte + j * resolutionByte + 1] << 8 | rawBuffer[offset + 3 * maxNbOfSamplePerChannel * resolutionByte + j * resolutionByte];
                                    if (value24 >= 8388608) value24 -= 16777216;
                                    adu24 = (double)value24 / 8388608;
                                    audioDatas.chan4Samples.Add(new PointD(this.timeStampVirtual, adu24));

                                    value24 = rawBuffer[offset + 4 * maxNbOfSamplePerChannel * resolutionByte + j * resolutionByte + 2] << 16 | rawBuffer[offset + 4 * maxNbOfSamplePerChannel * resolutionByte + j * resolutionByte + 1] << 8 | rawBuffer[offset + 4 * maxNbOfSamplePerChannel * resolutionByte + j * resolutionByte];
                                    if (value24 >= 8388608) value24 -= 16777216;
                                    adu24 = (double)value24 / 8388608;
                                    audioDatas.chan5Samples.Add(new PointD(this.timeStampVirtual, adu24));

                                    break;
                            }
                            this.timeStampVirtual += audioDatas.deltaT;
                        }
                        break;

                    // Six channels is the largest count decoded here; at 8 bits each channel holds
                    // 10800 one-byte samples.
                    case 6:
                        audioDatas.chan1Samples = new List<PointD>();
                        audioDatas.chan2Samples = new List<PointD>();
                        audioDatas.chan3Samples = new List<PointD>();
                        audioDatas.chan4Samples = new List<PointD>();
                        audioDatas.chan5Samples = new List<PointD>();
                        audioDatas.chan6Samples = new List<PointD>();
                        for (int j = 0; j < maxNbOfSamplePerChannel; j++)
                        {
                            switch (resolutionByte)
                            {
                                case 1:
                                    audioDatas.chan1Samples.Add(new PointD(this.timeStampVirtual, Convert.ToDouble((sbyte)rawBuffer[offset + j]) / 128));
                                    audioDatas.chan2Samples.Add(new PointD(this.timeStampVirtual, Convert.ToDouble((sbyte)rawBuffer[offset + maxNbOfSamplePerChannel + j]) / 128));
                                    audioDatas.chan3Samples.Add(new PointD(this.timeStampVirtual, Convert.ToDouble((sbyte)rawBuffer[offset + 2 * maxNbOfSamplePerChannel + j]) / 128));
                                    audioDatas.chan4Samples.Add(new PointD(this.timeStampVirtual, Convert.ToDouble((sbyte)rawBuffer[offset + 3 * maxNbOfSamplePerChannel + j]) / 128));
                                    audioDatas.chan5Samples.Add(new PointD(this.timeStampVirtual, Convert.ToDouble((sbyte)rawBuffer[offset + 4 * maxNbOfSamplePerChannel + j]) / 128));
                                    // Channel 6 at 8 bits starts at frame byte 731 + 5 × 10800 =
                                    // 54731.
                                    audioDatas.chan6Samples.Add(new PointD(this.timeStampVirtual, Convert.ToDouble((sbyte)rawBuffer[offset + 5 * maxNbOfSamplePerChannel + j]) / 128));
                                    break;
                                case 2:
                                    short value16 = (short)(rawBuffer[offset + j * resolutionByte + 1] << 8 | rawBuffer[offset + j * resolutionByte]); 
                                    double adu16 = (double)value16 / 32768;
                                    audioDatas.chan1Samples.Add(new PointD(this.timeStampVirtual, adu16));

                                    value16 = (short)(rawBuffer[offset + maxNbOfSamplePerChannel * resolutionByte + j * resolutionByte + 1] << 8 | rawBuffer[offset + maxNbOfSamplePerChannel * resolutionByte + j * resolutionByte]);
                                    adu16 = (double)value16 / 32768;
                                    audioDatas.chan2Samples.Add(new PointD(this.timeStampVirtual, adu16));

                                    value16 = (short)(rawBuffer[offset + 2 * maxNbOfSamplePerChannel * resolutionByte + j * resolutionByte + 1] << 8 | rawBuffer[offset + 2 * maxNbOfSamplePerChannel * resolutionByte + j * resolutionByte]);
                                    adu16 = (double)value16 / 32768;
                                    audioDatas.chan3Samples.Add(new PointD(this.timeStampVirtual, adu16));

                                    value16 = (short)(rawBuffer[offset + 3 * maxNbOfSamplePerChannel * resolutionByte + j * resolutionByte + 1] << 8 | rawBuffer[offset + 3 * maxNbOfSamplePerChannel * resolutionByte + j * resolutionByte]);
                                    adu16 = (double)value16 / 32768;
                                    audioDatas.chan4Samples.Add(new PointD(this.timeStampVirtual, adu16));

                                    value16 = (short)(rawBuffer[offset + 4 * maxNbOfSamplePerChannel * resolutionByte + j * resolutionByte + 1] << 8 | rawBuffer[offset + 4 * maxNbOfSamplePerChannel * resolutionByte + j * resolutionByte]);
                                    adu16 = (double)value16 / 32768;
                                    audioDatas.chan5Samples.Add(new PointD(this.timeStampVirtual, adu16));

                                    value16 = (short)(rawBuffer[offset + 5 * maxNbOfSamplePerChannel * resolutionByte + j * resolutionByte + 1] << 8 | rawBuffer[offset + 5 * maxNbOfSamplePerChannel * resolutionByte + j * resolutionByte]);
                                    adu16 = (double)value16 / 32768;
                                    audioDatas.chan6Samples.Add(new PointD(this.timeStampVirtual, adu16));

                                    break;
                                case 3:
                                    int value24 = rawBuffer[offset + j * resolutionByte + 2] << 16 | rawBuffer[offset + j * resolutionByte + 1] << 8 | rawBuffer[offset + j * resolutionByte]; 
                                    if (value24 >= 8388608) value24 -= 16777216;
                                    double adu24 = (double)value24 / 8388608;
                                    audioDatas.chan1Samples.Add(new PointD(this.timeStampVirtual, adu24));

                                    value24 = rawBuffer[offset + maxNbOfSamplePerChannel * resolutionByte + j * resolutionByte + 2] << 16 | rawBuffer[offset + maxNbOfSamplePerChannel * resolutionByte + j * resolutionByte + 1] << 8 | rawBuffer[offset + maxNbOfSamplePerChannel * resolutionByte + j * resolutionByte];
                                    if (value24 >= 8388608) value24 -= 16777216;
                                    adu24 = (double)value24 / 8388608;
                                    audioDatas.chan2Samples.Add(new PointD(this.timeStampVirtual, adu24));

                                    value24 = rawBuffer[offset + 2 * maxNbOfSamplePerChannel * resolutionByte + j * resolutionByte + 2] << 16 | rawBuffer[offset + 2 * maxNbOfSamplePerChannel * resolutionByte + j * resolutionByte + 1] << 8 | rawBuffer[offset + 2 * maxNbOfSamplePerChannel * resolutionByte + j * resolutionByte];
                                    if (value24 >= 8388608) value24 -= 16777216;
                                    adu24 = (double)value24 / 8388608;
                                    audioDatas.chan3Samples.Add(new PointD(this.timeStampVirtual, adu24));

                                    value24 = rawBuffer[offset + 3 * maxNbOfSamplePerChannel * resolutionByte + j * resolutionByte + 2] << 16 | rawBuffer[offset + 3 * maxNbOfSamplePerChannel * resolutionByte + j * resolutionByte + 1] << 8 | rawBuffer[offset + 3 * maxNbOfSamplePerChannel * resolutionByte + j * resolutionByte];
                                    if (value24 >= 8388608) value24 -= 16777216;
                                    adu24 = (double)value24 / 8388608;
                                    audioDatas.chan4Samples.Add(new PointD(this.timeStampVirtual, adu24));

                                    value24 = rawBuffer[offset + 4 * maxNbOfSamplePerChannel * resolutionByte + j * resolutionByte + 2] << 16 | rawBuffer[offset + 4 * maxNbOfSamplePerChannel * resolutionByte + j * resolutionByte + 1] << 8 | rawBuffer[offset + 4 * maxNbOfSamplePerChannel * resolutionByte + j * resolutionByte];
                                    if (value24 >= 8388608) value24 -= 16777216;
                                    adu24 = (double)value24 / 8388608;
                                    audioDatas.chan5Samples.Add(new PointD(this.timeStampVirtual, adu24));

                                    // At 24 bits each of the six channels holds 3600 samples over
                                    // 10800 bytes, so channel 6 also starts at frame byte 54731.
                                    value24 = rawBuffer[offset + 5 * maxNbOfSamplePerChannel * resolutionByte + j * resolutionByte + 2] << 16 | rawBuffer[offset + 5 * maxNbOfSamplePerChannel * resolutionByte + j * resolutionByte + 1] << 8 | rawBuffer[offset + 5 * maxNbOfSamplePerChannel * resolutionByte + j * resolutionByte];
                                    if (value24 >= 8388608) value24 -= 16777216;
                                    adu24 = (double)value24 / 8388608;
                                    audioDatas.chan6Samples.Add(new PointD(this.timeStampVirtual, adu24));

                                    break;
                            }
                            this.timeStampVirtual += audioDatas.deltaT;
                        }

                        break;

                }

                // Raised only if every sample was decoded without an exception. If a short frame
                // causes an out-of-range read, control jumps to the catch and no audio event is
                // sent for that frame, even though the running time has already advanced for the
                // samples read.
                this.OnNewAudioDataListDoubleFromExtractor(audioDatas);
            }
            catch (Exception e)
            {
                // The error is only printed, and the side-data decoding below still runs.
                Console.WriteLine(e.Message);
            }
            // Side-data decoding has its own try block, so it runs whether or not the audio part
            // failed.
            try
            {
                // Copies frame bytes decalage to 730: that is 730 bytes for timestamp types 0 and
                // 1, and 720 bytes for types 2 and above.
                byte[] additionnalDatasForDecoder = new byte[731 - decalage];
                Array.Copy(rawBuffer, decalage, additionnalDatasForDecoder, 0, additionnalDatasForDecoder.Length);
                // The decoder is reset before every frame's side data is passed in, unlike
                // ProcessAdditionnalDataBuffer, which decodes without a reset.
                this.decoder.Reset();
                this.decoder.DecodePayload(additionnalDatasForDecoder);
            }
            catch (Exception e)
            {
                // Decoding failures are only printed; the audio event, if any, has already been
                // raised by this point.
                Console.WriteLine("Exception" + e.Message);
            }
        }

        /// <summary>
        /// Handler for a status event that replaces the channel count, resolution and sampling
        /// frequency used for every later frame. The values are not checked here, so any count or
        /// resolution reaches the converters unchanged.
        /// </summary>
        public void OnParametersChanged(object sender,QHBStatusEventArgs e)
        {
            
            this._chanCount = e.nbChanUsed;
            this._resolution = e.resolution;
            this._samplingFrequency = e.samplingFreq;
        }

        #region EventsPublication 

        // Events publications 
        public event EventHandler<QHBAudioDatasArgs> OnNewAudioDataListDoubleFromExtractorGeneratedEvent;
        /// <summary>
        /// The raisers below copy the delegate to a local before the null check, so a handler
        /// removed between the check and the call cannot leave a null delegate to invoke. Handlers
        /// run synchronously on the calling thread.
        /// </summary>
        public virtual void OnNewAudioDataListDoubleFromExtractor(QHBAudioDatasArgs datas)
        {
            EventHandler<QHBAudioDatasArgs> tempEvent = OnNewAudioDataListDoubleFromExtractorGeneratedEvent;
            if (tempEvent != null)
                tempEvent(this, datas);
        }
        /// <summary>
        /// Forwarded from the processor. The processor's sender is dropped and this extractor is
        /// passed instead, so subscribers see a single source for every sensor event.
        /// </summary>
        public event EventHandler<QHBIMUDataArgs> OnNewIMUDataFromExtractorGeneratedEvent;
        public virtual void OnNewIMUDataFromExtractor(object sender, QHBIMUDataArgs data)
        {
            EventHandler<QHBIMUDataArgs> tempEvent = OnNewIMUDataFromExtractorGeneratedEvent;
            if (tempEvent != null)
                tempEvent(this, data);
        }

        /// <summary>
        /// Accelerometer, gyroscope and magnetometer data share QHBXYZDataArgs, so only the event a
        /// subscriber chose tells it which sensor the values came from.
        /// </summary>
        public event EventHandler<QHBXYZDataArgs> OnNewAccelDataFromExtractorGeneratedEvent;
        public virtual void OnNewAccelDataFromExtractor(object sender, QHBXYZDataArgs data)
        {
            EventHandler<QHBXYZDataArgs> tempEvent = OnNewAccelDataFromExtractorGeneratedEvent;
            if (tempEvent != null)
                tempEvent(this, data);

        }
        /// <summary>
        /// Gyroscope data takes the same path as the accelerometer: processor event in, this
        /// extractor's event out.
        /// </summary>
        public event EventHandler<QHBXYZDataArgs> OnNewGyroDataFromExtractorGeneratedEvent;
        public virtual void OnNewGyroDataFromExtractor(object sender, QHBXYZDataArgs data)
        {
            EventHandler<QHBXYZDataArgs> tempEvent = OnNewGyroDataFromExtractorGeneratedEvent;
            if (tempEvent != null)
                tempEvent(this, data);
        }
        /// <summary>
        /// Magnetometer data is forwarded with the same argument type as the other XYZ sensors.
        /// </summary>
        public event EventHandler<QHBXYZDataArgs> OnNewMagDataFromExtractorGeneratedEvent;
        public virtual void OnNewMagDataFromExtractor(object sender, QHBXYZDataArgs data)
        {
            EventHandler<QHBXYZDataArgs> tempEvent = OnNewMagDataFromExtractorGeneratedEvent;
            if (tempEvent != null)
                tempEvent(this, data);
        }
        /// <summary>
        /// Light data is passed on exactly as the processor built it.
        /// </summary>
        public event EventHandler<QHBLightDataArgs> OnNewLightDataFromExtractorGeneratedEvent;
        public virtual void OnNewLightDataFromExtractor(object sender, QHBLightDataArgs data)
        {
            EventHandler<QHBLightDataArgs> tempEvent = OnNewLightDataFromExtractorGeneratedEvent;
            if (tempEvent != null)
                tempEvent(this, data);
        }
        /// <summary>
        /// Pressure data follows the same forwarding pattern as the other sensors.
        /// </summary>
        public event EventHandler<QHBPressureDataArgs> OnNewPressureDataFromExtractorGeneratedEvent;
        public virtual void OnNewPressureDataFromExtractor(object sender, QHBPressureDataArgs data)
        {
            EventHandler<QHBPressureDataArgs> tempEvent = OnNewPressureDataFromExtractorGeneratedEvent;
            if (tempEvent != null)
                tempEvent(this, data);
        }
        /// <summary>
        /// Temperature data follows the same forwarding pattern as the other sensors.
        /// </summary>
        public event EventHandler<QHBTemperatureDataArgs> OnNewTemperatureDataFromExtractorGeneratedEvent;
        public virtual void OnNewTemperatureDataFromExtractor(object sender, QHBTemperatureDataArgs data)
        {
            EventHandler<QHBTemperatureDataArgs> tempEvent = OnNewTemperatureDataFromExtractorGeneratedEvent;
            if (tempEvent != null)
                tempEvent(this, data);
        }
        /// <summary>
        /// GPS data is forwarded unchanged, with this extractor as sender.
        /// </summary>
        public event EventHandler<QHBGPSDataArgs> OnNewGPSDataFromExtractorGeneratedEvent;
        public virtual void OnNewGPSDataFromExtractor(object sender, QHBGPSDataArgs data)
        {
            EventHandler<QHBGPSDataArgs> tempEvent = OnNewGPSDataFromExtractorGeneratedEvent;
            if (tempEvent != null)
                tempEvent(this, data);
        }
        /// <summary>
        /// PPS arrives as a plain double wrapped in DoubleEventArgs and is forwarded the same way
        /// as the sensor data.
        /// </summary>
        public event EventHandler<DoubleEventArgs> OnNewGPSPPSFromExtractorGeneratedEvent;
        public virtual void OnNewGPSPPSFromExtractor(object sender, DoubleEventArgs gpsPPS)
        {
            EventHandler<DoubleEventArgs> tempEvent = OnNewGPSPPSFromExtractorGeneratedEvent;
            if (tempEvent != null)
                tempEvent(this, gpsPPS);
        }
        #endregion

        #region ToBeRemoved
        /// <summary>
        /// Raised by the event-handler overload of ReorganizeAudioDataBloc with the interleaved
        /// block.
        /// </summary>
        public event EventHandler<BytesEventArgs> OnNewAudioDataListBytesFromExtractorGeneratedEvent;
        /// <summary>
        /// Wraps the array in a new BytesEventArgs on each call; Value holds the very array the
        /// conversion filled, not a copy.
        /// </summary>
        public virtual void OnNewAudioDataListBytesFromExtractor(byte[] datas)
        {
            EventHandler<BytesEventArgs> tempEvent = OnNewAudioDataListBytesFromExtractorGeneratedEvent;
            if (tempEvent != null)
                tempEvent(this, new BytesEventArgs() { Value=datas});
        }
        #endregion
    }


    }

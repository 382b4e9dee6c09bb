/*
 * Turns the decoded binary payloads of an acquisition board into typed values and raises one .NET
 * event per kind of result, picking the decoding by the message's command code. One lock
 * serializes all decoding. Static "last timestamp" fields are shared by every instance, and each
 * sample is forwarded only when its timestamp moves past the stored one. A one-second timer
 * reports how many sensor and real-time sensor messages arrived in the last period and then clears
 * both counters. FixedSizedQueue keeps a rolling window of the latest accelerometer timestamps.
 */
using EventArgsLibrary;
using System;
using System.Collections.Generic;
using System.Diagnostics.Eventing.Reader;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Timers;
using System.Collections.Concurrent;
using Constants;
using Utilities;

namespace MessageProcessor
{
    /// <summary>
    /// Fed through either ProcessDecodedMessage overload; consumers subscribe to the public events
    /// rather than reading return values.
    /// </summary>
    public class MsgProcessor
    {

        /// <summary>
        /// System.Timers.Timer raises Elapsed on a thread-pool thread, so the counter report does
        /// not run on the caller's thread.
        /// </summary>
        private System.Timers.Timer tmrComptageMessage;
        /// <summary>
        /// The status message overwrites these three defaults with the values the board reports.
        /// </summary>
        private double _samplingFrequency = 512000; // Hz
        private int _resolution = 24; //bits
        private int _chanCount = 4;
        private double timeStampVirtual = 0.0;

        /// <summary>
        /// Incremented once per OUTPUT_SENSOR_DATA or OUTPUT_SENSOR_RT_DATA message, not once per
        /// sample, and set back to 0 after each timer report.
        /// </summary>
        private int nbMessageIMUReceived = 0;
        private int nbMessageSpeedReceived = 0;

        /// <summary>
        /// When true, the next OUTPUT_SENSOR_RT_DATA message sets every per-sensor last timestamp
        /// to 0 before decoding, so its samples pass the freshness checks; the flag is then
        /// cleared.
        /// </summary>
        private bool resetTimeStamp = false;

        /// <summary>
        /// Rolling window of the ten most recent accelerometer timestamps; the eleventh Enqueue
        /// drops the oldest entry.
        /// </summary>
        FixedSizedQueue<UInt32> accelTimeStamp = new FixedSizedQueue<UInt32>(10);

        public MsgProcessor()
        {
            // An interval of 1000 ms makes each counter report cover about one second of traffic.
            tmrComptageMessage = new System.Timers.Timer(1000);
            tmrComptageMessage.Elapsed += TmrComptageMessage_Elapsed;
            tmrComptageMessage.Start();
        }

        private void TmrComptageMessage_Elapsed(object sender, ElapsedEventArgs e)
        {
            // The counts are raised first and cleared afterwards; messages counted between those
            // two steps are dropped from every report.
            OnMessageCounter(nbMessageIMUReceived, nbMessageSpeedReceived);

            nbMessageIMUReceived = 0;
            nbMessageSpeedReceived = 0;

        }

        /// <summary>
        /// Fonction pour appel via events
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void ProcessDecodedMessage(object sender, MessageDecodedArgs e)
        {
            // Matches the EventHandler signature so it can be subscribed directly to a decoder's
            // event; it casts the fields and passes them to the typed overload.
            ProcessDecodedMessage((short)e.MsgFunction, (ushort)e.MsgPayloadLength, e.MsgPayload);
        }

        /// <summary>
        /// Per-instance lock that keeps two decodes from interleaving on the shared timestamps and
        /// configuration fields.
        /// </summary>
        object lockProcessDecodedMessage = new object();

        /// <summary>
        /// Static, so every MsgProcessor instance shares them: a sample accepted by one instance
        /// raises the bar for all the others.
        /// </summary>
        static uint lastAccelTimeStamp = 0;
        static uint lastGyroTimeStamp = 0;
        static uint lastMagTimeStamp = 0;
        static uint lastLightTimeStamp = 0;
        static uint lastPressureTimeStamp = 0;
        static uint lastTemperatureTimeStamp = 0;

        /// <summary>
        /// Freshness mark for OUTPUT_SENSOR_DATA samples, shared by every sensor type in that
        /// message. It has no reset threshold, unlike the per-sensor fields.
        /// </summary>
        static uint lastTimeStamp = 0;

        /// <summary>
        /// Starts as DateTime.MinValue, so the first valid GPS fix always passes the &lt;= check.
        /// </summary>
        static DateTime lastGPSDate;
        static double lastPPSTimeStampNs;

        /// <summary>
        /// Setting one of these properties to 0 lets the next sample of that sensor through
        /// whatever its timestamp.
        /// </summary>
        public UInt32 LastAccelTimeStamp
        {
            get { return lastAccelTimeStamp; }
            set { lastAccelTimeStamp = value; }
        }
        public UInt32 LastGyroTimeStamp
        {
            get { return lastGyroTimeStamp; }
            set { lastGyroTimeStamp = value; }
        }
        public UInt32 LastMagTimeStamp
        {
            get { return lastMagTimeStamp; }
            set { lastMagTimeStamp = value; }
        }
        public UInt32 LastLightTimeStamp
        {
            get { return lastLightTimeStamp; }
            set { lastLightTimeStamp = value; }
        }
        public UInt32 LastPressureTimeStamp
        {
            get { return lastPressureTimeStamp; }
            set { lastPressureTimeStamp = value; }
        }
        public UInt32 LastTemperatureTimeStamp
        {
            get { return lastTemperatureTimeStamp; }
            set { lastTemperatureTimeStamp = value; }
        }

        public DateTime LastGPSDate
        {
            get { return lastGPSDate; }
            set { lastGPSDate =  value; }
        }

        /// <summary>
        /// In nanoseconds after the ×10 scaling applied in the PPS branch.
        /// </summary>
        public double LastPPSTimeStampNS
        {
            get { return lastPPSTimeStampNs; }
            set { lastPPSTimeStampNs = value; }
        }


        /// <summary>
        /// Fonction executee à la reception des messages décodés
        /// </summary>
        /// <param name="command"></param>
        /// <param name="payloadLength"></param>
        /// <param name="payload"></param>
        public void ProcessDecodedMessage(Int16 command, UInt16 payloadLength, byte[] payload)
        {
            // Everything below reads and writes shared state, so it all runs inside this lock,
            // including event handlers and the GPS error message box.
            lock (lockProcessDecodedMessage)
            {
                // Declared outside the switch, so in the real-time branch a failed timestamp read
                // leaves ts holding the previous sample's value, or 0 for the first sample.
                UInt32 ts = 0;
                byte[] bytes;
                switch (command)
                {
                    case (short)Constants.CommandToRespi.INPUT_AUDIO_PACKET:
                        OnInputAudioPacketFromQHB(payload);
                        break;

                    case (short)Constants.CommandFromRespi.STATUSE:
                        // Big-endian 32-bit frequency in bytes 0 to 3, where payload[0] is the
                        // most significant byte. Bytes 00 07 D0 00 give 0x0007D000 = 512000.
                        UInt32 sF = (UInt32)((payload[0 + 3]) | (payload[0 + 2] << 8) | (payload[0 + 1] << 16) | (payload[0] << 24));
                        _samplingFrequency = sF;
                        // Bytes 4 and 5 each hold one full value, and the two results are written
                        // into the fields used as defaults above.
                        int nbChan = payload[0 + 4];
                        _chanCount = nbChan;
                        int res = payload[0 + 5];         //bits
                        _resolution = res;
                        // Bytes 6 to 11 each carry one date or time part as a plain byte value,
                        // passed unchanged to the DateTime constructor below.
                        int year = payload[0 + 6];
                        int month = payload[0 + 7];
                        int day = payload[8];
                        int hour = payload[9];
                        int minute = payload[0 + 10];
                        int second = payload[0 + 11];
                        // Bytes 12 to 19 form the board identifier and byte 20 is the recording
                        // flag, where any nonzero value means true.
                        byte[] uid = payload.GetRange(12, 8);
                        bool isRecording = payload[12 + 8] != 0;
                        // Big-endian 32-bit counter in bytes 21 to 24, with payload[21] as the
                        // most significant byte.
                        UInt32 spiPacketReceived = (UInt32)((payload[(12 + 12)]) | (payload[(12 + 11)] << 8) | (payload[(12 + 10)] << 16) | (payload[(12 + 9)] << 24));
                        UInt16 fWVersion = 0;
                        UInt16 battVoltage = 0;
                        // The two optional 16-bit fields are read big-endian from bytes 25–26 and
                        // 27–28 only when payloadLength exceeds 25; otherwise both stay 0.
                        if (payloadLength > 25)
                        {
                            fWVersion = (UInt16)(payload[(12 + 14)] | payload[(12 + 13)] << 8);
                            battVoltage = (UInt16)(payload[(12 + 16)] | payload[(12 + 15)] << 8);
                        }

                        // If the board's date parts are out of range (month 0, for example), the
                        // constructor throws, the exception is swallowed, and boardTime stays
                        // DateTime.MinValue.
                        DateTime boardTime = new DateTime();
                        try
                        {
                            boardTime = new DateTime(year, month, day, hour, minute, second);
                        }
                        catch
                        {
                        }

                        OnStatusFromQHB(sF, nbChan, res, boardTime, uid, isRecording, spiPacketReceived, fWVersion, battVoltage);

                        break;

                    case (short)Constants.CommandFromRespi.ERROR_TEXT:
                        // The whole payload array is decoded as UTF-8 text, regardless of
                        // payloadLength.
                        string strError = System.Text.Encoding.UTF8.GetString(payload);
                        OnErrorTextFromRespirateur(strError);
                        break;

                    case (short)Constants.CommandFromRespi.OUTPUT_SENSOR_DATA:
                        // Header layout: byte 0 is the sensor type, bytes 1 to 4 are single-byte
                        // parameters, bytes 5–6 and 7–8 are 16-bit values, and samples start at
                        // offset 9.
                        nbMessageIMUReceived++;
                        List<Data> rawIMUsamples = new List<Data>();
                        Constants.SensorType imuSensor = (Constants.SensorType)(payload[0]);
                        byte nbAxesIMU = (payload[1]);
                        byte resIMU = (payload[2]);
                        byte scaleIMU = (payload[3]);
                        byte srIMU = (payload[4]);

                        bytes = payload.GetRange(5, 2);
                        ushort sampleCountLastTs = bytes.GetUInt16();
                        bytes = payload.GetRange(7, 2);
                        ushort nbSampleIMU = bytes.GetUInt16();

                        // Stride per sample is 4 timestamp bytes plus resIMU*srIMU/8 data bytes.
                        // With resIMU 16 and srIMU 9 that is 4 + 144/8 = 22, so sample i begins at
                        // 9 + 22i. The loop ends after nbSampleIMU samples or once that start
                        // offset passes payloadLength.
                        for (int i = 0, nbOctetParEchantillon = 4 + (resIMU * srIMU) / 8; i < nbSampleIMU && payloadLength >= nbOctetParEchantillon * i + 9; i++)
                        {
                            bytes = payload.GetRange(9 + i * nbOctetParEchantillon, 4);
                            ts = bytes.GetUInt32();
                            // Strictly increasing only: a repeated or older timestamp is rejected
                            // and logged. The mark is updated before the sensor switch, so
                            // accepted samples of any type raise the bar.
                            if (ts > lastTimeStamp)
                            {
                                lastTimeStamp = ts;
                                switch (imuSensor)
                                {
                                    // Nine big-endian Int16 values follow the 4-byte timestamp at
                                    // offsets 13 to 29 within the sample, in the order accel,
                                    // gyro, mag, each X, Y, Z.
                                    case Constants.SensorType.IMU:

                                        RAWIMUData imuData = new RAWIMUData();
                                        imuData.timeStamp = ts;
                                        byte[] arr16 = payload.GetRange(13 + i * nbOctetParEchantillon, 2);

                                        // The payload is big-endian while BitConverter reads host
                                        // order, so each two-byte slice is reversed on
                                        // little-endian machines before conversion.
                                        if (BitConverter.IsLittleEndian)
                                            Array.Reverse(arr16);
                                        imuData.accelX = BitConverter.ToInt16(arr16, 0);

                                        arr16 = payload.GetRange(15 + i * nbOctetParEchantillon, 2);
                                        if (BitConverter.IsLittleEndian)
                                            Array.Reverse(arr16);
                                        imuData.accelY = BitConverter.ToInt16(arr16, 0);
                                        arr16 = payload.GetRange(17 + i * nbOctetParEchantillon, 2);
                                        if (BitConverter.IsLittleEndian)
                                            Array.Reverse(arr16);
                                        imuData.accelZ = BitConverter.ToInt16(arr16, 0);

                                        arr16 = payload.GetRange(19 + i * nbOctetParEchantillon, 2);
                                        if (BitConverter.IsLittleEndian)
                                            Array.Reverse(arr16);
                                        imuData.gyroX = BitConverter.ToInt16(arr16, 0);
                                        arr16 = payload.GetRange(21 + i * nbOctetParEchantillon, 2);
                                        if (BitConverter.IsLittleEndian)
                                            Array.Reverse(arr16);
                                        imuData.gyroY = BitConverter.ToInt16(arr16, 0);
                                        arr16 = payload.GetRange(23 + i * nbOctetParEchantillon, 2);
                                        if (BitConverter.IsLittleEndian)
                                            Array.Reverse(arr16);
                                        imuData.gyroZ = BitConverter.ToInt16(arr16, 0);

                                        arr16 = payload.GetRange(25 + i * nbOctetParEchantillon, 2);
                                        if (BitConverter.IsLittleEndian)
                                            Array.Reverse(arr16);
                                        imuData.magX = BitConverter.ToInt16(arr16, 0);
                                        arr16 = payload.GetRange(27 + i * nbOctetParEchantillon, 2);
                                        if (BitConverter.IsLittleEndian)
                                            Array.Reverse(arr16);
                                        imuData.magY = BitConverter.ToInt16(arr16, 0);
                                        arr16 = payload.GetRange(29 + i * nbOctetParEchantillon, 2);
                                        if (BitConverter.IsLittleEndian)
                                            Array.Reverse(arr16);
                                        imuData.magZ = BitConverter.ToInt16(arr16, 0);

                                        rawIMUsamples.Add(imuData);

                                        Console.WriteLine("IMU OK");

                                        // The raw integer sample goes to Toolbox.Normalize
                                        // together with the header's scale and rate bytes, and the
                                        // converted result is raised as the IMU event.
                                        OnIMUDataFromQHB(Toolbox.Normalize(imuData, scaleIMU, srIMU));
                                        break;

                                    // In this message type, samples of the single-axis sensor
                                    // types update lastTimeStamp but raise no event.
                                    case Constants.SensorType.ACCELERATION:
                                        break;
                                    case Constants.SensorType.GYRO:
                                        break;
                                    case Constants.SensorType.MAG:
                                        break;
                                    case Constants.SensorType.TEMPERATURE:
                                        break;
                                    case Constants.SensorType.PRESSURE:
                                        break;
                                    case Constants.SensorType.LIGHT:
                                        break;
                                }
                            }
                            else
                                Console.WriteLine("TS IMU Error");
                        }

                        break;

                    case (short)Constants.CommandFromRespi.OUTPUT_SENSOR_RT_DATA:
                        nbMessageSpeedReceived++;

                        // The reset runs before any sample is decoded, so the whole message is
                        // judged against zeroed marks.
                        if (resetTimeStamp)
                        {
                            resetTimeStamp = false;
                            lastAccelTimeStamp = 0;
                            lastGyroTimeStamp = 0;
                            lastMagTimeStamp = 0;
                            lastPressureTimeStamp = 0;
                            lastTemperatureTimeStamp = 0;
                            lastLightTimeStamp = 0;
                        }

                        // Header: byte 0 is the sensor type, byte 1 is a count, byte 2 is a
                        // per-sample size factor, bytes 3–6 are a float rate, byte 7 is the scale,
                        // bytes 8–11 are a float period and byte 12 is the sample count, which
                        // caps the count at 255.
                        Constants.SensorType sensor = (Constants.SensorType)(payload[0]);
                        byte nbAxes = (payload[1]);
                        byte resSensor = (payload[2]);

                        bytes = payload.GetRange(3, 4);
                        float sr = bytes.GetFloat();

                        byte scale = (payload[7]);

                        bytes = payload.GetRange(8, 4);
                        float executionPeriod = bytes.GetFloat();

                        ushort nbSample = payload[12];

                        // With resSensor 3 and scale 16 the stride is 48/8 + 4 = 10 bytes: the
                        // timestamp sits at 13 + 10i and the values at 17, 19 and 21 + 10i.
                        int nbOctetParEchantillonOdo = ((resSensor * scale) / 8) + 4;

                        // Same guard as the IMU loop: it stops after nbSample samples or once the
                        // start offset 13 + stride*i passes payloadLength.
                        for (int i = 0; i < nbSample && payloadLength >= (nbOctetParEchantillonOdo * i) + 13; i++)
                        {
                            // A failed slice is swallowed here, and the switch below then runs
                            // with the previous ts.
                            try
                            {
                                bytes = payload.GetRange(13 + i * nbOctetParEchantillonOdo, 4);
                                ts = bytes.GetUInt32();
                            }
                            catch
                            {
                            }

                            try
                            {
                                byte[] arr16;

                                switch (sensor)
                                {
                                    case Constants.SensorType.IMU:
                                        break;

                                    case Constants.SensorType.ACCELERATION:
                                        // Every accelerometer timestamp enters the window,
                                        // including ones rejected below.
                                        accelTimeStamp.Enqueue(ts);

                                        // Once the window holds ten entries, this sums them as
                                        // ints and divides by the count; until then mean stays 0.
                                        int mean = 0;
                                        if (accelTimeStamp.IsFull)
                                        {
                                            for (int j = 0; j < accelTimeStamp.Count(); j++)
                                            {
                                                mean += (int)accelTimeStamp.ElementAt(j);
                                            }
                                            mean /= accelTimeStamp.Count();
                                        }

                                        // The stored mark returns to 0 once it reaches 500000000,
                                        // so the next sample is accepted even with a small
                                        // timestamp. For example, a stored 500000010 followed by
                                        // ts 12 resets the mark to 0, and 12 > 0 passes.
                                        if (lastAccelTimeStamp >= 500000000)
                                            lastAccelTimeStamp = 0;

                                        // An equal timestamp is rejected as well, so a packet sent
                                        // twice raises its samples only once.
                                        if (ts > lastAccelTimeStamp)
                                        {
                                            lastAccelTimeStamp = ts;

                                            RAWXYZData xyz = new RAWXYZData();
                                            xyz.timeStamp = ts;

                                            // Each axis occupies scale/8 bytes; scale 16 gives
                                            // 2-byte axes laid out back to back after the 4-byte
                                            // timestamp.
                                            byte res8 = (byte)(scale / 8);
                                            // The slice is reversed on little-endian hosts, and
                                            // ToInt16 reads its first two bytes as a signed value.
                                            bytes = payload.GetRange(17 + i * nbOctetParEchantillonOdo, res8);

                                            if (BitConverter.IsLittleEndian)
                                                Array.Reverse(bytes);
                                            xyz.X = BitConverter.ToInt16(bytes, 0);

                                            bytes = payload.GetRange(17 + res8 + i * nbOctetParEchantillonOdo, res8);
                                            if (BitConverter.IsLittleEndian)
                                                Array.Reverse(bytes);
                                            xyz.Y = BitConverter.ToInt16(bytes, 0);

                                            bytes = payload.GetRange(17 + 2 * res8 + i * nbOctetParEchantillonOdo, res8);
                                            if (BitConverter.IsLittleEndian)
                                                Array.Reverse(bytes);
                                            xyz.Z = BitConverter.ToInt16(bytes, 0);

                                            // The raw integer axes, the float rate and the scale
                                            // byte go to Toolbox.Normalize, and the converted
                                            // sample is raised.
                                            OnAccelDataFromQHB(Toolbox.Normalize(xyz, sr, scale));
                                        }

                                        break;

                                    // Same layout, wrap reset and strict ordering as the
                                    // accelerometer case, but tracked in its own timestamp field.
                                    case Constants.SensorType.GYRO:
                                        if (lastGyroTimeStamp >= 500000000)
                                            lastGyroTimeStamp = 0;

                                        if (ts > lastGyroTimeStamp)
                                        {
                                            lastGyroTimeStamp = ts;
                                            RAWXYZData xyzGyro = new RAWXYZData();
                                            xyzGyro.timeStamp = ts;
                                            byte res8 = (byte)(scale / 8);

                                            arr16 = payload.GetRange(17 + i * nbOctetParEchantillonOdo, res8);
                                            if (BitConverter.IsLittleEndian)
                                                Array.Reverse(arr16);
                                            xyzGyro.X = BitConverter.ToInt16(arr16, 0);
                                            arr16 = payload.GetRange(17 + res8 + i * nbOctetParEchantillonOdo, res8);
                                            if (BitConverter.IsLittleEndian)
                                                Array.Reverse(arr16);
                                            xyzGyro.Y = BitConverter.ToInt16(arr16, 0);
                                            arr16 = payload.GetRange(17 + 2 * res8 + i * nbOctetParEchantillonOdo, res8);
                                            if (BitConverter.IsLittleEndian)
                                                Array.Reverse(arr16);
                                            xyzGyro.Z = BitConverter.ToInt16(arr16, 0);

                                            OnGyroDataFromQHB(Toolbox.Normalize(xyzGyro, sr, scale));
                                        }
                                        break;

                                    // Same decoding path as the gyroscope, raised through the
                                    // magnetometer event.
                                    case Constants.SensorType.MAG:
                                        if (lastMagTimeStamp >= 500000000)
                                            lastMagTimeStamp = 0;

                                        if (ts > lastMagTimeStamp)
                                        {
                                            lastMagTimeStamp = ts;
                                            RAWXYZData xyzMag = new RAWXYZData();
                                            xyzMag.timeStamp = ts;

                                            byte res8 = (byte)(scale / 8);

                                            arr16 = payload.GetRange(17 + i * nbOctetParEchantillonOdo, res8);
                                            if (BitConverter.IsLittleEndian)
                                                Array.Reverse(arr16);
                                            xyzMag.X = BitConverter.ToInt16(arr16, 0);

                                            arr16 = payload.GetRange(17 + res8 + i * nbOctetParEchantillonOdo, res8);
                                            if (BitConverter.IsLittleEndian)
                                                Array.Reverse(arr16);
                                            xyzMag.Y = BitConverter.ToInt16(arr16, 0);

                                            arr16 = payload.GetRange(17 + 2 * res8 + i * nbOctetParEchantillonOdo, res8);
                                            if (BitConverter.IsLittleEndian)
                                                Array.Reverse(arr16);
                                            xyzMag.Z = BitConverter.ToInt16(arr16, 0);

                                            OnMagDataFromQHB(Toolbox.Normalize(xyzMag, sr, scale));
                                        }
                                        break;

                                    // The same 500000000 reset applies to temperature, which keeps
                                    // its own mark.
                                    case Constants.SensorType.TEMPERATURE:
                                        if (lastTemperatureTimeStamp >= 500000000)
                                            lastTemperatureTimeStamp = 0;

                                        if (ts > lastTemperatureTimeStamp)
                                        {
                                            lastTemperatureTimeStamp = ts;
                                            TemperatureData tData = new TemperatureData();
                                            // Divided by 1000 into a double: ts 12345 becomes
                                            // 12.345.
                                            tData.timeStamp = ts / (double)1000;

                                            byte res8 = (byte)(scale / 8);
                                            try
                                            {
                                                bytes = payload.GetRange(17 + i * nbOctetParEchantillonOdo, res8);
                                                // The slice is read as a float in host byte order
                                                // without reversal. A slice shorter than four bytes
                                                // makes ToSingle throw, and the inner catch only
                                                // logs it; the mark has already advanced, so that
                                                // timestamp will not be retried.
                                                tData.temperature = BitConverter.ToSingle(bytes, 0);

                                                OnTemperatureDataFromQHB(tData);
                                            }
                                            catch
                                            {
                                                Console.WriteLine("Exception : ProcessDecodedMessage");
                                            }

                                        }
                                        break;

                                    // Pressure has the same timestamp handling as temperature,
                                    // including the division by 1000, but the value is read
                                    // through the GetFloat helper.
                                    case Constants.SensorType.PRESSURE:
                                        if (lastPressureTimeStamp >= 500000000)
                                            lastPressureTimeStamp = 0;

                                        if (ts > lastPressureTimeStamp)
                                        {
                                            lastPressureTimeStamp = ts;
                                            PressureData pData = new PressureData();
                                            pData.timeStamp = ts / (double)1000;

                                            byte res8 = (byte)(scale / 8);
                                            bytes = payload.GetRange(17 + i * nbOctetParEchantillonOdo, res8);
                                            pData.pressure = bytes.GetFloat();

                                            OnPressureDataFromQHB(pData);
                                        }
                                        break;

                                    // Two unsigned big-endian channels of scale/8 bytes each
                                    // follow the timestamp. The timestamp is kept raw, not divided
                                    // by 1000.
                                    case Constants.SensorType.LIGHT:
                                        if (lastLightTimeStamp >= 500000000)
                                            lastLightTimeStamp = 0;

                                        if (ts > lastLightTimeStamp)
                                        {
                                            lastLightTimeStamp = ts;

                                            LightData data = new LightData();

                                            data.timeStamp = ts;

                                            byte res8 = (byte)(scale / 8);

                                            arr16 = payload.GetRange(17 + i * nbOctetParEchantillonOdo, res8);
                                            if (BitConverter.IsLittleEndian)
                                                Array.Reverse(arr16);
                                            data.ch0 = BitConverter.ToUInt16(arr16, 0);

                                            arr16 = payload.GetRange(17 + res8 + i * nbOctetParEchantillonOdo, res8);
                                            if (BitConverter.IsLittleEndian)
                                                Array.Reverse(arr16);
                                            data.ch1 = BitConverter.ToUInt16(arr16, 0);

                                            OnLightDataFromQHB(data);
                                        }
                                        break;
                                }
                            }
                            catch
                            {
                                // Any other exception in a sample is printed with the command in
                                // hex, and the loop moves on to the next sample.
                                Console.WriteLine("erreur de trame:{0:X}", command);
                            }
                        }


                        break;

                    case (short)Constants.CommandFromRespi.OUTPUT_GPS_DATA:
                        try
                        {
                            Utilities.GPSDatas gpsDatas = new GPSDatas();
                            // The millisecond field at offset 3 is read in host byte order, unlike
                            // the big-endian fields elsewhere. Values above 999 are forced to 0
                            // because DateTime accepts only 0 to 999.
                            ushort msOfSecond = BitConverter.ToUInt16(payload, 3);
                            if (msOfSecond > 999)
                                msOfSecond = 0;

                            // The constructor takes year, month and day from bytes 7, 6 and 5 and
                            // hour, minute and second from bytes 0, 1 and 2, each as a plain byte
                            // value. An out-of-range part throws and ends in the catch below.
                            gpsDatas.dateOfFix = new DateTime(payload[7], payload[6], payload[5], payload[0], payload[1], payload[2], msOfSecond);
                            // The float fields start at offsets 10, 15, 20, 24 and 28 and are read
                            // in host byte order. The direction letters are single bytes cast to
                            // char.
                            gpsDatas.fix = (BitConverter.ToBoolean(payload, 8));
                            gpsDatas.fixQuality = (payload[9]);
                            gpsDatas.latitude = BitConverter.ToSingle(payload, 10);
                            gpsDatas.latitudeDirection = (char)(payload[14]);
                            gpsDatas.longitude = BitConverter.ToSingle(payload, 15);
                            gpsDatas.longitudeDirection = (char)(payload[19]);
                            gpsDatas.speed = BitConverter.ToSingle(payload, 20);
                            gpsDatas.angle = BitConverter.ToSingle(payload, 24);
                            gpsDatas.altitude = BitConverter.ToSingle(payload, 28);
                            gpsDatas.satellites = (payload[32]);
                            gpsDatas.antenna = (payload[33]);

                            // Unlike the sensor checks, an equal date is accepted, so several
                            // messages stamped with the same fix time all get through.
                            if (lastGPSDate <= gpsDatas.dateOfFix)
                            {
                                lastGPSDate = gpsDatas.dateOfFix;
                                OnGPSDataFromQHB(gpsDatas);
                            }
                        }
                        catch (Exception e)
                        {
                            // A modal message box is shown while the processing lock is held, so
                            // other decodes wait until it is closed.
                            MessageBox.Show("Error Decodage trame GPS: " + e.Message);
                        }
                        break;

                    case (short)Constants.CommandFromRespi.OUTPUT_GPS_PPS:

                        // Eight big-endian bytes are reversed on little-endian hosts and read as
                        // an unsigned 64-bit count.
                        bytes = payload.GetRange(0, 8);
                        if (BitConverter.IsLittleEndian)
                            Array.Reverse(bytes);
                        // The count is widened to double before scaling: a raw value of 100
                        // becomes 1000.
                        double currentPPSTimeStampNs = BitConverter.ToUInt64(bytes, 0);
                        currentPPSTimeStampNs *= 10; //unit is 10 ns
                        // Strictly increasing only; a repeated pulse stamp raises nothing.
                        if (currentPPSTimeStampNs > lastPPSTimeStampNs)
                        {
                            lastPPSTimeStampNs = currentPPSTimeStampNs;
                            OnGPSPPSFromQHB(currentPPSTimeStampNs);
                        }

                        break;
                }
            }
        }


        //////////////Events///////////
        public event System.EventHandler<EventArgsLibrary.QHBStatusEventArgs> OnStatusFromQHBGeneratedEvent;
        /// <summary>
        /// Every raiser copies the event delegate into a local first, so a handler removed between
        /// the null check and the call cannot cause a null invocation. With no subscribers, the
        /// raiser does nothing.
        /// </summary>
        public virtual void OnStatusFromQHB(UInt32 samplingFreq, int nbChan, int res, DateTime boardTime, byte[] uuid, bool isRecording, UInt32 spiPacketReceived, UInt16 fwVersion, UInt16 battVoltage)
        {
            EventHandler<QHBStatusEventArgs> raiseEvent = OnStatusFromQHBGeneratedEvent;

            if (raiseEvent != null)
            {
                raiseEvent(this, new QHBStatusEventArgs()
                {
                    samplingFreq = samplingFreq,
                    nbChanUsed = nbChan,
                    resolution = res,
                    boardDT = boardTime,
                    UUID = uuid,
                    isRecording = isRecording,
                    spiPacketReceived = spiPacketReceived,
                    FWVersion = fwVersion,
                    battVoltageMV = battVoltage
                });
            }
        }

        public event System.EventHandler<EventArgsLibrary.BytesEventArgs> OnInputAudioPacketFromQHBGeneratedEvent;
        /// <summary>
        /// The payload array is handed over as is, without copying, so subscribers see the caller's
        /// buffer.
        /// </summary>
        public virtual void OnInputAudioPacketFromQHB(byte[] payload)
        {
            EventHandler<BytesEventArgs> raiseEvent = OnInputAudioPacketFromQHBGeneratedEvent;

            if (raiseEvent != null)
            {
                raiseEvent(this, new BytesEventArgs() 
                {
                    Value = payload
                });
            }
        }

        public event System.EventHandler<QHBIMUDataArgs> OnIMUDataFromQHBGeneratedEvent;
        /// <summary>
        /// Receives the normalized IMU sample produced by Toolbox.Normalize.
        /// </summary>
        public virtual void OnIMUDataFromQHB(IMUData data)
        {
            EventHandler<QHBIMUDataArgs> raiseEvent = OnIMUDataFromQHBGeneratedEvent;

            if (raiseEvent != null)
            {
                raiseEvent(this, new QHBIMUDataArgs()
                {
                    data = data
                });
            }
        }

        public event System.EventHandler<QHBXYZDataArgs> OnAccelDataFromQHBGeneratedEvent;
        /// <summary>
        /// The accelerometer, gyroscope and magnetometer raisers share QHBXYZDataArgs, so a
        /// subscriber can tell them apart only by the event it joined.
        /// </summary>
        public virtual void OnAccelDataFromQHB(SensorXYZData data)
        {
            EventHandler<QHBXYZDataArgs> raiseEvent = OnAccelDataFromQHBGeneratedEvent;

            if (raiseEvent != null)
            {
                raiseEvent(this, new QHBXYZDataArgs()
                {
                    data = data
                });
            }
        }

        public event System.EventHandler<QHBXYZDataArgs> OnGyroDataFromQHBGeneratedEvent;
        public virtual void OnGyroDataFromQHB(SensorXYZData data)
        {
            EventHandler<QHBXYZDataArgs> raiseEvent = OnGyroDataFromQHBGeneratedEvent;

            if (raiseEvent != null)
            {
                raiseEvent(this, new QHBXYZDataArgs()
                {
                    data = data
                });
            }
        }

        public event System.EventHandler<QHBXYZDataArgs> OnMagDataFromQHBGeneratedEvent;
        public virtual void OnMagDataFromQHB(SensorXYZData data)
        {
            EventHandler<QHBXYZDataArgs> raiseEvent = OnMagDataFromQHBGeneratedEvent;

            if (raiseEvent != null)
            {
                raiseEvent(this, new QHBXYZDataArgs()
                {
                    data = data
                });
            }
        }

        public event System.EventHandler<QHBLightDataArgs> OnLightDataFromQHBGeneratedEvent;
        /// <summary>
        /// Carries the raw channel counts and the raw timestamp, with no normalization.
        /// </summary>
        public virtual void OnLightDataFromQHB(LightData data)
        {
            EventHandler<QHBLightDataArgs> raiseEvent = OnLightDataFromQHBGeneratedEvent;

            if (raiseEvent != null)
            {
                raiseEvent(this, new QHBLightDataArgs()
                {
                    data = data
                });
            }
        }

        public event System.EventHandler<QHBPressureDataArgs> OnPressureDataFromQHBGeneratedEvent;
        /// <summary>
        /// The pressure timestamp here has already been divided by 1000.
        /// </summary>
        public virtual void OnPressureDataFromQHB(PressureData data)
        {
            EventHandler<QHBPressureDataArgs> raiseEvent = OnPressureDataFromQHBGeneratedEvent;

            if (raiseEvent != null)
            {
                raiseEvent(this, new QHBPressureDataArgs()
                {
                    data = data
                });
            }
        }

        public event System.EventHandler<QHBTemperatureDataArgs> OnTemperatureDataFromQHBGeneratedEvent;
        /// <summary>
        /// Raised only when the float read succeeded; failed reads are logged instead.
        /// </summary>
        public virtual void OnTemperatureDataFromQHB(TemperatureData data)
        {
            EventHandler<QHBTemperatureDataArgs> raiseEvent = OnTemperatureDataFromQHBGeneratedEvent;

            if (raiseEvent != null)
            {
                raiseEvent(this, new QHBTemperatureDataArgs()
                {
                    data = data
                });
            }
        }

        public event System.EventHandler<QHBGPSDataArgs> OnGPSDataFromQHBGeneratedEvent;
        /// <summary>
        /// Raised for each fix whose date is not older than the last accepted one.
        /// </summary>
        public virtual void OnGPSDataFromQHB(Utilities.GPSDatas datas)
        {
            EventHandler<QHBGPSDataArgs> raiseEvent = OnGPSDataFromQHBGeneratedEvent;

            if (raiseEvent != null)
            {
                raiseEvent(this, new QHBGPSDataArgs()
                {
                    datas = datas
                });
            }
        }

        public event System.EventHandler<DoubleEventArgs> OnGPSPPSFromQHBGeneratedEvent;
        /// <summary>
        /// The value is in nanoseconds, already multiplied by 10 from the raw count.
        /// </summary>
        public virtual void OnGPSPPSFromQHB(double PPSTimeStamp)
        {
            EventHandler<DoubleEventArgs> raiseEvent = OnGPSPPSFromQHBGeneratedEvent;

            if (raiseEvent != null)
            {
                raiseEvent(this, new DoubleEventArgs()
                {
                    Value = PPSTimeStamp
                });
            }
        }


        public event System.EventHandler<StringEventArgs> OnErrorTextFromRespirateurGeneratedEvent;
        /// <summary>
        /// Receives the UTF-8 text decoded from an ERROR_TEXT payload.
        /// </summary>
        public virtual void OnErrorTextFromRespirateur(string str)
        {
            EventHandler<StringEventArgs> raiseEvent = OnErrorTextFromRespirateurGeneratedEvent;

            if (raiseEvent != null)
            {
                raiseEvent(this, new StringEventArgs()
                {
                    value = str
                });
            }
        }

        public event System.EventHandler<MsgCounterArgs> OnMessageCounterEvent;

        /// <summary>
        /// Runs on the timer's thread-pool thread, not inside the processing lock, so subscribers
        /// that update a UI need to marshal the call.
        /// </summary>
        public virtual void OnMessageCounter(int nbMessageFromImu, int nbMessageFromOdometry)
        {
            EventHandler<MsgCounterArgs> raiseEvent = OnMessageCounterEvent;

            if (raiseEvent != null)
            {
                // Appel de l'abonné sur l'événement 
                raiseEvent(this, new MsgCounterArgs()
                {
                    nbMessageIMU = nbMessageFromImu,
                    nbMessageOdometry = nbMessageFromOdometry
                });
            }
        }


    }

    /// <summary>
    /// Keeps at most Limit items and drops the oldest on overflow. The queue is thread-safe, and
    /// trimming is serialized by a separate lock.
    /// </summary>
    public class FixedSizedQueue<T>
    {
        /// <summary>
        /// Items come out in insertion order, so trimming from the head removes the oldest first.
        /// </summary>
        readonly ConcurrentQueue<T> q = new ConcurrentQueue<T>();
        private object lockObject = new object();

        public FixedSizedQueue() { }

        /// <summary>
        /// With the parameterless constructor Limit stays 0: every Enqueue is trimmed straight back
        /// to empty, and IsFull reports true.
        /// </summary>
        public FixedSizedQueue(int limit)
        {
            this.Limit = limit;
        }

        public int Limit { get; set; }

        /// <summary>
        /// The add happens outside the lock and only the trim is locked, so the count can exceed
        /// Limit briefly until the trimming loop runs. With Limit 10, the eleventh add dequeues the
        /// first item.
        /// </summary>
        public void Enqueue(T obj)
        {
            q.Enqueue(obj);
            // The loop keeps dequeuing while the count is above Limit, so enqueues from several
            // threads still settle back to Limit items.
            lock (lockObject)
            {
                T overflow;
                while (q.Count > Limit && q.TryDequeue(out overflow)) ;
            }
        }

        /// <summary>
        /// Index 0 is the oldest item. Each call walks the queue from its head, so reading every
        /// index in a loop costs time proportional to the square of the count.
        /// </summary>
        public T ElementAt(int index)
        {
            return q.ElementAt(index);
        }

        public int Count()
        {
            return q.Count;
        }

        /// <summary>
        /// Exact equality: it is true only when Count equals Limit, which the trimming in Enqueue
        /// keeps as the maximum.
        /// </summary>
        public bool IsFull
        {
            get => q.Count == Limit;
        }
    }
}

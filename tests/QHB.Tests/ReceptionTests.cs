/*
 * Feeds byte chunks to MsgDecoder, with MsgProcessor subscribed to both its audio and message
 * events, and records everything the processor raises into one list in arrival order. The tests
 * check status decoding, per-sensor scaling of real-time data, GPS and PPS decoding, and the
 * per-second message counter. They also check that noise, a bad checksum and an older time stamp
 * are dropped, which is why the constructor resets the processor's last time stamps.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Constants;
using EventArgsLibrary;
using MessageDecoder;
using MessageProcessor;
using Utilities;
using Xunit;
using static QHB.Tests.Frames;

namespace QHB.Tests
{
    /// <summary>
    /// Réception : MsgDecoder relié à MsgProcessor comme dans Program
    /// </summary>
    public class ReceptionTests
    {
        readonly MsgDecoder decoder = new MsgDecoder();
        readonly MsgProcessor processor = new MsgProcessor();
        /// <summary>
        /// The list holds event args for status and audio, the data object for sensors and GPS, and
        /// the plain value for PPS, so tests cast each entry by its position.
        /// </summary>
        readonly List<object> received = new List<object>();

        public ReceptionTests()
        {
            decoder.OnAudioDataBlockDecodedEvent += processor.ProcessDecodedMessage;
            decoder.OnMessageDecodedEvent += processor.ProcessDecodedMessage;
            processor.OnStatusFromQHBGeneratedEvent += (s, e) => received.Add(e);
            processor.OnInputAudioPacketFromQHBGeneratedEvent += (s, e) => received.Add(e);
            processor.OnAccelDataFromQHBGeneratedEvent += (s, e) => received.Add(e.data);
            processor.OnGyroDataFromQHBGeneratedEvent += (s, e) => received.Add(e.data);
            processor.OnMagDataFromQHBGeneratedEvent += (s, e) => received.Add(e.data);
            processor.OnLightDataFromQHBGeneratedEvent += (s, e) => received.Add(e.data);
            processor.OnPressureDataFromQHBGeneratedEvent += (s, e) => received.Add(e.data);
            processor.OnTemperatureDataFromQHBGeneratedEvent += (s, e) => received.Add(e.data);
            processor.OnGPSDataFromQHBGeneratedEvent += (s, e) => received.Add(e.datas);
            processor.OnGPSPPSFromQHBGeneratedEvent += (s, e) => received.Add(e.Value);
            // comme Program.ResetTimeStamp
            processor.LastAccelTimeStamp = processor.LastGyroTimeStamp = processor.LastMagTimeStamp = 0;
            processor.LastLightTimeStamp = processor.LastPressureTimeStamp = processor.LastTemperatureTimeStamp = 0;
            processor.LastPPSTimeStampNS = 0;
            processor.LastGPSDate = DateTime.MinValue;
        }

        /// <summary>
        /// Each chunk goes in its own DataReceivedArgs, so a frame split across chunks must be
        /// rebuilt by the decoder.
        /// </summary>
        void Receive(params byte[][] chunks)
        {
            foreach (byte[] chunk in chunks)
                decoder.DecodeMsgReceived(this, new DataReceivedArgs { Data = chunk });
        }

        [Fact]
        public void StatusIsDecoded()
        {
            // The 29-byte status holds 256000 Hz, 2 channels, 16 bits, year 26, month 12, day 10,
            // 14:30:05, a UUID of 1 to 8, the recording flag, 1234 SPI packets, firmware 0x0102
            // and battery 0x0E10.
            byte[] status = BigEndian(256000u).Concat(new byte[] { 2, 16, 26, 12, 10, 14, 30, 5 }).Concat(Enumerable.Range(1, 8).Select(i => (byte)i))
                .Concat(new byte[] { 1 }).Concat(BigEndian(1234u)).Concat(new byte[] { 0x01, 0x02, 0x0E, 0x10 }).ToArray();
            Receive(Frame((int)CommandFromRespi.STATUSE, status));

            QHBStatusEventArgs e = Assert.IsType<QHBStatusEventArgs>(Assert.Single(received));
            Assert.Equal(256000u, e.samplingFreq);
            Assert.Equal(2, e.nbChanUsed);
            Assert.Equal(16, e.resolution);
            // The year stays 26, not 2026.
            Assert.Equal(new DateTime(26, 12, 10, 14, 30, 5), e.boardDT);
            Assert.Equal(new byte[] { 1, 2, 3, 4, 5, 6, 7, 8 }, e.UUID);
            Assert.True(e.isRecording);
            Assert.Equal(1234u, e.spiPacketReceived);
            Assert.Equal(0x0102, e.FWVersion);
            // 0x0E10 = 3600 mV.
            Assert.Equal(3600, e.battVoltageMV);
        }

        [Fact]
        public void SensorRealTimeDataIsScaledPerSensor()
        {
            // XYZ sensors are at scale 16: 16384 (0x4000) gives 8, -8192 gives -4 and -16384
            // (0xC000) gives -8. Light values pass through raw as 0x0102 and 0x0304, and pressure
            // and temperature are little-endian floats.
            Receive(Frame((int)CommandFromRespi.OUTPUT_SENSOR_RT_DATA, Accel(10, 16384, -8192, 0)),
                Frame((int)CommandFromRespi.OUTPUT_SENSOR_RT_DATA, SensorRT(SensorType.GYRO, 3, 16, 11, 0x40, 0x00, 0x00, 0x00, 0xC0, 0x00)),
                Frame((int)CommandFromRespi.OUTPUT_SENSOR_RT_DATA, SensorRT(SensorType.MAG, 3, 16, 12, 0x40, 0x00, 0x00, 0x00, 0xC0, 0x00)),
                Frame((int)CommandFromRespi.OUTPUT_SENSOR_RT_DATA, SensorRT(SensorType.LIGHT, 2, 16, 13, 0x01, 0x02, 0x03, 0x04)),
                Frame((int)CommandFromRespi.OUTPUT_SENSOR_RT_DATA, SensorRT(SensorType.PRESSURE, 1, 32, 14000, BitConverter.GetBytes(1013.25f))),
                Frame((int)CommandFromRespi.OUTPUT_SENSOR_RT_DATA, SensorRT(SensorType.TEMPERATURE, 1, 32, 15000, BitConverter.GetBytes(12.5f))));

            // Six events arrive in order. The pressure and temperature time stamps 14000 and 15000
            // come out as 14 and 15, while the others are unchanged.
            Assert.Equal(6, received.Count);
            SensorXYZData accel = (SensorXYZData)received[0], gyro = (SensorXYZData)received[1], mag = (SensorXYZData)received[2];
            Assert.Equal(new double[] { 10, 8, -4, 0 }, new[] { accel.timeStamp, accel.X, accel.Y, accel.Z });
            Assert.Equal(new double[] { 11, 8, 0, -8 }, new[] { gyro.timeStamp, gyro.X, gyro.Y, gyro.Z });
            Assert.Equal(new double[] { 12, 8, 0, -8 }, new[] { mag.timeStamp, mag.X, mag.Y, mag.Z });
            LightData light = (LightData)received[3];
            Assert.Equal(new double[] { 13, 0x0102, 0x0304 }, new[] { light.timeStamp, light.ch0, light.ch1 });
            PressureData pressure = (PressureData)received[4];
            Assert.Equal(new[] { 14, 1013.25 }, new[] { pressure.timeStamp, pressure.pressure });
            TemperatureData temperature = (TemperatureData)received[5];
            Assert.Equal(new[] { 15, 12.5 }, new[] { temperature.timeStamp, temperature.temperature });
        }

        [Fact]
        public void MessageCounterCountsSensorMessagesEverySecond()
        {
            int imu = 0, odometry = 0;
            processor.OnMessageCounterEvent += (s, e) => { imu += e.nbMessageIMU; odometry += e.nbMessageOdometry; };
            // One OUTPUT_SENSOR_DATA frame of type IMU and two real-time accelerometer frames
            // should give counts of 1 IMU and 2 odometry.
            Receive(Frame((int)CommandFromRespi.OUTPUT_SENSOR_DATA, (byte)SensorType.IMU, 9, 16, 2, 9, 0, 0, 0, 0),
                Frame((int)CommandFromRespi.OUTPUT_SENSOR_RT_DATA, Accel(50, 1, 1, 1)),
                Frame((int)CommandFromRespi.OUTPUT_SENSOR_RT_DATA, Accel(51, 1, 1, 1)));

            // The counter reports on a one-second timer, so the test polls for up to 3 s. Counts
            // are summed because the messages may fall into two reports.
            for (int i = 0; i < 30 && imu + odometry < 3; i++)
                System.Threading.Thread.Sleep(100);
            Assert.Equal(new[] { 1, 2 }, new[] { imu, odometry });
        }

        [Fact]
        public void GPSAndPPSAreDecoded()
        {
            // The GPS payload is hour, minute, second, milliseconds 250 as a little-endian ushort,
            // day, month, year, fix and quality. Then come latitude, N, longitude, E, speed, angle
            // and altitude as floats, 9 satellites and antenna 1.
            byte[] gps = new byte[] { 14, 30, 5 }.Concat(BitConverter.GetBytes((ushort)250)).Concat(new byte[] { 10, 12, 26, 1, 2 })
                .Concat(BitConverter.GetBytes(43.1f)).Concat(new[] { (byte)'N' }).Concat(BitConverter.GetBytes(5.9f)).Concat(new[] { (byte)'E' })
                .Concat(BitConverter.GetBytes(1.5f)).Concat(BitConverter.GetBytes(90f)).Concat(BitConverter.GetBytes(-3f)).Concat(new byte[] { 9, 1 }).ToArray();
            Receive(Frame((int)CommandFromRespi.OUTPUT_GPS_DATA, gps),
                Frame((int)CommandFromRespi.OUTPUT_GPS_PPS, new byte[] { 0, 0, 0, 0, 0, 0, 0x01, 0x00 }));

            GPSDatas fix = Assert.IsType<GPSDatas>(received[0]);
            Assert.Equal(new DateTime(26, 12, 10, 14, 30, 5, 250), fix.dateOfFix);
            Assert.True(fix.fix);
            Assert.Equal(2, fix.fixQuality);
            Assert.Equal(new object[] { 43.1f, 'N', 5.9f, 'E', 1.5f, 90f, -3f, (byte)9, (byte)1 },
                new object[] { fix.latitude, fix.latitudeDirection, fix.longitude, fix.longitudeDirection, fix.speed, fix.angle, fix.altitude, fix.satellites, fix.antenna });
            // PPS 0x0100 = 256 comes out as 2560.0.
            Assert.Equal(2560.0, received[1]);
        }

        [Fact]
        public void AudioPacketGoesToItsOwnEvent()
        {
            byte[] packet = new byte[65531];
            // The packet is passed on whole, byte for byte, as BytesEventArgs.
            packet[731] = 0x55;
            Receive(Frame((int)CommandToRespi.INPUT_AUDIO_PACKET, packet));

            Assert.Equal(packet, Assert.IsType<BytesEventArgs>(Assert.Single(received)).Value);
        }

        [Fact]
        public void NoiseBadChecksumAndOlderTimeStampAreDropped()
        {
            byte[] bad = Frame((int)CommandFromRespi.OUTPUT_SENSOR_RT_DATA, Accel(30, 1, 1, 1));
            // Flipping the checksum byte makes this frame invalid.
            bad[bad.Length - 1] ^= 0xFF;
            // This valid frame is delivered in two chunks, split after 7 bytes: 5 of header and 2
            // of payload.
            byte[] good = Frame((int)CommandFromRespi.OUTPUT_SENSOR_RT_DATA, Accel(20, 16384, 0, 0));
            // bruit, trame au checksum faux, trame valide coupée en deux morceaux, puis time stamp plus ancien
            Receive(new byte[] { 0x00, 0x12 }, bad, good.Take(7).ToArray(), good.Skip(7).ToArray(),
                Frame((int)CommandFromRespi.OUTPUT_SENSOR_RT_DATA, Accel(19, 1, 1, 1)));

            // The noise, the bad-checksum frame and the older time stamp 19 give no event, so only
            // time stamp 20 remains.
            Assert.Equal(20, ((SensorXYZData)Assert.Single(received)).timeStamp);
        }
    }
}

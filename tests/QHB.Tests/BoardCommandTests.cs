/*
 * Drives MsgGenerator's command methods with MsgEncoder subscribed to its generated-message event,
 * and collects every encoded frame so each can be compared byte for byte with Frames.Frame. One
 * test issues each command type once and checks the frames in call order. The other checks that
 * long file content goes out as a create packet followed by append packets, and that an oversized
 * file name is refused before anything is encoded. xUnit builds a new instance for each test, so
 * the generator and the frame list start empty every time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Constants;
using EventArgsLibrary;
using MessageEncoder;
using MessageGenerator;
using Xunit;
using static QHB.Tests.Frames;

// MsgProcessor garde ses derniers time stamps dans des champs statiques
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace QHB.Tests
{
    /// <summary>
    /// Commandes vers la carte : MsgGenerator relié à MsgEncoder comme dans Program
    /// </summary>
    public class BoardCommandTests
    {
        readonly MsgGenerator generator = new MsgGenerator();
        readonly List<byte[]> frames = new List<byte[]>();

        /// <summary>
        /// The chain runs in this order: the generator raises a message, the encoder turns it into
        /// a frame and raises its own event, and that event appends the frame here. The assertions
        /// rely on frames arriving in the same order as the calls.
        /// </summary>
        public BoardCommandTests()
        {
            MsgEncoder encoder = new MsgEncoder();
            generator.OnMessageToQHBGeneratedEvent += encoder.EncodeMessageToQHB;
            encoder.OnMessageEncodedEvent += (s, e) => frames.Add(e.Msg);
        }

        [Fact]
        public void EachCommandGivesItsFrame()
        {
            // The expected payload is the start flag 1, then the sampling frequency 256000 as
            // big-endian 0x0003E800, then 4 channels, 24 bits and filter 2.
            generator.GenerateMessageStartStop(null, new AcqParametersArgs { start = true, samplingFrequency = 256000, chanCount = 4, resolution = 24, filterSel = 2 });
            generator.GenerateMessageFirmwareUpdate(null, null);
            // The board time goes out as six bytes: the year cut to 26, then month, day, hour,
            // minute and second.
            generator.GenerateMessageSetBoardTime(null, new DateTimeEventArgs { value = new DateTime(2026, 12, 10, 14, 30, 5) });
            generator.GenerateMessageResetBoardTimeStamp(null, null);
            generator.GenerateMessageSetBoardSensorsConfig(null, new QHBSensorsConfigArgs());
            generator.GenerateMessageSetBoardSensorConfig(null, new QHBSensorConfigArgs { sensorType = SensorType.GYRO, id = 3, rangeScale = 2.5f, samplingFreq = 100f });
            generator.GenerateMessageEnableDisableGPS(null, new BoolEventArgs { value = true });
            generator.GenerateMessageFileCreate(null, new FileParametersArgs { fileName = "a.cfg", fileContent = "X=1" });

            // Sensor type and id go as single bytes, then both floats in BitConverter's machine
            // byte order, unlike the big-endian frequency of the start command.
            byte[] sensorConfig = new byte[] { (byte)SensorType.GYRO, 3 }.Concat(BitConverter.GetBytes(2.5f)).Concat(BitConverter.GetBytes(100f)).ToArray();
            // Firmware update, time stamp reset and a sensors config with default arguments all
            // give frames with an empty payload. The file frame holds the name length 5, then the
            // name and the content as one ASCII run.
            Assert.Equal(new[]
            {
                Frame(UnitToBoardMessageFunctions.MSG_START_STOP_CMD, 1, 0x00, 0x03, 0xE8, 0x00, 4, 24, 2),
                Frame(UnitToBoardMessageFunctions.Bootloader_CMD_ENTER),
                Frame(UnitToBoardMessageFunctions.MSG_SET_BOARD_TIME, 26, 12, 10, 14, 30, 5),
                Frame(UnitToBoardMessageFunctions.MSG_RESET_BOARD_TIME),
                Frame(UnitToBoardMessageFunctions.MSG_CONFIG_SENSORS_CMD),
                Frame(UnitToBoardMessageFunctions.MSG_CONFIG_SENSORS_CMD, sensorConfig),
                Frame(UnitToBoardMessageFunctions.MSG_ENABLE_DISABLE_GPS, 1),
                Frame(UnitToBoardMessageFunctions.MSG_INIT_CREATE_FILE_OVER_TCP, new byte[] { 5 }.Concat(Encoding.ASCII.GetBytes("a.cfgX=1")).ToArray()),
            }, frames);
        }

        [Fact]
        public void LongFileGoesAsCreateThenAppendPackets()
        {
            // The content is 300 characters cycling from a to z, so a dropped, repeated or
            // reordered chunk changes the joined text.
            string content = string.Concat(Enumerable.Range(0, 300).Select(i => (char)('a' + i % 26)));
            generator.GenerateMessageFileCreate(null, new FileParametersArgs { fileName = "log.txt", fileContent = content });

            Assert.Equal(3, frames.Count);
            // Each frame's function code is read back big-endian from bytes 1 and 2.
            Assert.Equal(new[] { UnitToBoardMessageFunctions.MSG_INIT_CREATE_FILE_OVER_TCP, UnitToBoardMessageFunctions.MSG_APPEND_FILE_OVER_TCP, UnitToBoardMessageFunctions.MSG_APPEND_FILE_OVER_TCP },
                frames.Select(f => (ushort)(f[1] << 8 | f[2])));
            StringBuilder joined = new StringBuilder();
            foreach (byte[] frame in frames)
            {
                // The payload starts at byte 5, and its big-endian length is in bytes 3 and 4.
                // Rebuilding the frame from it with Frames.Frame checks the header and the
                // checksum too.
                byte[] payload = frame.Skip(5).Take(frame[3] << 8 | frame[4]).ToArray();
                Assert.Equal(Frame((ushort)(frame[1] << 8 | frame[2]), payload), frame);
                // Every packet, the append ones included, repeats the name length 7 and the name
                // before its slice of content.
                Assert.Equal(7, payload[0]);
                Assert.Equal("log.txt", Encoding.ASCII.GetString(payload, 1, 7));
                joined.Append(Encoding.ASCII.GetString(payload, 8, payload.Length - 8));
            }
            Assert.Equal(content, joined.ToString());

            // un nom qui remplit le paquet ne laisse pas de place au contenu : refusé avant tout envoi
            frames.Clear();
            // This handler is subscribed after the encoder, so it runs once each frame is stored.
            // If the generator kept emitting packets with no room for content, it fails the test
            // instead of letting it loop.
            generator.OnMessageToQHBGeneratedEvent += (s, e) => Assert.True(frames.Count < 10, "endless packets");
            Assert.Throws<ArgumentException>(() => generator.GenerateMessageFileCreate(null, new FileParametersArgs { fileName = new string('n', 121), fileContent = "X=1" }));
            // No encoded frame shows that the name is checked before the first packet goes out.
            Assert.Empty(frames);
        }
    }
}

/*
 * Builds the byte frames and sensor payloads that the tests feed to the decoder or expect from the
 * encoder. Header fields and sensor axes are big-endian, while floats go in BitConverter's machine
 * byte order.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace QHB.Tests
{
    /// <summary>
    /// Trames et payloads de la carte, écrits comme MsgProcessor les lit
    /// </summary>
    static class Frames
    {
        /// <summary>
        /// The frame layout is 0xFE, function high and low byte, payload length high and low byte,
        /// the payload, then the XOR of every byte before it, 0xFE included. Frame(0x0102) with no
        /// payload gives FE 01 02 00 00 FD.
        /// </summary>
        public static byte[] Frame(int function, params byte[] payload)
        {
            List<byte> frame = new List<byte> { 0xFE, (byte)(function >> 8), (byte)function, (byte)(payload.Length >> 8), (byte)payload.Length };
            frame.AddRange(payload);
            frame.Add(frame.Aggregate((byte)0, (x, b) => (byte)(x ^ b)));
            return frame.ToArray();
        }

        public static byte[] BigEndian(uint value)
        {
            return new[] { (byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value };
        }

        /// <summary>
        /// For example, -8192 gives E0 00.
        /// </summary>
        public static byte[] BigEndian(short value)
        {
            return new[] { (byte)(value >> 8), (byte)value };
        }

        /// <summary>
        /// OUTPUT_SENSOR_RT_DATA : un échantillon (time stamp puis axes), scale = bits par axe
        /// </summary>
        public static byte[] SensorRT(Constants.SensorType sensor, byte axes, byte scale, uint timeStamp, params byte[] sample)
        {
            // The layout is sensor type, the axis count twice, float 100, scale, float 0.01, byte
            // 1, the big-endian time stamp, then the sample bytes.
            return new byte[] { (byte)sensor, axes, axes }.Concat(BitConverter.GetBytes(100f)).Concat(new byte[] { scale })
                .Concat(BitConverter.GetBytes(0.01f)).Concat(new byte[] { 1 }).Concat(BigEndian(timeStamp)).Concat(sample).ToArray();
        }

        public static byte[] Accel(uint timeStamp, short x, short y, short z)
        {
            // An accelerometer sample is three big-endian 16-bit axes at scale 16.
            return SensorRT(Constants.SensorType.ACCELERATION, 3, 16, timeStamp, BigEndian(x).Concat(BigEndian(y)).Concat(BigEndian(z)).ToArray());
        }
    }
}

/*
 * Provides byte-array helpers and simple holders for device details and received haptic frames.
 * HapticsData splits a frame into header fields and the sample bytes after the 8-byte header, and
 * getStringData renders those samples as hex through Util.
 */
using System;

namespace SeltaVan
{
    static class Util
    {
        /// <summary>
        /// Two uppercase hex digits per byte, so {0x0A, 0xFF} becomes "0AFF".
        /// </summary>
        public static string ByteArrayToString(byte[] ba)
        {
            System.Text.StringBuilder hex = new System.Text.StringBuilder(ba.Length * 2);
            for (int i = 0; i < ba.Length; i++)
                hex.Append(ba[i].ToString("X2"));
            return hex.ToString();
        }

        /// <summary>
        /// The inverse of ByteArrayToString: each pair of hex digits becomes one byte, so "0AFF"
        /// gives {0x0A, 0xFF}.
        /// </summary>
        public static byte[] StringToByteArray(string hex)
        {
            int length = hex.Length;
            byte[] bytes = new byte[length / 2];
            for (int i = 0; i < length; i += 2)
                bytes[i / 2] = Convert.ToByte(hex.Substring(i, 2), 16);
            return bytes;
        }

        /// <summary>
        /// Returns a new array holding first followed by second; neither input is changed.
        /// </summary>
        public static byte[] ByteArrayCombine(byte[] first, byte[] second)
        {
            byte[] ret = new byte[first.Length + second.Length];
            System.Buffer.BlockCopy(first, 0, ret, 0, first.Length);
            System.Buffer.BlockCopy(second, 0, ret, first.Length, second.Length);
            return ret;
        }
    }

    class DeviceInfo
    {
        public readonly string name = null;
        public readonly string address = null;
        public readonly string comPortName = null;

        public DeviceInfo(string name, string address, string comPortName)
        {
            this.name = name;
            this.address = address;
            this.comPortName = comPortName;
        }
    }

    // class for renralin data created by Unity.
    class HapticsData
    {
        public const int headerSize = 8;

        public const byte MIN_OUT = 80; // intensity starting value

        public const string filenameExtension = "rhd";
        public const byte magicNumber = 0xD0;
        public string fileName = "pattern";

        public readonly byte channelNumber = 6;
        public readonly byte frequency = 10;
        public readonly byte mode = 0x00;
        public readonly byte pre1 = 0x00;
        public readonly byte pre2 = 0x00;
        public readonly byte pre3 = 0x00;

        public byte[] data = null;        // 1 to 254
        public byte[] rawData = null;
        public byte totalDataLength = 0;  // default 00, min 0x10 to max 0xFF

        /// <summary>
        /// Unlike RenralinDataFileFormat this does no validation, and the array must be at least 8
        /// bytes long. rawData[2] goes into frequency and rawData[3] into totalDataLength, while
        /// mode and the reserve bytes keep their defaults.
        /// </summary>
        public HapticsData(byte[] rawData)
        {
            this.rawData = rawData;
            channelNumber = rawData[1];
            frequency = rawData[2];
            totalDataLength = rawData[3];

            data = new byte[rawData.Length - headerSize];
            Array.Copy(rawData, headerSize, data, 0, data.Length);
        }

        public string getStringData()
        {
            return Util.ByteArrayToString(data);
        }
    }
}

/*
 * Defines the device control signals, the haptic frame layout with its checks, and the exceptions
 * those checks throw. A frame is an 8-byte header followed by sample bytes grouped channel after
 * channel. The header holds the magic byte 0xD0, the channel count, the sending interval, the
 * total length, the mode and three reserve bytes. RenralinDataFileFormat either parses and
 * validates a received array or assembles one from its parts, and both paths throw
 * UnvalidHapticDataException when the layout does not hold. The int constants are connection
 * states handed to the status display; the byte arrays are written as they are to the serial
 * device.
 */
using System;

namespace SeltaVan
{
    /// <summary>
    /// The int codes are matched in a switch by the status logger, and the byte arrays are fixed
    /// commands sent over the serial port.
    /// </summary>
    class DeviceControlSignal
    {
        public const int DEVICE_CONNECTED = 0;
        public const int DEVICE_NOT_CONNECTED = -1;
        public const int DEVICE_CONNECTION_FAILED_READTIMEOUT = -2;

        public static readonly byte[] DEVICE_STOP = { 0x03, 0x03, 0x03, 0x03, 0x03, 0x03 };
        public static readonly byte[] DEVICE_ON = { 0x90, 0x90, 0x90, 0x90, 0x90, 0x90,  // on mode
            0x40, 0x40, 0x40, 0x40, 0x40, 0x40};      // initial value of characteristics
    }

    /// <summary>
    /// The readonly header fields can only be set by the two constructors, while data and rawData
    /// stay public and writable.
    /// </summary>
    class RenralinDataFileFormat
    {
        public const int headerSize = 8;

        public const string filenameExtension = "rhd";
        public const byte magicNumber = 0xD0;

        public const int DEVICE_CONTROL_ACCURACY_RATIO = 10; // 데이터 전송 주기는 기본 10ms를 고려한다.

        public byte[] data;      // 1 to 254
        public byte[] rawData;

        public string fileName = "pattern";

        public readonly byte channelCount = 6;
        public readonly byte SENDING_INTERVAL = 10;
        public readonly byte totalDataLength = 0x00;   // default 00, min 0x10 to max 0xFF
        public readonly byte mode = 0x00;   /* forceMode 1byte,   00 : vibe & temparature,
                                                                    01 : normal force
                                                                    02 : clutch force
                                             */
        public readonly byte pre1 = 0x00;
        public readonly byte pre2 = 0x00;
        public readonly byte pre3 = 0x00;

        //data를 읽어 들일 경우
        public RenralinDataFileFormat(byte[] readData)
        {
            // channelCount here still holds its initializer value 6, because the header is copied
            // into it only after these checks, so any array shorter than 14 bytes is rejected at
            // this point.
            if (readData == null)                                           throw new ArgumentNullException();          // argument exception
            if (readData.Length < RenralinDataFileFormat.headerSize 
                                + channelCount)                             throw new UnvalidHapticDataException();     // not enough load
            if (readData[0] != RenralinDataFileFormat.magicNumber)       throw new UnvalidHapticDataException();     // unvalid format
            if (readData[1] < 1 || readData[1] > 255)                       throw new UnvalidHapticDataException();     // Channel 1 to 255
            if (readData[2] < 1 || readData[2] > 100)                       throw new UnvalidHapticDataException();     // InterValTime 10 mili to 1,000 mili
            if (readData[4] < 0 || readData[4] > 255)                       throw new UnvalidHapticDataException();     // mode 

            rawData = readData;
            channelCount        = rawData[1];
            SENDING_INTERVAL    = rawData[2];
            totalDataLength     = rawData[3];
            mode                = rawData[4]; 
            pre1                = rawData[5];
            pre2                = rawData[6];
            pre3                = rawData[7];

            // The samples are everything after the 8-byte header; HapticsData.headerSize has the
            // same value as this class's own headerSize.
            data = new byte[readData.Length - HapticsData.headerSize];
            Array.Copy(rawData, HapticsData.headerSize, data, 0, readData.Length - HapticsData.headerSize);

            // Since data.Length is the array length minus 8, the length byte must equal the whole
            // array length, which caps a frame at 255 bytes. Example: 6 channels with 4 samples
            // each give 24 data bytes and a length byte of 32.
            if (data.Length < channelCount
                || rawData[3] != HapticsData.headerSize + data.Length) throw new UnvalidHapticDataException();
            if (data.Length % channelCount != 0) throw new UnvalidHapticDataException();

        }

        public RenralinDataFileFormat(
            byte channelCount,
            byte sendingPeriodInMilli,
            byte totalDataLength,
            byte mode,
            byte pre1,
            byte pre2,
            byte pre3,
            byte[] data)
        {

            // Building path: totalDataLength comes from the caller, and the later check accepts it
            // only when it equals 8 plus data.Length.
            if (data == null) throw new ArgumentNullException();
            if (data.Length < channelCount) throw new UnvalidHapticDataException();

            if (channelCount < 1 || channelCount > 255) throw new UnvalidHapticDataException();
            if (sendingPeriodInMilli < 1 || sendingPeriodInMilli > 100) throw new UnvalidHapticDataException();
            if (mode < 0 || mode > 255) throw new UnvalidHapticDataException();

            this.channelCount = channelCount;
            this.SENDING_INTERVAL = sendingPeriodInMilli;
            this.totalDataLength = totalDataLength;
            this.mode = mode;
            this.pre1 = pre1;   //pre1 3개는 예비바이트로 0이다
            this.pre2 = pre2;
            this.pre3 = pre3;
            this.data = data;

            // The header is written first, and the samples are copied behind it only after the
            // length and divisibility checks pass.
            this.rawData = new byte[totalDataLength];
            this.rawData[0] = RenralinDataFileFormat.magicNumber; // 0xD0 고유번호는 0xD0(208)
            this.rawData[1] = channelCount;
            this.rawData[2] = sendingPeriodInMilli;
            this.rawData[3] = totalDataLength;  // header(8) + data.length
            this.rawData[4] = mode;
            this.rawData[5] = pre1;
            this.rawData[6] = pre2;
            this.rawData[7] = pre3;

            if (rawData[3] != RenralinDataFileFormat.headerSize + data.Length) throw new UnvalidHapticDataException();
            if (data.Length % channelCount != 0) throw new UnvalidHapticDataException();

            Array.Copy(data, 0, rawData, RenralinDataFileFormat.headerSize, data.Length);

        }
    }

    class EmptyHapticDataException : System.Exception
    {
        public override string ToString()
        {
            return "햅틱 데이터가 존재하지 않습니다";
        }
    }

    /// <summary>
    /// All three exceptions override only ToString, which returns a fixed Korean message, so
    /// Message keeps the default text.
    /// </summary>
    class OutOfPeriodRangeException : System.Exception
    {
        public override string ToString()
        {
            return "전송 시간은 0.01초 ~ 1초 사이의 값만을 설정할 수 있습니다.";
        }
    }

    /// <summary>
    /// Thrown by both frame constructors on any layout violation; the server catches it and prints
    /// its ToString into the log box.
    /// </summary>
    class UnvalidHapticDataException : System.Exception
    {
        public override string ToString()
        {
            return "햅틱 데이타 포맷 오류";
        }
    }
}

/*
 * Builds raw pattern bytes by hand to check three things: RenralinDataFileFormat loads back a
 * saved pattern, HapticsData reads a frame's channel count and payload, and malformed headers
 * throw UnvalidHapticDataException.
 */
using Xunit;

namespace SeltaVan.Tests
{
    public class RenralinDataFileFormatTests
    {
        static byte[] File(byte channels, byte interval, byte length, params byte[] data)
        {
            // Lays out an 8-byte header: magic number, channel count, interval and length in bytes
            // 0 to 3, bytes 4 to 7 left zero, and the data from offset 8.
            byte[] raw = new byte[8 + data.Length];
            raw[0] = RenralinDataFileFormat.magicNumber;
            raw[1] = channels;
            raw[2] = interval;
            raw[3] = length;
            data.CopyTo(raw, 8);
            return raw;
        }

        [Fact]
        public void SavedPatternLoadsBack()
        {
            // As buttonSavePattern_Click builds it, then as buttonLoadPattern_Click reads the file.
            byte[] seriesData = { 80, 81, 82, 83, 84, 85, 86, 87, 88, 89, 90, 255 };
            HapticsDataTable table = new HapticsDataTable(6);
            // The length argument is the data length plus the 8 header bytes, here 12 + 8 = 20.
            RenralinDataFileFormat saved = new RenralinDataFileFormat(table.useChannelSize, 10, (byte)(seriesData.Length + 8), 0x00, 0x00, 0x00, 0x00, seriesData);

            RenralinDataFileFormat loaded = new RenralinDataFileFormat(saved.rawData);

            Assert.Equal(6, loaded.channelCount);
            Assert.Equal(10, loaded.SENDING_INTERVAL);
            Assert.Equal(seriesData, loaded.data);
        }

        [Fact]
        public void UnityFrameKeepsItsPayload()
        {
            // HapticsServer reads every frame from Unity through HapticsData first.
            byte[] payload = { 90, 91, 92, 93, 94, 95 };
            HapticsData frame = new HapticsData(File(6, 10, 14, payload));

            Assert.Equal(6, frame.channelNumber);
            Assert.Equal(payload, frame.data);
        }

        [Fact]
        public void BrokenFilesAreRefused()
        {
            // Each case changes one thing from the shape SavedPatternLoadsBack accepts (6
            // channels, interval 10, length 20, 12 data bytes): the magic byte, the length byte,
            // length and data size together, then intervals 0 and 101.
            byte[] wrongMagic = File(6, 10, 20, new byte[12]);
            wrongMagic[0] = 0xC0;
            Assert.Throws<UnvalidHapticDataException>(() => new RenralinDataFileFormat(wrongMagic));
            Assert.Throws<UnvalidHapticDataException>(() => new RenralinDataFileFormat(File(6, 10, 21, new byte[12])));
            Assert.Throws<UnvalidHapticDataException>(() => new RenralinDataFileFormat(File(6, 10, 21, new byte[13])));
            Assert.Throws<UnvalidHapticDataException>(() => new RenralinDataFileFormat(File(6, 0, 20, new byte[12])));
            Assert.Throws<UnvalidHapticDataException>(() => new RenralinDataFileFormat(File(6, 101, 20, new byte[12])));
        }
    }
}

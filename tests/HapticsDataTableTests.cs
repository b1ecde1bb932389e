/*
 * Checks that HapticsDataTable hands out one byte per channel on each getData call, copies
 * enqueued buffers, and clears its queues on newChannel.
 */
using Xunit;

namespace SeltaVan.Tests
{
    public class HapticsDataTableTests
    {
        static readonly byte M = HapticsData.MIN_OUT;

        [Fact]
        public void QueuedDataComesOutOneFrameAtATime()
        {
            HapticsDataTable table = new HapticsDataTable(6);
            table.enqueue(0, new byte[] { 100, 101 });
            table.enqueue(3, new byte[] { 200 });

            // Channel 0 holds 100 and 101 and channel 3 holds 200, so the first frame takes one
            // byte from each, the second takes only 101, and the third finds every queue empty.
            Assert.Equal(new byte[] { 100, M, M, 200, M, M }, table.getData());
            Assert.Equal(new byte[] { 101, M, M, M, M, M }, table.getData());
            Assert.Equal(new byte[] { M, M, M, M, M, M }, table.getData());
        }

        [Fact]
        public void EnqueueCopiesTheBuffer()
        {
            // HapticsServer refills one buffer for every channel.
            HapticsDataTable table = new HapticsDataTable(6);
            byte[] ch = { 90 };
            table.enqueue(0, ch);
            ch[0] = 91;
            table.enqueue(1, ch);

            Assert.Equal(new byte[] { 90, 91, M, M, M, M }, table.getData());
        }

        [Fact]
        public void NewChannelDropsWhatWasQueued()
        {
            HapticsDataTable table = new HapticsDataTable(6);
            table.enqueue(2, new byte[] { 150, 151 });

            table.newChannel(4);

            Assert.Equal(4, table.useChannelSize);
            // useChannelSize became 4, yet the frame still has six bytes, because getData sizes it
            // by the queues built in the constructor.
            Assert.Equal(new byte[] { M, M, M, M, M, M }, table.getData());
        }
    }
}

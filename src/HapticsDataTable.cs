using System.Collections.Generic;

namespace SeltaVan
{
    // One queue of intensity bytes per channel. The UI thread, the socket callback and the timer
    // thread use it at once, so every member locks it.
    class HapticsDataTable
    {
        Queue<byte>[] channelQueues;

        public byte useChannelSize;

        public HapticsDataTable(byte channelCount)
        {
            channelQueues = new Queue<byte>[channelCount];
            for (int c = 0; c < channelCount; c++) channelQueues[c] = new Queue<byte>();
            useChannelSize = channelCount;
        }

        // Unity announces a new pattern of channelNumber channels: what was queued is dropped.
        public void newChannel(byte channelNumber)
        {
            lock (this)
            {
                useChannelSize = channelNumber;
                foreach (Queue<byte> queue in channelQueues) queue.Clear();
            }
        }

        // The bytes are copied into the queue, so the caller may refill its buffer afterwards.
        public void enqueue(byte channel, byte[] data)
        {
            lock (this)
            {
                foreach (byte b in data) channelQueues[channel].Enqueue(b);
            }
        }

        // One byte per channel for the next frame; an empty channel rests at MIN_OUT.
        public byte[] getData()
        {
            lock (this)
            {
                byte[] frame = new byte[channelQueues.Length];
                for (int c = 0; c < channelQueues.Length; c++)
                    frame[c] = channelQueues[c].Count > 0 ? channelQueues[c].Dequeue() : HapticsData.MIN_OUT;
                return frame;
            }
        }
    }
}

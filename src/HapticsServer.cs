/*
 * Accepts TCP clients on a port (9090 unless one is given) and turns each client's byte stream
 * into haptic frames for the shared data table. A loop thread posts one asynchronous accept at a
 * time and waits on allDone until the accept callback fires. Each accepted socket then runs its
 * own chain of receive callbacks, which cut frames by their length byte. dataProcessing dispatches
 * on a frame's first byte: 0xC0 opens a channel, 0xD0 carries samples that are validated and split
 * per channel, and anything else is logged.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace SeltaVan
{
    class HapticsServer
    {
        /// <summary>
        /// Static, so every server instance shares the same accept signal.
        /// </summary>
        private static ManualResetEvent allDone = new ManualResetEvent(false);
        Thread socketThread = null;
        Socket serverSocket = null;
        readonly ushort portNum = 9090;

        HapticsDataTable hapticsDataTable = null;
        bool isConnected = false;

        public HapticsServer(HapticsDataTable hapticsDataTable)
        {
            this.hapticsDataTable = hapticsDataTable;
        }

        public HapticsServer(ushort portNum, HapticsDataTable hapticsDataTable)
        {
            this.portNum = portNum;
            this.hapticsDataTable = hapticsDataTable;
        }

        /// <summary>
        /// If Bind or Listen fails, isConnected is reset and the exception is rethrown, and no loop
        /// thread is started. The thread is not marked background, so CloseServer's Abort is what
        /// stops it.
        /// </summary>
        public void StartListening()
        {
            serverSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            IPEndPoint ipep = new IPEndPoint(IPAddress.Any, portNum);

            try
            {
                serverSocket.Bind(ipep);
                serverSocket.Listen(5);

                socketThread = new Thread(new ThreadStart(
                () =>
                {
                    while (true)
                    {
                        // Reset before each accept so that WaitOne blocks until AcceptCallback
                        // signals; only then is the next accept posted.
                        allDone.Reset();
                        isConnected = false;
                        serverSocket.BeginAccept(new AsyncCallback(AcceptCallback), serverSocket);
                        allDone.WaitOne();
                    }
                }));

                socketThread.Start();
            }
            catch (SocketException e)
            {
                isConnected = false;
                throw e;
            }
        }

        private void AcceptCallback(IAsyncResult iar)
        {
            // Signalled first, so the loop posts the next accept before this client's setup runs.
            allDone.Set();

            Socket listener = iar.AsyncState as Socket;
            StateObject so = new StateObject();
            so.workSocket = listener.EndAccept(iar);
            isConnected = true;

            UpdateUI.UpdateControlTextAndColor("textBox_print", "소켓 연결 요청 수락!\n", null, true);
            UpdateUI.UpdateControlTextAndColor("labelStatus", "소켓 연결됨", null, false);

            so.workSocket.BeginReceive(so.receivedBuffer, 0, StateObject.bufferSize, 0,
                                       new AsyncCallback(ReadCallback), so);
        }

        private void ReadCallback(IAsyncResult ar)
        {
            StateObject so = (StateObject)ar.AsyncState;
            Socket handler = so.workSocket;

            int bytesRead = 0;
            try
            {
                bytesRead = handler.EndReceive(ar);
            }
            catch (SocketException)
            {
                // A reset connection ends like a closed one.
            }

            if (bytesRead > 0)
            {
                // A frame is whole once as many bytes as its length byte (rawData[3], header
                // included) have arrived; what follows waits at the buffer's start for the next read.
                so.receivedLength += bytesRead;
                int frameLength;
                // A length byte under 8 is raised to 8, so every pass consumes at least a full
                // header and the loop always advances. With 40 bytes held and a length byte of 32,
                // one frame is cut and 8 bytes move to the front.
                while (so.receivedLength > 3
                       && so.receivedLength >= (frameLength = Math.Max((int)so.receivedBuffer[3], HapticsData.headerSize)))
                {
                    byte[] frame = new byte[frameLength];
                    Array.Copy(so.receivedBuffer, frame, frameLength);
                    so.receivedLength -= frameLength;
                    Array.Copy(so.receivedBuffer, frameLength, so.receivedBuffer, 0, so.receivedLength);
                    dataProcessing(frame);
                }
                handler.BeginReceive(so.receivedBuffer, so.receivedLength, StateObject.bufferSize - so.receivedLength, 0,
                                     new AsyncCallback(ReadCallback), so);
                so.sb.Remove(0, so.sb.Length);
            }
            else
                handler.Close();
        }

        /// <summary>
        /// Frames are at least 8 bytes long, so the HapticsData parse always has its header. The
        /// lock on this serialises frames coming from different clients' callbacks.
        /// </summary>
        private void dataProcessing(byte[] rawData)
        {
            HapticsData hapticsData = new HapticsData(rawData); 
            lock (this) // data margin must be applied
            {
                if (rawData[0] == UnitySendingSignal.newChannel)
                {
                    hapticsDataTable.newChannel(hapticsData.channelNumber);
                    UpdateUI.UpdateControlTextAndColor("textBox_print", "[CH] : " + hapticsData.channelNumber.ToString("X2")
                        + "\n", null, true);
                }
                else if (rawData[0] == UnitySendingSignal.newData)
                {
                    RenralinDataFileFormat data;
                    try
                    {
                        data = new RenralinDataFileFormat(rawData);
                    }
                    catch (UnvalidHapticDataException e)
                    {
                        UpdateUI.UpdateControlTextAndColor("textBox_print", "Error : " + e.ToString() + "\n", null, true);
                        return;
                    }

                    // Samples are stored channel after channel: 6 channels and 24 bytes give each
                    // channel 4, with channel 2 taking bytes 8 to 11. Channels are enqueued with
                    // numbers starting at 0.
                    int arraySize = data.data.Length / data.channelCount;

                    byte[] ch = new byte[arraySize];

                    for (int i = 0; i < data.channelCount; i++)
                    {
                        for (int j = 0; j < arraySize; j++) ch[j] = data.data[i * arraySize + j];

                        hapticsDataTable.enqueue((byte)i, ch);
                    }
                }
                else
                {
                    UpdateUI.UpdateControlTextAndColor("textBox_print", "Error : Wrong Magic Number\n", null, true);
                    UpdateUI.UpdateControlTextAndColor("textBox_print", Util.ByteArrayToString(rawData) + "\n", null, true);
                }
            }
        }

        /// <summary>
        /// Reports the flag as last set by the accept loop or callback; the socket itself is not
        /// checked.
        /// </summary>
        public bool IsConnected()
        {
            return isConnected;
        }

        public void CloseServer()
        {
            if (socketThread != null)
                socketThread.Abort();
        }
    }

    /// <summary>
    /// newData equals the frame magic number, so data frames also pass RenralinDataFileFormat's
    /// magic check.
    /// </summary>
    class UnitySendingSignal
    {
        public const int newChannel = 192; // 0xC0

        public const int newData = 208; // 0xD0 (same Magic Number)
    }
}

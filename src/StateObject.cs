using System.Text;
using System.Net.Sockets;

namespace SeltaVan
{
    // State object for reading client data asynchronously
    // https://msdn.microsoft.com/en-us/library/bew39x2a(v=vs.110).aspx
    public class StateObject
    {
        // Size of receive buffer.
        public const int bufferSize = 512;

        // Receive buffer.
        public Socket workSocket = null;
        public byte[] receivedBuffer = null;
        // Bytes at the start of receivedBuffer that belong to a frame not yet processed.
        public int receivedLength = 0;

        // Received data string.
        public StringBuilder sb = new StringBuilder();

        /// <summary>
        /// Each connection gets its own buffer, so a partial frame from one client never mixes with
        /// another's.
        /// </summary>
        public StateObject()
        {
            receivedBuffer = new byte[StateObject.bufferSize];
        }
    }
}

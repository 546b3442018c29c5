using System.Text;

namespace CALVATO.lib.worker
{
    /// <summary>
    /// Holds the state for one incoming network read, with a fixed 1024-byte buffer.
    /// </summary>
    internal class ReceiveObj
    {
        public byte[] buffer = new byte[1024];

        public StringBuilder result = new StringBuilder();

        /// <summary>
        /// Keeps a multi-byte character that is split across two reads whole.
        /// </summary>
        public Decoder decoder = Encoding.UTF8.GetDecoder();

        public int received;

        public int totalSize;

        public byte type;
    }
}

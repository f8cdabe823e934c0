using System.IO;
using System.Text;

namespace SimpleFramework
{
    /// <summary>
    /// One socket message's body; strings are a big-endian 16-bit length, then UTF-8.
    /// </summary>
    public class ByteBuffer
    {
        private BinaryReader reader;

        public ByteBuffer(byte[] data)
        {
            reader = new BinaryReader(new MemoryStream(data));
        }

        public string ReadString()
        {
            byte[] length = reader.ReadBytes(2);
            return Encoding.UTF8.GetString(reader.ReadBytes(length[0] << 8 | length[1]));
        }
    }
}

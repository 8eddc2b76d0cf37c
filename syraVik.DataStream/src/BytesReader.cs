/*
 * Reads a byte array forward from one position, so the Get calls must come in the same order and
 * types as the writer calls that built it. Past the end a number or bool throws
 * EndOfStreamException, while a string whose bytes run short comes back shorter.
 */
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace syraVik.DataStream
{
    /// <summary>
    /// Reads a body written by BytesWriter, in the order it was written.
    /// </summary>
    [ComVisible(false)]
    public class BytesReader
    {
        private readonly BinaryReader _reader;

        public BytesReader(byte[] value)
        {
            _reader = new BinaryReader(new MemoryStream(value ?? new byte[0]));
        }

        public string GetString()
        {
            // Any negative length stands for null, so -1 gives null while 0 gives an empty string.
            var length = _reader.ReadInt32();
            return length < 0 ? null : Encoding.UTF8.GetString(_reader.ReadBytes(length));
        }

        public int GetInt32()
        {
            return _reader.ReadInt32();
        }

        public double GetDouble()
        {
            return _reader.ReadDouble();
        }

        public bool GetBool()
        {
            return _reader.ReadBoolean();
        }

        public byte GetByte()
        {
            return _reader.ReadByte();
        }
    }
}

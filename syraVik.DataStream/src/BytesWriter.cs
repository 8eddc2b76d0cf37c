using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace syraVik.DataStream
{
    /// <summary>
    /// Writes a message body: numbers little-endian, a bool as one byte, a string as its UTF-8 byte
    /// count (-1 for null) and the bytes.
    /// </summary>
    [ComVisible(false)]
    public class BytesWriter
    {
        private readonly MemoryStream _stream = new MemoryStream();
        private readonly BinaryWriter _writer;

        public BytesWriter()
        {
            _writer = new BinaryWriter(_stream);
        }

        /// <summary>
        /// Appends one block, an Int32 length and the bytes, to result and returns the new array.
        /// </summary>
        public static byte[] InsertBytes(byte[] bytes, byte[] result)
        {
            bytes = bytes ?? new byte[0];
            var joined = new byte[result.Length + 4 + bytes.Length];
            Buffer.BlockCopy(result, 0, joined, 0, result.Length);
            Buffer.BlockCopy(BitConverter.GetBytes(bytes.Length), 0, joined, result.Length, 4);
            Buffer.BlockCopy(bytes, 0, joined, result.Length + 4, bytes.Length);
            return joined;
        }

        public void SetData(string value)
        {
            SetString(value);
        }

        public void SetData(int value)
        {
            _writer.Write(value);
        }

        public void SetData(double value)
        {
            _writer.Write(value);
        }

        public void SetData(bool value)
        {
            SetBool(value);
        }

        public void SetData(byte value)
        {
            _writer.Write(value);
        }

        public void SetString(string value)
        {
            if (value == null)
            {
                _writer.Write(-1);
                return;
            }
            var bytes = Encoding.UTF8.GetBytes(value);
            _writer.Write(bytes.Length);
            _writer.Write(bytes);
        }

        public void SetBool(bool value)
        {
            _writer.Write(value);
        }

        public byte[] GetBytes()
        {
            _writer.Flush();
            return _stream.ToArray();
        }
    }
}

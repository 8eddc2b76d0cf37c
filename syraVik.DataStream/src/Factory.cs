using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Cryptography;

namespace syraVik.DataStream
{
    /// <summary>
    /// Packets and blocks. A packet is its MsgID byte and the body, deflated when compress is set
    /// and then AES-encrypted (a random IV first) when a key is given. A block is an Int32 length
    /// and the bytes.
    /// </summary>
    [ComVisible(false)]
    public static class Factory
    {
        private const string DateSpec = "M/d/yyyy h:mm:ss tt";

        public static byte[] CompletePacket(byte id, byte[] body, byte[] AES_key = null, bool compress = false)
        {
            body = body ?? new byte[0];
            if (compress)
                body = Deflate(body, CompressionMode.Compress);
            if (AES_key != null)
                body = Crypt(body, AES_key, true);

            var packet = new byte[body.Length + 1];
            packet[0] = id;
            Buffer.BlockCopy(body, 0, packet, 1, body.Length);
            return packet;
        }

        /// <summary>
        /// Undoes CompletePacket with the same arguments. A packet that is missing, has no MsgID
        /// byte or carries another MsgID gives null.
        /// </summary>
        public static byte[] GetPacketBody(byte id, byte[] packet, byte[] AES_key = null, bool compress = false)
        {
            if (packet == null || packet.Length < 1 || packet[0] != id)
                return null;

            var body = packet.Skip(1).ToArray();
            if (AES_key != null)
                body = Crypt(body, AES_key, false);
            if (compress)
                body = Deflate(body, CompressionMode.Decompress);
            return body;
        }

        /// <summary>
        /// Splits the blocks that BytesWriter.InsertBytes appended. A truncated last block is
        /// dropped.
        /// </summary>
        public static List<byte[]> GetBlockPackages(byte[] value)
        {
            var packages = new List<byte[]>();
            var offset = 0;
            while (value != null && offset + 4 <= value.Length)
            {
                var length = BitConverter.ToInt32(value, offset);
                offset += 4;
                if (length < 0 || offset + length > value.Length)
                    break;
                var package = new byte[length];
                Buffer.BlockCopy(value, offset, package, 0, length);
                packages.Add(package);
                offset += length;
            }
            return packages;
        }

        /// <summary>
        /// The blocks of each item's GetBytes(), in order.
        /// </summary>
        public static byte[] GetBytesBlock<T>(IEnumerable<T> items) where T : IQuery
        {
            var result = new byte[0];
            foreach (var item in items ?? Enumerable.Empty<T>())
                result = BytesWriter.InsertBytes(item.GetBytes(null), result);
            return result;
        }

        /// <summary>
        /// A simple packet is one block holding a scalar group; SimplesGetBody unwraps it.
        /// </summary>
        public static byte[] SimplesGetBytes(byte[] body)
        {
            return BytesWriter.InsertBytes(body, new byte[0]);
        }

        public static byte[] SimplesGetBody(byte[] value)
        {
            return GetBlockPackages(value).FirstOrDefault();
        }

        /// <summary>
        /// Reads the invariant "M/d/yyyy h:mm:ss tt" text. Null or other text gives
        /// DateTime.MinValue.
        /// </summary>
        public static DateTime ParseDateSpec(string value)
        {
            DateTime result;
            DateTime.TryParseExact(value, DateSpec, CultureInfo.InvariantCulture, DateTimeStyles.None, out result);
            return result;
        }

        private static byte[] Deflate(byte[] data, CompressionMode mode)
        {
            using (var output = new MemoryStream())
            {
                if (mode == CompressionMode.Compress)
                {
                    using (var deflate = new DeflateStream(output, mode))
                        deflate.Write(data, 0, data.Length);
                }
                else
                {
                    using (var deflate = new DeflateStream(new MemoryStream(data), mode))
                        deflate.CopyTo(output);
                }
                return output.ToArray();
            }
        }

        private static byte[] Crypt(byte[] data, byte[] key, bool encrypt)
        {
            using (var aes = Aes.Create())
            {
                aes.Key = key;
                if (encrypt)
                {
                    aes.GenerateIV();
                    using (var encryptor = aes.CreateEncryptor())
                        return aes.IV.Concat(encryptor.TransformFinalBlock(data, 0, data.Length)).ToArray();
                }
                aes.IV = data.Take(16).ToArray();
                using (var decryptor = aes.CreateDecryptor())
                    return decryptor.TransformFinalBlock(data, 16, data.Length - 16);
            }
        }
    }
}

using System;
using System.Runtime.InteropServices;
using System.Security.Cryptography;

namespace RSACrypt.Crypto
{
    /// <summary>
    /// RSA keys and PKCS#1 or OAEP encryption; the framework's RSA does the arithmetic. Key XML is
    /// the "RSAKeyValue" document that RSAParameters describes.
    /// </summary>
    [ComVisible(false)]
    internal class RsaManaged
    {
        private readonly RSACryptoServiceProvider _rsa;

        public RsaManaged() : this(2048) { }

        public RsaManaged(int keySize)
        {
            _rsa = new RSACryptoServiceProvider(keySize);
        }

        public void GenerateKey()
        {
            Run(() => _rsa.ExportParameters(true));
        }

        public string ToXmlString(bool includePrivateParameters)
        {
            return Run(() => _rsa.ToXmlString(includePrivateParameters));
        }

        public void FromXmlString(string key)
        {
            Run(() => { _rsa.FromXmlString(key); return 0; });
        }

        /// <summary>
        /// Largest plaintext one block takes: the key size in bytes less the padding (11 bytes for
        /// PKCS#1, 42 for OAEP).
        /// </summary>
        public int GetMaxDecryptedDataSize(bool oaep)
        {
            return GetMaxEncryptedDataSize() - (oaep ? 42 : 11);
        }

        /// <summary>
        /// Size of one encrypted block, the key size in bytes.
        /// </summary>
        public int GetMaxEncryptedDataSize()
        {
            return _rsa.KeySize / 8;
        }

        public byte[] Encrypt(byte[] data, bool oaep)
        {
            return Run(() => _rsa.Encrypt(data, oaep));
        }

        public byte[] Decrypt(byte[] data, bool oaep)
        {
            return Run(() => _rsa.Decrypt(data, oaep));
        }

        private static T Run<T>(Func<T> action)
        {
            try
            {
                return action();
            }
            catch (CryptographicException ex)
            {
                throw new CryptoException(ex.Message, ex);
            }
        }
    }
}

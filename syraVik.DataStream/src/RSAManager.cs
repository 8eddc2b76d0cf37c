/*
 * Generates a 2048-bit RSA key pair on a BackgroundWorker and reports it through the
 * GenerateKeyComplete event as a pair of XML strings. Subscribe to the event before calling
 * GenerateKey, because the result is only delivered through that event. Two static helpers encrypt
 * and decrypt byte arrays in key-sized chunks, each taking an XML key string.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace syraVik.DataStream
{
    [ComVisible(false)]
    internal class RSAManager
    {
        private BackgroundWorker backgroundworker;

        public RSAManager()
        {
            // One worker serves every GenerateKey call on this instance.
            this.backgroundworker = new BackgroundWorker();
            this.backgroundworker.DoWork += new DoWorkEventHandler(BackgroundWorkerDoWork);
            this.backgroundworker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(BackgroundWorkerRunWorkerCompleted);
        }

        /// <summary>
        /// RunWorkerCompleted is raised through the SynchronizationContext captured by
        /// RunWorkerAsync, so in a UI application subscribers run on the UI thread.
        /// </summary>
        private void BackgroundWorkerRunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // RsaGenerateKey always returns an RSAKeys object, so on a normal finish this check
            // passes.
            if (e.Result != null)
            {
                OnGenerateKeyComplete((RSAKeys)e.Result);
            }
        }

        private void BackgroundWorkerDoWork(object sender, DoWorkEventArgs e)
        {
            var keys = RsaGenerateKey();
            e.Result = keys;
        }

        public event GenerateKeyCompleteHandler GenerateKeyComplete;

        public delegate void GenerateKeyCompleteHandler(object sender, RSAKeys keys);

        private void OnGenerateKeyComplete(RSAKeys keys)
        {
            if (GenerateKeyComplete != null)
                GenerateKeyComplete(this, keys);
        }

        /// <summary>
        /// A call made while a generation is already running is ignored; it does not queue or
        /// restart the work.
        /// </summary>
        public void GenerateKey()
        {
            if (!backgroundworker.IsBusy)
                backgroundworker.RunWorkerAsync();
        }

        /// <summary>
        /// Runs on the worker thread. If a CryptoException occurs, the message goes to the console
        /// and an RSAKeys with two empty strings is returned. Callers should treat an empty
        /// PublicKey as a failed generation.
        /// </summary>
        private RSAKeys RsaGenerateKey()
        {
            RSAKeys keys = null;
            try
            {
                var rsa = new RSACrypt.Crypto.RsaManaged(2048);
                rsa.GenerateKey();

                // The false argument produces the string stored as PublicKey, and the true
                // argument produces the string stored as PrivateKey.
                keys = new RSAKeys(rsa.ToXmlString(false), rsa.ToXmlString(true));
            }
            catch (RSACrypt.Crypto.CryptoException ex)
            {
                Console.WriteLine(ex.Message);
            }
            if (keys == null)
                keys = new RSAKeys();

            return keys;
        }

        /// <summary>
        /// Immutable holder for the two XML key strings. The parameterless constructor gives empty
        /// strings rather than nulls.
        /// </summary>
        public class RSAKeys
        {
            string _publicKey;
            string _privateKey;
            public string PublicKey
            {
                get { return _publicKey; }
            }
            public string PrivateKey
            {
                get { return _privateKey; }
            }

            public RSAKeys()
            {
                this._publicKey = string.Empty;
                this._privateKey = string.Empty;
            }

            public RSAKeys(string publicKey, string privateKey)
            {
                this._publicKey = publicKey;
                this._privateKey = privateKey;
            }
        }

        /// <summary>
        /// Splits data into plaintext chunks no larger than GetMaxDecryptedDataSize(false),
        /// encrypts each chunk and concatenates the ciphertexts. For example, with a limit of 100,
        /// 250 input bytes become chunks of 100, 100 and 50. If the key cannot be parsed, the
        /// result is an empty array. If a chunk fails to encrypt, the ciphertext produced so far is
        /// returned. data must not be null.
        /// </summary>
        public static byte[] RsaEncryption(string key, byte[] data)
        {
            List<byte> allEncryptedData = new List<byte>();
            var rsa = new RSACrypt.Crypto.RsaManaged();
            try
            {
                rsa.FromXmlString(key);
            }
            catch
            {
                return allEncryptedData.ToArray();
            }
            int maxLength = rsa.GetMaxDecryptedDataSize(false);
            int offset = 0;
            int inputLen = data.Length;
            while (offset < inputLen)
            {
                // The last chunk takes only the bytes that remain, so no padding is added here.
                byte[] chunk = new byte[((inputLen - offset) <= maxLength) ? (inputLen - offset) : maxLength];
                Buffer.BlockCopy(data, offset, chunk, 0, chunk.Length);
                try
                {
                    allEncryptedData.AddRange(rsa.Encrypt(chunk, false));
                }
                catch
                {
                    return allEncryptedData.ToArray();
                }
                offset += chunk.Length;
            }

            return allEncryptedData.ToArray();
        }

        /// <summary>
        /// Reads data in blocks of GetMaxEncryptedDataSize bytes, or as one block when the input is
        /// shorter, then decrypts each block and concatenates the results. If the key cannot be
        /// parsed, the result is an empty array. If any copy or decrypt fails, the plaintext
        /// recovered so far is returned.
        /// </summary>
        public static byte[] RsaDecryption(string key, byte[] data)
        {
            List<byte> allDecryptedData = new List<byte>();
            var rsa = new RSACrypt.Crypto.RsaManaged();
            try
            {
                rsa.FromXmlString(key);
            }
            catch
            {
                return allDecryptedData.ToArray();
            }
            int maxLength = rsa.GetMaxEncryptedDataSize();
            int inputLen = data.Length;
            int offset = 0;
            while (offset < inputLen)
            {
                byte[] chunk = new byte[(inputLen < maxLength) ? inputLen : maxLength];
                try
                {
                    Buffer.BlockCopy(data, offset, chunk, 0, chunk.Length);
                    // Each block must be exactly one ciphertext produced by RsaEncryption with the
                    // matching key.
                    allDecryptedData.AddRange(rsa.Decrypt(chunk, false));
                }
                catch
                {
                    return allDecryptedData.ToArray();
                }
                offset += chunk.Length;
            }
            return allDecryptedData.ToArray();
        }
    }
}

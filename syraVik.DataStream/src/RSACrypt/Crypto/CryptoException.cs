using System;
using System.Runtime.InteropServices;

namespace RSACrypt.Crypto
{
    /// <summary>
    /// A key or data that the RSA operation refused.
    /// </summary>
    [ComVisible(false)]
    internal class CryptoException : Exception
    {
        public CryptoException(string message, Exception inner) : base(message, inner) { }
    }
}

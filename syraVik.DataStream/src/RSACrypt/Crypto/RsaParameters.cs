/*
 * Plain container of RSA key components held as byte arrays; XmlRoot makes XmlSerializer name the
 * element "RSAKeyValue".
 */
using System.Runtime.InteropServices;
using System.Xml.Serialization;
namespace RSACrypt.Crypto
{
    [ComVisible(false)]
    [XmlRoot("RSAKeyValue")]
    internal struct RSAParameters
    {
        public byte[] P;
        public byte[] Q;
        public byte[] D;
        public byte[] DP;
        public byte[] DQ;
        public byte[] Exponent;
        public byte[] InverseQ;
        public byte[] Modulus;
    }
}

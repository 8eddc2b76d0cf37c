/*
 * Shared contract for the message types: an id, a reference key, packet bytes with an optional
 * key, and CSV output.
 */
using System.Runtime.InteropServices;

namespace syraVik.DataStream
{
    [ComVisible(false)]
    public interface IQuery
    {
        byte MsgID { get; }
        string RefState { get; }

        byte[] GetBytes(byte[] AES_key);
        string[] GetCsvLines();
        void SaveToCsv(string path, bool append);
        string GetCsv();
    }
}

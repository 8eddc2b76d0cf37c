using System.Runtime.InteropServices;

namespace syraVik.DataStream
{
    /// <summary>
    /// One string as a message of its own, used for lists of names and for request references.
    /// </summary>
    [ComVisible(false)]
    public class DS_StringType : QueryBase
    {
        public override byte MsgID { get { return 1; } }
        public override string RefState { get { return Value ?? string.Empty; } }
        public string Value { get; set; }

        public DS_StringType() { }

        public DS_StringType(string value) { Value = value; }

        public DS_StringType(byte[] value, byte[] AES_key = null)
        {
            var body = Factory.GetPacketBody(MsgID, value, AES_key);
            if (body != null)
                Value = new BytesReader(body).GetString();
        }

        public override byte[] GetBytes(byte[] AES_key = null)
        {
            var buffer = new BytesWriter();
            buffer.SetData(Value);
            return Factory.CompletePacket(MsgID, buffer.GetBytes(), AES_key);
        }
    }
}

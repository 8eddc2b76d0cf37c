/*
 * Defines message 65, which holds one Message string. The byte constructor reads it from the
 * packet body, and GetBytes writes it back through Factory.CompletePacket with the id and the
 * optional AES key.
 */
using System.Runtime.InteropServices;

namespace syraVik.DataStream
{
    [ComVisible(false)]
    public class DS_RegisterApplicationResult : QueryBase
    {
        #region Properties

        public override byte MsgID
        {
            get { return 65; }
        }

        public override string RefState
        {
            get { return "REGISTERAPPLICATIONRESULT"; }
        }

        public string Message { get; set; }

        #endregion

        public DS_RegisterApplicationResult()
        {

        }

        public DS_RegisterApplicationResult(byte[] value, byte[] AES_key = null)
        {
           
            // A null body leaves Message null.
            var value1 = Factory.GetPacketBody(this.MsgID, value, AES_key);
            if (value1 == null)
                return;
            

            var bytesReader = new BytesReader(value1);

            this.Message = bytesReader.GetString();
        }



        public override byte[] GetBytes(byte[] AES_key = null)
        {
            var bytesWriter = new BytesWriter();

            // The body is this single string, so the constructor reads it with one GetString call.
            bytesWriter.SetString(this.Message);

            return Factory.CompletePacket(this.MsgID, bytesWriter.GetBytes(), AES_key);
        }
    }
}

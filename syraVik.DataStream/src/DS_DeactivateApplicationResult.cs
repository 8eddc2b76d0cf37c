/*
 * Defines message 67, which holds a single Message string. The byte constructor reads it from the
 * packet body, and GetBytes writes it back and wraps it through Factory.CompletePacket with the id
 * and the optional AES key.
 */
using System.Runtime.InteropServices;

namespace syraVik.DataStream
{
    [ComVisible(false)]
    public class DS_DeactivateApplicationResult : QueryBase
    {
        #region Properties

        public override byte MsgID
        {
            get { return 67; }
        }

        public override string RefState
        {
            get { return "DEACTIVATEAPPLICATIONRESULT"; }
        }

        public string Message { get; set; }

        #endregion

        public DS_DeactivateApplicationResult()
        {

        }

        public DS_DeactivateApplicationResult(byte[] value, byte[] AES_key = null)
        {
            
            // If the body is null, Message stays null.
            var value1 = Factory.GetPacketBody(this.MsgID, value, AES_key);
            if (value1 == null)
                return;
            

            var bytesReader = new BytesReader(value1);

            this.Message = bytesReader.GetString();
        }



        public override byte[] GetBytes(byte[] AES_key = null)
        {
            var bytesWriter = new BytesWriter();

            // The body is just this one string, so the reader side makes exactly one GetString
            // call.
            bytesWriter.SetString(this.Message);

            return Factory.CompletePacket(this.MsgID, bytesWriter.GetBytes(), AES_key);
        }
    }
}

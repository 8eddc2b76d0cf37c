/*
 * Defines message 66, which carries UserEmail and AppName. The byte constructor reads the two
 * strings from the packet body, and GetBytes writes them in the same order before
 * Factory.CompletePacket adds the id and the optional AES key.
 */
using System.Runtime.InteropServices;

namespace syraVik.DataStream
{
    [ComVisible(false)]
    internal class DS_DeactivateApplicationRequest : QueryBase
    {
        #region Properties

        public override byte MsgID
        {
            get { return 66; }
        }

        public override string RefState
        {
            get { return "DEACTIVATEAPPLICATIONREQUEST"; }
        }

        public string UserEmail { get; set; }

        public string AppName { get; set; }

        #endregion

        public DS_DeactivateApplicationRequest()
        {
        }

        public DS_DeactivateApplicationRequest(byte[] value, byte[] AES_key = null)
        {
            
            // A null body leaves both strings null.
            var value1 = Factory.GetPacketBody(this.MsgID, value, AES_key);
            if (value1 == null)
                return;
            

            var bytesReader = new BytesReader(value1);

            // Read UserEmail first, then AppName; this must stay in step with GetBytes.
            this.UserEmail = bytesReader.GetString();

            this.AppName = bytesReader.GetString();
        }



        public override byte[] GetBytes(byte[] AES_key = null)
        {
            var bytesWriter = new BytesWriter();

            bytesWriter.SetString(this.UserEmail);

            bytesWriter.SetString(this.AppName);
            return Factory.CompletePacket(this.MsgID, bytesWriter.GetBytes(), AES_key);
        }
    }
}

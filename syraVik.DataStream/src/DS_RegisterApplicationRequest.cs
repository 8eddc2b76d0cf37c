/*
 * Defines message 64, which carries six registration strings: user name, email, phone, AppID,
 * BrokerName and AppName. The byte constructor reads them from the packet body. GetBytes writes
 * them in the same sequence, and Factory.CompletePacket adds the id and the optional AES key.
 */
using System.Runtime.InteropServices;

namespace syraVik.DataStream
{
    [ComVisible(false)]
    internal class DS_RegisterApplicationRequest : QueryBase
    {
        #region Properties

        public override byte MsgID
        {
            get { return 64; }
        }

        public override string RefState
        {
            get { return "REGISTERAPPLICATIONREQUEST"; }
        }

        public string UserName { get; set; }

        public string UserEmail { get; set; }

        public string PhoneNumber { get; set; }

        public string AppID { get; set; }

        public string BrokerName { get; set; }

        public string AppName { get; set; }

        #endregion
        public DS_RegisterApplicationRequest()
        {

        }

        public DS_RegisterApplicationRequest(byte[] value, byte[] AES_key = null)
        {
           
            // When GetPacketBody yields null, the constructor returns and all six strings stay
            // null.
            var value1 = Factory.GetPacketBody(this.MsgID, value, AES_key);
            if (value1 == null)
                return;
            

            var bytesReader = new BytesReader(value1);

            // Strings are read in declaration order, UserName through AppName. Each GetString
            // advances the reader, so this sequence must match GetBytes.
            this.UserName = bytesReader.GetString();

            this.UserEmail = bytesReader.GetString();

            this.PhoneNumber = bytesReader.GetString();

            this.AppID = bytesReader.GetString();

            this.BrokerName = bytesReader.GetString();

            this.AppName = bytesReader.GetString();
        }



        public override byte[] GetBytes(byte[] AES_key = null)
        {
            var bytesWriter = new BytesWriter();

            bytesWriter.SetString(this.UserName);

            bytesWriter.SetString(this.UserEmail);

            bytesWriter.SetString(this.PhoneNumber);

            bytesWriter.SetString(this.AppID);

            bytesWriter.SetString(this.BrokerName);

            bytesWriter.SetString(this.AppName);
            // The body ends after AppName. The enhanced request, message 78, adds HardwareID as a
            // seventh string.
            return Factory.CompletePacket(this.MsgID, bytesWriter.GetBytes(), AES_key);
        }
    }
}

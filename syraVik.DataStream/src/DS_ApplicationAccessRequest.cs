/*
 * Defines message 68, which carries AppID, BrokerName and AppName as strings. The byte constructor
 * decodes them from the packet body in that order, and GetBytes writes them back in the same order
 * before Factory.CompletePacket adds the id and the optional AES key.
 */
using System.Runtime.InteropServices;

namespace syraVik.DataStream
{
    [ComVisible(false)]
    internal class DS_ApplicationAccessRequest : QueryBase
    {
        #region Properties

        public override byte MsgID
        {
            get { return 68; }
        }

        public override string RefState
        {
            get { return "APPLICATIONACCESSREQUEST"; }
        }

        public string AppID { get; set; }

        public string BrokerName { get; set; }

        public string AppName { get; set; }

        #endregion

        public DS_ApplicationAccessRequest()
        {

        }

        public DS_ApplicationAccessRequest(byte[] value, byte[] AES_key = null)
        {
            
            // A null body means nothing is decoded and the three strings stay null.
            var value1 = Factory.GetPacketBody(this.MsgID, value, AES_key);
            if (value1 == null)
                return;
            

            var bytesReader = new BytesReader(value1);

            // This read sequence must match the write sequence in GetBytes field for field.
            this.AppID = bytesReader.GetString();

            this.BrokerName = bytesReader.GetString();

            this.AppName = bytesReader.GetString();
        }



        public override byte[] GetBytes(byte[] AES_key = null)
        {
            var bytesWriter = new BytesWriter();

            bytesWriter.SetString(this.AppID);

            bytesWriter.SetString(this.BrokerName);

            bytesWriter.SetString(this.AppName);
            return Factory.CompletePacket(this.MsgID, bytesWriter.GetBytes(), AES_key);
        }
    }
}

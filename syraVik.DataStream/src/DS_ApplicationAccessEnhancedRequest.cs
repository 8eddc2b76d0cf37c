/*
 * Defines message 79, which carries four strings: AppID, BrokerName, AppName and HardwareID. The
 * byte constructor takes them from a packet body with a BytesReader. GetBytes writes them in the
 * same order with a BytesWriter, then Factory.CompletePacket adds the message id and applies the
 * optional AES key.
 */
using System.Runtime.InteropServices;

namespace syraVik.DataStream
{
    [ComVisible(false)]
    internal class DS_ApplicationAccessEnhancedRequest : QueryBase
    {
        #region Properties

        public override byte MsgID
        {
            get { return 79; }
        }

        public override string RefState
        {
            get { return "APPLICATIONACCESSENHANCEDREQUEST"; }
        }

        public string AppID { get; set; }

        public string BrokerName { get; set; }

        public string AppName { get; set; }

        public string HardwareID { get; set; }

        #endregion

        public DS_ApplicationAccessEnhancedRequest()
        {
        }

        public DS_ApplicationAccessEnhancedRequest(byte[] value, byte[] AES_key = null)
        {
            
            // If GetPacketBody gives null, the constructor stops here and all four properties stay
            // null.
            var value1 = Factory.GetPacketBody(this.MsgID, value, AES_key);
            if (value1 == null)
                return;
            

            var bytesReader = new BytesReader(value1);

            // Each GetString moves the reader forward, so this read order must match the SetString
            // order in GetBytes exactly.
            this.AppID = bytesReader.GetString();

            this.BrokerName = bytesReader.GetString();

            this.AppName = bytesReader.GetString();

            this.HardwareID = bytesReader.GetString();
        }



        public override byte[] GetBytes(byte[] AES_key = null)
        {
            var bytesWriter = new BytesWriter();

            bytesWriter.SetString(this.AppID);

            bytesWriter.SetString(this.BrokerName);

            bytesWriter.SetString(this.AppName);

            bytesWriter.SetString(this.HardwareID);
            return Factory.CompletePacket(this.MsgID, bytesWriter.GetBytes(), AES_key);
        }
    }
}

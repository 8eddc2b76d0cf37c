/*
 * Defines message 78, which carries seven registration strings: user name, email, phone, AppID,
 * BrokerName, AppName and HardwareID. The byte constructor reads them from the packet body in wire
 * order. GetBytes writes the same order, and Factory.CompletePacket adds the id and the optional
 * AES key.
 */
using System.Runtime.InteropServices;

namespace syraVik.DataStream
{
    [ComVisible(false)]
    internal class DS_RegisterApplicationEnhancedRequest : QueryBase
    {
        #region Properties

        public override byte MsgID
        {
            get { return 78; }
        }

        public override string RefState
        {
            get { return "REGISTERAPPLICATIONENHANCEDREQUEST"; }
        }

        public string UserName { get; set; }

        public string UserEmail { get; set; }

        public string PhoneNumber { get; set; }

        public string AppID { get; set; }

        public string HardwareID { get; set; }

        public string BrokerName { get; set; }

        public string AppName { get; set; }

        #endregion

        public DS_RegisterApplicationEnhancedRequest()
        {
        }

        public DS_RegisterApplicationEnhancedRequest(byte[] value, byte[] AES_key = null)
        {
            
            // A null body stops decoding and leaves all seven strings null.
            var value1 = Factory.GetPacketBody(this.MsgID, value, AES_key);
            if (value1 == null)
                return;
            

            var bytesReader = new BytesReader(value1);

            // The wire order is UserName, UserEmail, PhoneNumber, AppID, BrokerName, AppName,
            // HardwareID. This differs from the declaration order, where HardwareID comes before
            // BrokerName. The reads here and the writes in GetBytes must both follow the wire
            // order.
            this.UserName = bytesReader.GetString();

            this.UserEmail = bytesReader.GetString();

            this.PhoneNumber = bytesReader.GetString();

            this.AppID = bytesReader.GetString();

            this.BrokerName = bytesReader.GetString();

            this.AppName = bytesReader.GetString();

            this.HardwareID = bytesReader.GetString();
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

            bytesWriter.SetString(this.HardwareID);
            // HardwareID is written last, in the same slot the constructor reads it from.
            return Factory.CompletePacket(this.MsgID, bytesWriter.GetBytes(), AES_key);
        }
    }
}

/*
 * Defines message 109, which asks for gainers and losers on an exchange. Exchange and Count go on
 * the wire, and both directions compress the packet.
 */
using System;
using System.Runtime.InteropServices;

namespace syraVik.DataStream
{
    [ComVisible(false)]
    public class DS_LastGainersLosersRequest : QueryBase
    {
        #region Properties

        public override byte MsgID
        {
            get { return 109; }
        }

        public override string RefState
        {
            // RefState joins the prefix, Exchange, Count and Delay with no separators and
            // upper-cases the result. For example, "abc", 10 and 5 give
            // "GAINERSLOSERSLASTREALTIME:ABC105".
            get { return string.Format("GAINERSLOSERSLASTREALTIME:{0}{1}{2}", Exchange, Count, Delay).ToUpper(); }
        }

        public string Exchange { get; set; }

        public int Count { get; set; }

        /// <summary>
        /// Delay is not written by GetBytes or read by the constructor; it only feeds RefState.
        /// </summary>
        public int Delay { get; set; }

        #endregion
        public DS_LastGainersLosersRequest()
        {

        }

        public DS_LastGainersLosersRequest(byte[] value, byte[] AES_key = null)
        {
            
            // compress: true must match CompletePacket in GetBytes so the body decodes correctly.
            var body = Factory.GetPacketBody(this.MsgID, value, AES_key, compress: true);
            if (body == null)
                return;
            

            var bytesReader = new BytesReader(body);

            // Exchange is read first, then Count as an Int32, the order GetBytes writes them.
            this.Exchange = bytesReader.GetString();

            this.Count = bytesReader.GetInt32();
        }



        public override byte[] GetBytes(byte[] AES_key = null)
        {
            var bytesWriter = new BytesWriter();

            bytesWriter.SetData(this.Exchange);

            bytesWriter.SetData(this.Count);


            return Factory.CompletePacket(this.MsgID, bytesWriter.GetBytes(), AES_key, compress: true);
        }
    }
}

/*
 * Defines message 110, a compressed packet whose body is a block of packages. The first package is
 * a serialized DS_LastGainersLosersRequest and the second is a block of quote packets. The
 * constructor splits them apart, and GetBytes rebuilds the same two-part layout.
 */
using System.Linq;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace syraVik.DataStream
{
    [ComVisible(false)]
    public class DS_LastGainersLosersResult : DS_LastQuoteArrayBase
    {
        public DS_LastGainersLosersRequest Request;

        public override byte MsgID
        {
            get { return 110; }
        }

        public DS_LastGainersLosersResult()
        {
        }

        public DS_LastGainersLosersResult(byte[] value, byte[] AES_key = null)
            
        {
            
            var body = Factory.GetPacketBody(this.MsgID, value, AES_key, compress: true);
            if (body == null)
                return;
            

            // packages[0] holds the request and packages[1] holds the nested block of quotes.
            var packages = Factory.GetBlockPackages(body);

            // With no packages, Request stays null.
            if (packages.Count > 0)
                this.Request = new DS_LastGainersLosersRequest(packages[0]);
            // Select is deferred, so each enumeration of Result decodes the quote packets again.
            // With fewer than two packages, Result becomes an empty list instead of null.
            if (packages.Count > 1)
                this.Result = Factory.GetBlockPackages(packages[1]).Select(itm => new DS_LastQuoteResult(itm));
            else
                this.Result = new List<DS_LastQuoteResult>();
        }



        public override byte[] GetBytes(byte[] AES_key = null)
        {
            

            var result = new byte[] { };
            // Request must be non-null here. The request bytes are placed ahead of the quote
            // block, matching the packages[0] and packages[1] order the constructor reads.
            result = BytesWriter.InsertBytes(Request.GetBytes(), result);
            result = BytesWriter.InsertBytes(Factory.GetBytesBlock(this.Result), result);
            

            return Factory.CompletePacket(this.MsgID, result, AES_key, compress: true);
        }
    }
}

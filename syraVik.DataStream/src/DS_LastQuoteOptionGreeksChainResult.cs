/*
 * Defines message 102, a compressed packet that pairs a DS_StringType request reference with a
 * list of per-instrument option rows. The constructor unpacks a two-entry block: the reference
 * first, then a nested block of DS_OptionGreeksChainWithQuoteResult packets. GetBytes rebuilds
 * that layout, and CSV export passes the row list to the base class.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace syraVik.DataStream
{
    [ComVisible(false)]
    public class DS_LastQuoteOptionGreeksChainResult : QueryBase
    {


        #region Properties

        public override byte MsgID
        {
            get { return 102; }
        }

        public DS_StringType RequestRef { get; set; }

        /// <summary>
        /// RefState takes its value from the decoded request reference, and is empty when none has
        /// been read or set.
        /// </summary>
        public override string RefState
        {
            get
            {
                if (RequestRef == null)
                    return string.Empty;
                return this.RequestRef.Value;
            }
        }

        public List<DS_OptionGreeksChainWithQuoteResult> Result { get; set; }

        #endregion

        public DS_LastQuoteOptionGreeksChainResult()
        {
        }

        public DS_LastQuoteOptionGreeksChainResult(byte[] value, byte[] AES_key = null)
        {
            
            var body = Factory.GetPacketBody(this.MsgID, value, compress: true);
            if (body == null)
                return;
            

            // The outer block holds up to two packages, the reference first and the rows second.
            var packages = Factory.GetBlockPackages(body);
            if (packages.Count > 0)
                RequestRef = new DS_StringType(packages[0]);
            // Result is always a list after a body decodes, and stays empty when the rows package
            // is missing.
            this.Result = new List<DS_OptionGreeksChainWithQuoteResult>();
            if (packages.Count <= 1)
                return;
            foreach (var row in Factory.GetBlockPackages(packages[1]))
                this.Result.Add(new DS_OptionGreeksChainWithQuoteResult(row));
            
        }

        #region public methods
        public override byte[] GetBytes(byte[] AES_key = null)
        {
            

            var result = new byte[] { };
            // RequestRef must be set before calling this, or the call throws.
            result = BytesWriter.InsertBytes(this.RequestRef.GetBytes(), result);
            result = BytesWriter.InsertBytes(Factory.GetBytesBlock(this.Result), result);
            

            return Factory.CompletePacket(this.MsgID, result, compress: true);
        }
        /// <summary>
        /// Row formatting is left to the base GetCsvLines, which is given the Result list.
        /// </summary>
        public override string[] GetCsvLines()
        {
            return base.GetCsvLines(this.Result);

        }

        #endregion
    }
}

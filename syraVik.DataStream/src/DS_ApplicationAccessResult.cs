/*
 * Defines message 69, the reply to an access request. It carries the user's details, three flags,
 * a stream endpoint and key, a license expiry and an error message. The byte constructor reads the
 * body in a fixed wire order that differs from the order the properties are declared in. GetBytes
 * writes that same order, turning the expiry into invariant-culture text, and then
 * Factory.CompletePacket adds the id and the optional AES key.
 */
using System;
using System.Globalization;
using System.Runtime.InteropServices;

namespace syraVik.DataStream
{
    [ComVisible(false)]
    public class DS_ApplicationAccessResult : QueryBase
    {
        #region Properties

        public override byte MsgID
        {
            get { return 69; }
        }

        public override string RefState
        {
            get { return "APPLICATIONACCESSRESULT"; }
        }

        public string ErrorMessage { get; set; }

        public string UserEmail { get; set; }

        public string UserName { get; set; }

        public string PhoneNumber { get; set; }

        public string StreamAPIEndpoint { get; set; }

        public string StreamAPIKey { get; set; }

        public bool Premium { get; set; }

        public bool Activated { get; set; }

        public bool Enabled { get; set; }

        public DateTime LicenseExpiration { get; set; }
        #endregion

        public DS_ApplicationAccessResult()
        {

        }

        public DS_ApplicationAccessResult(byte[] value, byte[] AES_key = null)
        {
            
            // On a null body every property keeps its default: strings are null, flags are false
            // and LicenseExpiration is DateTime.MinValue.
            var value1 = Factory.GetPacketBody(this.MsgID, value, AES_key);
            if (value1 == null)
                return;
            

            var bytesReader = new BytesReader(value1);

            // The wire order is UserName, UserEmail, PhoneNumber, Premium, Activated,
            // StreamAPIEndpoint, StreamAPIKey, Enabled, LicenseExpiration, ErrorMessage. GetBytes
            // must keep this order.
            this.UserName = bytesReader.GetString();

            this.UserEmail = bytesReader.GetString();

            this.PhoneNumber = bytesReader.GetString();

            this.Premium = bytesReader.GetBool();

            this.Activated = bytesReader.GetBool();

            this.StreamAPIEndpoint = bytesReader.GetString();

            this.StreamAPIKey = bytesReader.GetString();

            this.Enabled = bytesReader.GetBool();

            // The expiry travels as text, and Factory.ParseDateSpec turns it back into a DateTime.
            this.LicenseExpiration = Factory.ParseDateSpec(bytesReader.GetString());

            this.ErrorMessage = bytesReader.GetString();
        }



        public override byte[] GetBytes(byte[] AES_key = null)
        {
            var bytesWriter = new BytesWriter();

            bytesWriter.SetString(this.UserName);

            bytesWriter.SetString(this.UserEmail);

            bytesWriter.SetString(this.PhoneNumber);

            bytesWriter.SetBool(this.Premium);

            bytesWriter.SetBool(this.Activated);

            bytesWriter.SetString(this.StreamAPIEndpoint);

            bytesWriter.SetString(this.StreamAPIKey);

            bytesWriter.SetBool(this.Enabled);

            // The format has no leading zeros on month, day or hour and ends with an AM/PM
            // designator. InvariantCulture keeps the separators and the designator the same
            // whatever the machine's culture.
            var licenseExpirationString = this.LicenseExpiration.ToString("M/d/yyyy h:mm:ss tt", CultureInfo.InvariantCulture);

            bytesWriter.SetData(licenseExpirationString);

            bytesWriter.SetString(this.ErrorMessage);



            return Factory.CompletePacket(this.MsgID, bytesWriter.GetBytes(), AES_key);
        }
        /// <summary>
        /// All ten properties are formatted with InvariantCulture, so numbers and the expiry print
        /// the same on every machine.
        /// </summary>
        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "ErrorMessage: {0}, UserEmail: {1}, UserName: {2}, PhoneNumber: {3}, StreamAPIEndpoint: {4}, StreamAPIKey: {5}, Premium: {6}, Activated: {7}, Enabled: {8} LicenseExpiration: {9}", ErrorMessage, UserEmail, UserName, PhoneNumber, StreamAPIEndpoint, StreamAPIKey, Premium, Activated, Enabled, LicenseExpiration);
        }
    }
}

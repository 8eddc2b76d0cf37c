/*
 * Derives machine identifiers by reading hardware serials through WMI, hashing them with MD5 into
 * 32 upper-case hex characters, and grouping the hex with dashes. GetApplicaitonID uses the first
 * disk drive that reports a serial and groups by eight. GetBackCompatibleAppID hashes the machine
 * name, user name and a processor id, falling back to BIOS and baseboard serials when the
 * processor reports none, and groups by four. Most WMI errors are swallowed and replaced by
 * fallback text, so a full-length id is still produced.
 */
namespace Helpers{
    using System.Linq;
    using System.Management;
    using System.Security.Cryptography;
    using System.Text;

    static class SysInfo
    {
        /// <summary>
        /// Yields four dash-separated groups of eight hex characters, 35 characters in all.
        /// </summary>
        public static string GetApplicaitonID()
        {
            return Separate(ToMD5Hash(GetPrimaryStorageID()), 8);
        }

        /// <summary>
        /// Yields eight dash-separated groups of four hex characters, 39 characters in all.
        /// Changing the joined inputs or their order changes the id.
        /// </summary>
        public static string GetBackCompatibleAppID()
        {
            return Separate(ToMD5Hash(System.Environment.MachineName + System.Environment.UserName + GetCPU_ID()), 4);
        }

        private static string GetPrimaryStorageID()
        {
            // Connect sits outside the try, so a failure to reach the local WMI namespace
            // propagates to the caller. Query errors instead return an empty string, whose hash
            // still forms an id.
            var scope = new ManagementScope("\\\\" + System.Environment.MachineName + "\\root\\cimv2");
            scope.Connect();

            try
            {
                using (var wmiClass = new ManagementClass(scope, new ManagementPath("Win32_DiskDrive"), new ObjectGetOptions()))
                {
                    foreach (ManagementObject wmiObject in wmiClass.GetInstances())
                    {
                        // Disks are taken in WMI enumeration order, and the first non-null serial
                        // wins.
                        if (wmiObject.Properties["SerialNumber"].Value != null)
                        {
                            return wmiObject["SerialNumber"].ToString();
                        }
                    }
                }
            }
            catch { }

            return string.Empty;
        }

        private static string GetUniversallyUniqueIdentifier()
        {
            var scope = new ManagementScope("\\\\" + System.Environment.MachineName + "\\root\\cimv2");
            scope.Connect();

            try
            {
                using (var wmiClass = new ManagementClass(scope, new ManagementPath("Win32_ComputerSystemProduct"), new ObjectGetOptions()))
                {
                    foreach (ManagementObject wmiObject in wmiClass.GetInstances())
                    {
                        if (wmiObject.Properties["UUID"].Value != null)
                        {
                            return wmiObject.Properties["UUID"].Value.ToString();
                        }
                    }
                }
            }
            catch { }

            return string.Empty;
        }

        private static string ToMD5Hash(string value)
        {
            MD5 md5 = MD5.Create();
            // Encoding.Unicode hashes the UTF-16 little-endian bytes, so the same text hashed as
            // UTF-8 would give a different id.
            byte[] valueBytes = Encoding.Unicode.GetBytes(value);
            byte[] suffix = md5.ComputeHash(valueBytes);
            StringBuilder sb = new StringBuilder();
            foreach (byte ba in suffix)
            {
                // X2 writes each of the 16 hash bytes as two upper-case hex digits, giving 32
                // characters.
                sb.Append(ba.ToString("X2"));
            }

            return sb.ToString();
        }

        /// <summary>
        /// Appends separator each n-th characters in value string
        /// </summary>
        /// <param name="value">string to be processed</param>
        /// <param name="index">n characters postion placement</param>
        /// <param name="separator">separator to be appended, default is '-'</param>
        private static string Separate(string value, int index, char separator = '-')
        {
            // Input must be non-empty, because the trailing-separator check below calls Last(),
            // which throws on an empty string. Both callers pass 32 hex characters.
            if (index <= 0) return value;

            // length of the value once all separators are inserted
            var maxValueLength = value.Length + value.Length / index;
            // variable to store processed characters postion plus separator characters
            var valuePositionAndSeparator = index + 1;

            // x - number of current position 
            for (int x = 0; x < maxValueLength; x++)
            {
                // Example with 32 characters and index 8: maxValueLength is 36 and the step is 9,
                // so dashes go in at 8, 17, 26 and 35. The last one lands at the end and is
                // stripped below, leaving 35 characters. With index 4 the dashes fall every 5
                // positions up to 39.
                if ((x == index) && (maxValueLength > index))
                {
                    // add '-' to every n-th position of result string
                    value = value.Insert(index, separator.ToString());
                    // update index
                    index += valuePositionAndSeparator;
                }
            }

            // remove trailing '-' 
            if (char.ToUpperInvariant(value.Last()) == char.ToUpperInvariant(separator)) value = value.Remove(value.Length - 1);

            return value;
        }

        /// <summary>
        /// Returns cpu id or generates based on bios id and motherboard id
        /// </summary>
        private static string GetCPU_ID()
        {
            string cpuID = string.Empty;

            try
            {
                var cpuMgmt = new ManagementClass("Win32_Processor");
                // Only the last processor's value is kept. A null processorID is replaced by the
                // BIOS and baseboard serials, and an exception leaves whatever earlier processors
                // set, or an empty string.
                foreach (ManagementObject objMO in cpuMgmt.GetInstances())
                {
                    PropertyData PD = objMO.Properties["processorID"];
                    cpuID = PD.Value != null ? PD.Value.ToString() : GetBIOS_ID() + GetMotherBoard_ID();
                }
            }
            catch {
            }

            return cpuID;

        }

        private static string GetBIOS_ID()
        {
            // Each non-null serial replaces the whole text, so the last one read wins, and "BIOS:"
            // remains only when none is found.
            string biosID = "BIOS:";

            try {
                var mbMgmt = new ManagementClass("Win32_BIOS");
                foreach (ManagementObject objMO in mbMgmt.GetInstances()) {
                    PropertyData PD = objMO.Properties["SerialNumber"];
                    if (PD.Value != null) biosID = PD.Value.ToString();
                }

            }
            catch {
            }
 
            return biosID;

        }

        private static string GetMotherBoard_ID()
        {
            // Serials are appended after the "MB:" prefix, so several boards are concatenated in
            // enumeration order.
            string motherBoardID = "MB:";

            try
            {
                var mbMgmt = new ManagementClass("Win32_BaseBoard");
                foreach (ManagementObject objMO in mbMgmt.GetInstances())
                {
                    PropertyData PD = objMO.Properties["SerialNumber"];
                    if (PD.Value != null) motherBoardID += PD.Value.ToString();
                }
            }
            catch {
            }

            return motherBoardID;

        }
    }
}

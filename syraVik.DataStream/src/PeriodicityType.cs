/*
 * Byte-sized enumeration starting at MINUTE = 1, so HOUR is 2, DAY is 3, and zero names no member.
 */
using System.Runtime.InteropServices;

namespace syraVik.DataStream
{
    [ComVisible(false)]
    public enum PeriodicityType : byte
    {
        MINUTE = 1,
        HOUR,
        DAY
    }
}

/*
 * Byte-sized enumeration running from Tick = 0 to Month = 5 in declared order.
 */
using System.Runtime.InteropServices;

namespace syraVik.DataStream
{
    [ComVisible(false)]
    public enum HistoryType : byte
    {
        Tick,
        Minute,
        Hour,
        Day,
        Week,
        Month
    }
}

/*
 * Field names appended to a snapshot's five-part key by UpdateRealtimeSnapshotResult; all seven
 * are pushed on every snapshot.
 */
namespace Helpers {
    class SnapshotFields {
        public const string LastTradeTime = "LastTradeTime";
        public const string TradedQty = "TradedQty";
        public const string Open = "Open";
        public const string High = "High";
        public const string Low = "Low";
        public const string Close = "Close";
        public const string OpenInterest = "OpenInterest";
    }
}

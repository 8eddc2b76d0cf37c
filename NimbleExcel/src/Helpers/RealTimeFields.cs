/*
 * Names the real-time quote fields that UpdateRealtimeResult appends, after a dash, to the
 * SubscribeRealtime-exchange-instrument key. A cell receives a field only when its fourth formula
 * argument matches one of these texts, ignoring case, and all nineteen are pushed on every update.
 */
namespace Helpers {
    class RealTimeFields {
        public const string LastTradeTime = "LastTradeTime";
        public const string LastTradePrice = "LastTradePrice";
        public const string LastTradeQty = "LastTradeQty";
        public const string BuyPrice = "BuyPrice";
        public const string BuyQty = "BuyQty";
        public const string SellPrice = "SellPrice";
        public const string SellQty = "SellQty";
        public const string Open = "Open";
        public const string High = "High";
        public const string Low = "Low";
        public const string Close = "Close";
        public const string OpenInterest = "OpenInterest";
        public const string QuotationLot = "QuotationLot";
        public const string TotalQtyTraded = "TotalQtyTraded";
        public const string Value = "Value";
        public const string PriceChange = "PriceChange";
        public const string PriceChangePercentage = "PriceChangePercentage";
        public const string OpenInterestChange = "OpenInterestChange";
        public const string AverageTradedPrice = "AverageTradedPrice";
    }
}

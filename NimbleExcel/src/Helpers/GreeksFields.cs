/*
 * Names the option Greek fields that RtdLayer appends to a Greeks request key when it routes
 * values to cells. The fourth formula argument must match one of these texts, ignoring case,
 * because both sides are upper-cased.
 */
namespace Helpers {
    class GreeksFields {
        public const string Timestamp = "Timestamp";
        public const string IV = "IV";
        public const string Delta = "Delta";
        public const string Theta = "Theta";
        public const string Vega = "Vega";
        public const string Gamma = "Gamma";
        public const string IVVwap = "IVVwap";
        public const string Vanna = "Vanna";
        public const string Charm = "Charm";
        public const string Speed = "Speed";
        public const string Zomma = "Zomma";
        public const string Color = "Color";
        public const string Volga = "Volga";
        public const string Veta = "Veta";
        public const string ThetaGammaRatio = "ThetaGammaRatio";
        public const string ThetaVegaRatio = "ThetaVegaRatio";
        public const string DTR = "DTR";
    }
}

/*
 * Exposes one shared ValueSummaryCalculator and one shared NegativeSumSummaryCalculator. Each is
 * created on the first read of its property and reused after that, so every caller gets the same
 * instance.
 */
namespace JalroTra
{
    public static class CustomCalculator
    {
        static ValueSummaryCalculator _valueCalculator;
        public static ValueSummaryCalculator Value
        {
            get
            {
                if (_valueCalculator == null)
                {
                    _valueCalculator = new ValueSummaryCalculator();
                }
                return _valueCalculator;
            }
        }

        /// <summary>
        /// Being shared, a ValueOption set on this instance applies to every caller that uses
        /// Negative.
        /// </summary>
        static NegativeSumSummaryCalculator _negativeCalculator;
        public static NegativeSumSummaryCalculator Negative
        {
            get
            {
                if (_negativeCalculator == null)
                {
                    _negativeCalculator = new NegativeSumSummaryCalculator();
                }
                return _negativeCalculator;
            }
        }
    }
}

/*
 * Sums values like the base sum calculator, then reshapes the total by ValueOption: absolute
 * value, negatives only, negatives flipped positive, positives only, or sign flipped.
 */
using System;
using Infragistics.Windows.DataPresenter;

namespace JalroTra
{
    public class NegativeSumSummaryCalculator : SumSummaryCalculator
    {
        public NegativeSumType ValueOption { get; set; }
        public override object EndCalculation(SummaryResult summaryResult)
        {
            // The base total is unboxed as a decimal. For example, a total of -12.5 gives 12.5
            // under ABS, -12.5 under Negative, 12.5 under NegativeAndInverse, 0 under Positive and
            // 12.5 under Inverse.
            decimal value = (decimal)base.EndCalculation(summaryResult);
            switch (this.ValueOption)
            {
                case NegativeSumType.ABS:
                    return Math.Abs(value);
                case NegativeSumType.Negative:
                    {
                        return value < 0 ? value : 0;
                    }
                case NegativeSumType.NegativeAndInverse:
                    {
                        return value < 0 ? -value : 0;
                    }
                case NegativeSumType.Positive:
                    {
                        return value > 0 ? value : 0;
                    }
                case NegativeSumType.Inverse:
                    {
                        return -value;
                    }
            }
            // Options without a case, such as None, return the plain sum.
            return value;
        }
    }
}

/*
 * Grid summary calculator that lets the base class compute a sum, then reshapes the result
 * according to ValueOption. For a sum of -150, ABS gives 150, Negative gives -150,
 * NegativeAndInverse gives 150, Positive gives 0 and Inverse gives 150. For a sum of 40 they give
 * 40, 0, 0, 40 and -40, and any unlisted option returns the sum as it is.
 */
using System;
using Infragistics.Windows.DataPresenter;

namespace JalroTra
{
    public class NegativeSumSummaryCalculator : SumSummaryCalculator
    {
        private NegativeSumType ncgNegativeSumValueOption;


        public override object EndCalculation(SummaryResult summaryResult)
        {
            decimal num = (decimal)base.EndCalculation(summaryResult);
            switch (this.ValueOption)
            {
                case NegativeSumType.ABS:
                    return System.Math.Abs(num);
                case NegativeSumType.Negative:
                    if (num < 0)
                        return num;
                    return 0m;
                case NegativeSumType.NegativeAndInverse:
                    if (num < 0)
                        return -num;
                    return 0m;
                case NegativeSumType.Positive:
                    if (num > 0)
                        return num;
                    return 0m;
                case NegativeSumType.Inverse:
                    return -num;
            }
            return num;
        }

        public NegativeSumType ValueOption
        {
            get
            {
                return ncgNegativeSumValueOption;
            }
            set
            {
                ncgNegativeSumValueOption = value;
            }
        }
    }

}

/*
 * A summary calculator for the Infragistics data presenter that aggregates nothing and instead
 * shows the object placed in its Value property, optionally transformed by the sign rule in
 * ValueOption. CustomCalculator hands out one lazily created instance of this calculator and one
 * of NegativeSumSummaryCalculator. Every caller of CustomCalculator.Value therefore shares the
 * same Value and ValueOption.
 */
using System;
using System.Diagnostics;
using System.Security.Permissions;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Internal;
using Infragistics.Windows.Helpers;
using Decimal = System.Decimal;
using Math = System.Math;

namespace DalnoLio
{
    public class ValueSummaryCalculator : SummaryCalculator
    {
        #region Constructor



        public ValueSummaryCalculator()
        {
        }


        #endregion //Constructor


        #region Base Class Overrides
        /// <summary>
        /// Set from outside before the summary is computed; it is the only input EndCalculation
        /// reads, since BeginCalculation and Aggregate do nothing.
        /// </summary>
        public Object Value { set; get; }
        #region BeginCalculation

        public override void BeginCalculation(SummaryResult summaryResult)
        {
        }

        #endregion //BeginCalculation

        #region EndCalculation

        public override object EndCalculation(SummaryResult summaryResult)
        {

            if (this.ValueOption == NegativeSumType.None) return Value;
            decimal val;
            // A null or non-numeric value is returned unchanged, just as any value is when no
            // option is set.
            if (Value == null || !decimal.TryParse(Value.ToString(), out val)) return Value;
            try
            {
                // With Value -12.5: ABS gives 12.5, Negative -12.5, NegativeAndInverse 12.5,
                // Positive 0, Inverse 12.5; the zero results are decimal, because the conditional
                // expressions take the decimal type.
                switch (this.ValueOption)
                {
                    case NegativeSumType.ABS:
                        return Math.Abs(val);
                    case NegativeSumType.Negative:
                        return val < 0 ? val : 0;
                    case NegativeSumType.NegativeAndInverse:
                        return val < 0 ? -(val) : 0;
                    case NegativeSumType.Positive:
                        return val > 0 ? val : 0;
                    case NegativeSumType.Inverse:
                        return -(val);
                }
            }
            catch (Exception e)
            {
                System.Diagnostics.Debug.WriteLine(e.Message);

            }
            // Reached for any option the switch does not list.
            return Value;
        }

        #endregion //EndCalculation

        #region Aggregate

        public override void Aggregate(object dataValue, SummaryResult summaryResult, Record record)
        {
        }

        #endregion //Aggregate

        #region Name

        public override string Name
        {
            get
            {
                return "ValueSummaryCalculator";
            }
        }

        public override string DisplayName
        {
            get
            {
            		return "Value";
            }
        }

        #endregion //Name

        #region Description

        public override string Description
        {
            get
            {
                return "Value display only";
            }
        }

        #endregion //Description

        #region CanProcessDataType

        public override bool CanProcessDataType(Type dataType)
        {
            // Every column type is accepted, since Aggregate never reads the data values.
            return true;
        }
        #endregion //CanProcessDataType

        #endregion //Base Class Overrides
        public NegativeSumType ValueOption { set; get; }
    }

    public static class CustomCalculator
    {
        /// <summary>
        /// Both fields start null and are filled on first access.
        /// </summary>
        private static ValueSummaryCalculator _valueCalculator;
        private static NegativeSumSummaryCalculator _negativeCalculator;

        public static ValueSummaryCalculator Value
        {
            get
            {
                if (_valueCalculator == null)
                    _valueCalculator = new ValueSummaryCalculator();
                return _valueCalculator;
            }
        }

        public static NegativeSumSummaryCalculator Negative
        {
            get
            {
                if (_negativeCalculator == null)
                    _negativeCalculator = new NegativeSumSummaryCalculator();
                return _negativeCalculator;
            }
        }
    }
}

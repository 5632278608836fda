/*
 * Filters by comparing two strings after passing both through SysFunc.Cat_Dau and lowering their
 * case, so matching ignores letter case. It handles only Equals, Contains, StartsWith and
 * EndsWith. Any other operator, or any operand that is not a string, yields false.
 */
using System;
using System.Linq;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Editors;
using Infragistics.Windows.Editors.Events;
using Infragistics.Windows.Controls;
using Infragistics.Windows.DataPresenter.Events;
using Infragistics.Windows.Helpers;
using LorlaNor;
using Infragistics.Windows.Controls.Events;
using DalnoLio;
using System.Windows;


namespace SmOptions
{
    public class CustomFilterEvaluator : IFilterEvaluator
    {
        public bool? Evaluate(Infragistics.Windows.Controls.ComparisonOperator comparisonOperator, ref object lhs, ref object rhs, Infragistics.Windows.Controls.ConditionEvaluationContext context)
        {
            // The pattern variables are local copies, so reassigning str1 and str2 below leaves
            // the caller's lhs and rhs unchanged.
            if (lhs is string str1 && rhs is string str2)
            {
                str1 = SysFunc.Cat_Dau(str1).ToLower();
                str2 = SysFunc.Cat_Dau(str2).ToLower();

                switch (comparisonOperator)
                {
                    case Infragistics.Windows.Controls.ComparisonOperator.Equals:
                        return str1.Equals(str2);                       
                    case Infragistics.Windows.Controls.ComparisonOperator.Contains:
                        return str1.Contains(str2);                       
                    case Infragistics.Windows.Controls.ComparisonOperator.StartsWith:
                        return str1.StartsWith(str2);                        
                    case Infragistics.Windows.Controls.ComparisonOperator.EndsWith:
                        return str1.EndsWith(str2);                       
                    // For an operator such as GreaterThan, a record never matches rather than
                    // falling back to another comparison.
                    default:
                        return false;
                }
            }

            // Null or non-string operands also fail, for example a numeric cell compared with 5.
            return false;
        }
    }
}

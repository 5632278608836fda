/*
 * Parses a short filter text against a DataTable's column types, then tests DataRowView rows
 * against it. The constructor passes the text to Extract, which fills in the field name, operator
 * and typed comparison value, plus a fallback value for the ISNULL(...) form. IsTrue later reads
 * those fields for each row. The constructor swallows parsing exceptions, so malformed text keeps
 * whatever fields were set before the failure.
 */
using System;
using System.Data;
using System.Text.RegularExpressions;

namespace JalroTra
{
    public class ConditionExpression
    {
        public string Expression { get; private set; }

        private string Fieldname = "";
        private string Operator = "";
        private object Value = "";

        private string Func = "";
        private object DefValue = "";

        /// <summary>
        /// Splits on runs of parentheses, so "ISNULL(Qty, 0) = 5" yields "ISNULL", "Qty, 0" and " =
        /// 5".
        /// </summary>
        private static string pattern = "[()]+";


        public ConditionExpression()
        {
        }

        public ConditionExpression(DataTable tbl, string expr)
        {
            try
            {
                Extract(expr, tbl);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Converts the text to the column's type so that Equals in IsTrue compares like with like.
        /// For int or decimal columns, empty or unparsable text becomes 0 (for example, "abc" gives
        /// 0). Other types keep the string.
        /// </summary>
        private object ConvertValue(string value, Type datatype)
        {
            try
            {
                if (datatype == typeof(int))
                {
                    int i = 0;
                    if (!string.IsNullOrEmpty(value)) int.TryParse(value, out i);
                    return i;
                }
                else if (datatype == typeof(decimal))
                {
                    decimal i = 0;
                    if (!string.IsNullOrEmpty(value)) decimal.TryParse(value, out i);
                    return i;
                }
            }
            catch (Exception)
            {

            }
            return value;
        }

        private void Extract(string expr, DataTable tbl)
        {
            Expression = expr;

            if (string.IsNullOrEmpty(expr)) return;

            if (tbl == null) return;

            Type datatype = typeof(string);
            string[] sy = Regex.Split(expr, pattern, RegexOptions.IgnoreCase);
           
            // Three or more pieces mean a function form. Only ISNULL is handled: it takes the
            // field and fallback from the argument list, and the operator and value from the text
            // after the closing parenthesis.
            if (sy.Length > 2)
            {
                Func = sy[0].Trim().ToUpper();
                string[] arg = sy[1].Trim().Split(",".ToCharArray());
                string[] items = sy[2].Trim().Replace("  ", " ").Split(" ".ToCharArray());

                switch (Func)
                {
                    case "ISNULL":
                        Fieldname = arg[0].Trim();
                        datatype = tbl.Columns[Fieldname].DataType;
                        DefValue = ConvertValue(arg[1].Trim(), datatype);
                        
                        Operator = items[0].Trim();
                        Value = ConvertValue(items[1].Trim(), datatype);
                       
                        break;
                }
            }
            else
            {
                string[] items = expr.Replace("  ", " ").Split(" ".ToCharArray());
                // Plain form "Field Op Value", e.g. "Qty = 5". Doubled spaces are collapsed first.
                // Fewer than three words leave no condition, so IsTrue then accepts every row.
                if (items.Length < 3) return;

                Fieldname = items[0];
                Operator = items[1];
                if (!tbl.Columns.Contains(Fieldname)) return;
                datatype = tbl.Columns[Fieldname].DataType;
                Value = ConvertValue(items[2], datatype);
            }
        }
        
        public bool IsTrue(DataRowView r)
        {
            try
            {
                // With no parsed condition, every row passes. A null row fails, and so does a null
                // or DBNull field unless ISNULL supplies the fallback.
                if (string.IsNullOrEmpty(Fieldname) || string.IsNullOrEmpty(Operator)) return true;
                if (r == null) return false;
                
                var fieldValue = r[Fieldname];
                if(fieldValue == null || fieldValue == System.DBNull.Value)
                {
                    switch (Func)
                    {
                        case "ISNULL":
                            fieldValue = DefValue;
                            break;
                        default:
                            return false;
                    }
                }

                // Only "<>" and "!=" negate the test; every other operator text, including "<" or
                // ">", is tested as equality.
                switch (Operator)
                {
                    case "<>":
                    case "!=":
                        return (!(fieldValue.Equals(Value)));
                    default:
                        return fieldValue.Equals(Value);
                }
            }
            catch(Exception)
            {
            }
            return false;

        }
    }
}

/*
 * Parses a short condition text against a DataTable's column types and then tests DataRowView rows
 * against it. ConditionSummaryCalculator plugs this into an Infragistics grid summary so that a
 * decimal column is summed only over rows that pass the condition. SumAll repeats the same
 * conditional sums outside the summary pipeline and returns them as a one-row copy of the grid's
 * table. A condition is either "Field Op Value" or "ISNULL(Field,Default) Op Value". Its values
 * are converted to the column's type when it is parsed, so that IsTrue can compare them with
 * Equals.
 */
using System;
using System.Linq;
using System.Data;
using System.Text.RegularExpressions;


namespace DalnoLio
{
    public class ConditionExpression
    {
        /// <summary>
        /// Runs of '(' or ')' are the split points, so "ISNULL(Qty,0) = 5" splits into "ISNULL",
        /// "Qty,0" and " = 5", while text without parentheses stays as one piece.
        /// </summary>
        private static string pattern = @"[()]+";
        public string Expression { get; private set; }
        /// <summary>
        /// When parsing stops early, Fieldname or Operator stays empty, and IsTrue then lets every
        /// row pass.
        /// </summary>
        private string Fieldname = "";
        private string Operator = "";
        /// <summary>
        /// Holds an int, decimal or bool when the column has that type, and the raw string for any
        /// other column type.
        /// </summary>
        private object Value = "";
        /// <summary>
        /// Holds the upper-cased text before the first parenthesis; only "ISNULL" is acted on.
        /// </summary>
        private string Func = "";
        private object DefValue = "";

        public ConditionExpression()
        {

        }

        /// <summary>
        /// Parsing errors are swallowed and the fields set before the error are kept; an ISNULL
        /// expression naming a missing column throws inside Extract and ends up here.
        /// </summary>
        public ConditionExpression(DataTable tbl, string expr)
        {
            try
            {
                this.Extract(expr, tbl);
            }
            catch (Exception)
            {
                
            }
        }

        /// <summary>
        /// Empty or unparsable text gives 0, 0m or false for int, decimal and bool columns. Any
        /// other type gets the string back unchanged. Parsing uses the current culture.
        /// </summary>
        private object ConvertValue(string value, Type datatype)
        {
            try
            {
                if (datatype == typeof(int))
                {
                    int value1=0;
                    if (!string.IsNullOrEmpty(value))
                        int.TryParse(value, out value1);
                    return value1;
                }
                else if (datatype == typeof(decimal))
                {
                    decimal value1 = 0;
                    if (!string.IsNullOrEmpty(value))
                        decimal.TryParse(value, out value1);
                    return value1;
                }
                else if (datatype == typeof(Boolean))
                {
                    bool value1 = false;
                    if (!string.IsNullOrEmpty(value))
                        bool.TryParse(value, out value1);
                    return value1;
                }
            }
            catch (Exception)
            {
            }
            return value;
        }
        private void Extract(string expr, DataTable tbl)
        {
            this.Expression = expr;
            // Expression is stored before these checks, so it keeps the text even when nothing is
            // parsed.
            if (string.IsNullOrEmpty(expr)) return;
            if (tbl == null) return;
            Type type1=typeof(string);
            string[] m = Regex.Split(expr, pattern, RegexOptions.IgnoreCase);
            // Three or more pieces means the function form: m[1] holds the arguments and m[2]
            // holds the operator and compared value.
            if (m.Length > 2)
            {
                this.Func = m[0].Trim().ToUpper();
                string[] s = m[1].Trim().Split(',');
                // For " = 5" this gives ["=", "5"]; any function name other than ISNULL leaves
                // every field empty.
                string[] c = m[2].Trim().Replace("  ", " ").Split(' ');
                switch (this.Func)
                {
                    case "ISNULL":
                        this.Fieldname = s[0].Trim();
                        type1 = tbl.Columns[this.Fieldname].DataType;
                        // The default is converted to the column type so that a substituted null
                        // compares like a real cell value.
                        this.DefValue = ConvertValue(s[1].Trim(), type1);
                        this.Operator = c[0].Trim();
                        this.Value = ConvertValue(c[1].Trim(), type1);
                        break;
                }
            }
            else
            {
                // In the plain form, "Status = 1" splits into field, operator and value; fewer
                // than three tokens leaves the condition empty.
                string[] ss = expr.Replace("  ", " ").Split(' ');
                if (ss.Length < 3) return;
                this.Fieldname = ss[0];
                this.Operator = ss[1];
                // Fieldname and Operator are already set at this point, so a missing column still
                // leaves a condition that IsTrue applies, with Value left as "".
                if (!tbl.Columns.Contains(this.Fieldname)) return;
                type1 = tbl.Columns[this.Fieldname].DataType;
                this.Value = ConvertValue(ss[2], type1);
            }
        }

        /// <summary>
        /// Returns false when the row is null or when any exception occurs.
        /// </summary>
        public bool IsTrue(DataRowView r)
        {
            try
            {
                if (string.IsNullOrEmpty(this.Fieldname) || string.IsNullOrEmpty(this.Operator))
                    return true;

                if (r == null) return false;
                object data=r[this.Fieldname];
                // A null cell fails the condition unless ISNULL supplied a default to compare in
                // its place.
                if (data == null || data == DBNull.Value)
                {
                    switch (this.Func)
                    {
                        case "ISNULL":
                            data = this.DefValue;
                            break;
                        default:
                            return false;
                    }
                }

                // Every operator other than "<>" or "!=" is treated as equality, so ">" behaves
                // like "=". Equals is type-sensitive: a boxed int 5 equals the parsed int 5 but
                // not a decimal 5.
                switch (this.Operator)
                {
                    case "<>":
                    case "!=":
                        return !(data.Equals(this.Value));
                    default:
                        return (data.Equals(this.Value));
                }
            }
            catch (Exception)
            {
            }
            return false;
        }
    }


    /// <summary>
    /// Infragistics summary calculator that sums decimal cells only from records that pass the
    /// optional condition.
    /// </summary>
    public class ConditionSummaryCalculator : Infragistics.Windows.DataPresenter.SummaryCalculator
    {
        private decimal sum = 0;
        private ConditionExpression Condition = null;

        public ConditionSummaryCalculator(ConditionExpression condition)
        {
            this.Condition = condition;
        }

        /// <summary>
        /// Running total of the current pass; BeginCalculation resets it.
        /// </summary>
        public decimal Value
        {
            get
            {
                return sum;
            }
        }
        public override string Name
        {
            get
            {
                return "SumIfSummaryCalculator";
            }
        }
        public override string DisplayName
        {
            get
            {
                return "";
            }
        }
        public override bool CanProcessDataType(Type dataType)
        {
            // The check allows only decimal, which makes the (decimal) cast in Aggregate valid.
            return dataType == typeof(decimal);
        }
        public override void BeginCalculation(Infragistics.Windows.DataPresenter.SummaryResult summaryResult)
        {
            this.sum = 0;
        }
        public override object EndCalculation(Infragistics.Windows.DataPresenter.SummaryResult summaryResult)
        {
            return this.sum;
        }
        public override void Aggregate(object dataValue, Infragistics.Windows.DataPresenter.SummaryResult summaryResult, Infragistics.Windows.DataPresenter.Record record)
        {
            // Null and DBNull cells are skipped, so they never reach the decimal cast.
            if (dataValue == null || dataValue == DBNull.Value) return;
            if (!this.IsCanSum(record)) return;
            this.sum += (decimal)dataValue;
        }
        public override string Description
        {
            get
            {
                return "Value display only";
            }
        }
        private bool IsCanSum(Infragistics.Windows.DataPresenter.Record rec)
        {
            // Records that are not DataRecords always count. A DataItem that is not a DataRowView
            // becomes null, which IsTrue rejects unless the condition is empty.
            if (!(rec is Infragistics.Windows.DataPresenter.DataRecord)) return true;
            DataRowView r = ((Infragistics.Windows.DataPresenter.DataRecord)rec).DataItem as DataRowView;
            return this.IsCanSum(r);
        }

        private bool IsCanSum(DataRowView r)
        {
            // With no condition, every row counts.
            if (this.Condition == null) return true;
            return this.Condition.IsTrue(r);

        }
        /// <summary>
        /// Returns null when the grid is not bound to a DataView. Only the summaries of the first
        /// field layout are recomputed.
        /// </summary>
        public static DataTable SumAll(Infragistics.Windows.DataPresenter.XamDataGrid grd)
        {
            DataView view = grd.DataSource as DataView;
            if (view == null) return null;
            DataTable tb = view.Table;
            Infragistics.Windows.DataPresenter.SummaryDefinitionCollection summaries = grd.FieldLayouts[0].SummaryDefinitions;
            // Clone copies the schema without the rows; the single added row holds the totals.
            DataTable tb2 =tb.Clone();
            DataRow newrow = tb2.NewRow();
            tb2.Rows.Add(newrow);
            Infragistics.Windows.DataPresenter.SummaryDefinition[] sds = summaries.Where(x => x.Calculator is ConditionSummaryCalculator).ToArray();
            //--Zero
            foreach (Infragistics.Windows.DataPresenter.SummaryDefinition sd in sds)
            {
                // Only the columns of conditional summaries start at zero; the other columns keep
                // the new row's defaults.
                newrow[sd.SourceFieldName] = 0;
            }
            // Only filtered-in records are iterated, so the totals follow the grid's active filter
            // just as the live summary does.
            foreach(Infragistics.Windows.DataPresenter.Record itm in grd.RecordManager.GetFilteredInDataRecords())
            {
               if (!(itm is Infragistics.Windows.DataPresenter.DataRecord)) continue;
                if (itm is Infragistics.Windows.DataPresenter.FilterRecord) continue;
                if (((Infragistics.Windows.DataPresenter.DataRecord)itm).DataItem == null) continue;
                DataRowView r = ((Infragistics.Windows.DataPresenter.DataRecord)itm).DataItem as DataRowView;
                foreach (Infragistics.Windows.DataPresenter.SummaryDefinition sd in sds)
                {
                    object d = r[sd.SourceFieldName];
                    if (d == null || d == DBNull.Value) continue;
                    ConditionSummaryCalculator cal =sd.Calculator as ConditionSummaryCalculator;
                    if (!cal.IsCanSum(r)) continue;
                    // Each column adds its own cell value, and each summary applies its own
                    // calculator's condition.
                    newrow[sd.SourceFieldName] = (decimal)newrow[sd.SourceFieldName] + (decimal)d;                    
                }
            }
            return tb2;
        }
    }
}

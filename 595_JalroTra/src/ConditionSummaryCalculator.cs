/*
 * Totals decimal grid cells, counting only rows that pass an optional ConditionExpression, and
 * offers a static helper that works out the same totals outside the grid's summary pass. The grid
 * runs an instance through BeginCalculation, then one Aggregate per record, then EndCalculation.
 * The running total sits in the sum field between those calls, so an instance serves one pass at a
 * time. SumAll walks the grid's filtered-in data records itself and reuses each calculator's
 * condition check, writing the totals into a one-row copy of the source table's schema.
 */
using Infragistics.Windows.DataPresenter;
using System;
using System.Data;
using Infragistics.Windows.Primitives;
using System.Linq;

namespace JalroTra
{
    public class ConditionSummaryCalculator : SummaryCalculator
    {
        /// <summary>
        /// Running total shared by Aggregate and EndCalculation; BeginCalculation resets it so a
        /// new pass does not add onto the previous one.
        /// </summary>
        decimal sum = 0;
        /// <summary>
        /// Null means no filter, and IsCanSum then accepts every row.
        /// </summary>
        ConditionExpression Condition = null;

        public ConditionSummaryCalculator(ConditionExpression condition)
        {
            Condition = condition;
        }

        public decimal Value
        {
            get { return this.sum; }
        }

        public override string Name
        {
            get { return "SumIfSummaryCalculator"; }
        }

        public override string DisplayName
        {
            get { return ""; }
        }

        public override bool CanProcessDataType(Type dataType)
        {
            return dataType == typeof(decimal);
        }

        public override void BeginCalculation(SummaryResult summaryResult)
        {
            sum = 0;
        }

        public override object EndCalculation(SummaryResult summaryResult)
        {
            return sum;
        }

        public override void Aggregate(object dataValue, SummaryResult summaryResult, Record record)
        {
            if (dataValue == null || dataValue == DBNull.Value)
                return;

            // kiểm tra điều kiện
            if (!IsCanSum(record))
                return;

            // The unboxing cast expects a boxed decimal, the only type CanProcessDataType accepts.
            sum += (decimal)dataValue;
        }
        public override string Description
        {
            get { return "Value display only"; }
        }

        /// <summary>
        /// kiểm tra rec có thể cộng dồn hay không
        /// true - có thể cộng
        /// false - không thể cộng
        /// </summary>
        /// <param name="rec"></param>
        /// <returns></returns>
        bool IsCanSum(Record rec)
        {
            // Records that are not DataRecords pass the check unconditionally; a DataRecord whose
            // item is not a DataRowView reaches the row overload as null.
            if (!(rec is DataRecord)) return true;
            DataRowView r = ((DataRecord)rec).DataItem as DataRowView;
            return IsCanSum(r);
        }

        bool IsCanSum(DataRowView r)
        {
            if (Condition == null) return true;
            return Condition.IsTrue(r);
        }


        /// <summary>
        /// Tính tổng toàn bộ rec trong grid
        /// </summary>
        /// <param name="grd"></param>
        public static DataTable SumAll(XamDataGrid grd)
        {
            DataView dv = grd.DataSource as DataView;
            if (dv == null) return null;

            DataTable dt = dv.Table;
            SummaryDefinitionCollection sds = grd.FieldLayouts[0].SummaryDefinitions;
            // Clone copies the columns but no rows, so the result has the source schema plus the
            // single row added below that holds the totals.
            DataTable result = dt.Clone();
            DataRow rr = result.NewRow();
            result.Rows.Add(rr);
            // Only summaries backed by this calculator are totalled, and each carries its own
            // condition, so different columns can use different filters.
            var uu = sds.Where(x => x.Calculator is ConditionSummaryCalculator).ToArray();
            // Each totalled column is seeded with 0 so the first addition below has a number to
            // add to; other columns keep their default value.
            foreach (var v in uu) rr[v.SourceFieldName] = 0;

            foreach (Record rec in grd.RecordManager.GetFilteredInDataRecords())
            {

                if (!(rec is DataRecord)) continue;
                // Filter rows are DataRecords too, so they are excluded by type here.
                if (rec is FilterRecord) continue;
                if (((DataRecord)rec).DataItem == null)
                    continue;

                DataRowView r = ((DataRecord)rec).DataItem as DataRowView;
                foreach (var v in uu)
                {
                    object aa = r[v.SourceFieldName];
                    if (aa == null || aa == DBNull.Value) continue;
                    ConditionSummaryCalculator cal = v.Calculator as ConditionSummaryCalculator;
                    if (cal.IsCanSum(r) == false)
                        continue;

                    // For example, passing rows of 10.5 and 4 plus a failing row of 100 leave 14.5
                    // in that column.
                    rr[v.SourceFieldName] = (decimal)rr[v.SourceFieldName] + (decimal)aa;
                }
            }
            return result;
        }
    }
}

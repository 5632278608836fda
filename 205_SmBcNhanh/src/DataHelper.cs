/*
 * Provides the period and data-limit lookup tables in the session language and turns a period
 * index into a from and to date pair. Each table is built on first access and cached in a static
 * field, so the language at that moment decides the names for the rest of the run. GetDkNgay
 * resolves indexes against today's date, except for two reports with a fixed range.
 */
namespace SmBcNhanh
{
    using System;
    using System.Data;
    using DalnoLio;
    using SmReport4;
    using SmErrorLib;
    using LorlaNor;

    class DataHelper
    {
        /// <summary>
        /// The order is the contract: a position equals the table value and the case in GetDkNgay
        /// (0 today through 13 last year). Both lists have 14 entries.
        /// </summary>
        static readonly string[] VTimesList = "Hôm nay,Hôm qua,Tuần này,Tuần trước,Tháng này,Tháng trước,Quý 1,Quý 2,Quý 3,Quý 4,Sáu tháng đầu năm,Sáu tháng cuối năm,Năm nay,Năm trước".Split(new[] { ',' });
        static readonly string[] ETimesList = "Today,Yesterday,This week,Last week,This month,Last month,Quarter 1,Quarter 2,Quarter 3,Quarter 4,First six months of the year,Last six months of the year,This year,Last year".Split(new[] { ',' });
        /// <summary>
        /// Index 12 is "this year".
        /// </summary>
        internal static readonly int TimeDef = 12;
        internal static readonly string POBK1_DSTK = "331,341,111,141";
        static readonly string[] VDataLimit = "Tất cả,Top 10,Top 5".Split(new[] { ',' });
        static readonly string[] EDataLimit = "All,Top 10,Top 5".Split(new[] { ',' });

        /// <summary>
        /// Columns.Add with a name only makes string columns, so "value" holds "0" to "13" as text.
        /// </summary>
        internal static DataTable TimeSheet
        {
            get
            {
                if (tbtimes != null) return tbtimes;
                tbtimes = new System.Data.DataTable();
                tbtimes.Columns.Add("value");
                tbtimes.Columns.Add("name");
                var lst = VTimesList;
                if (!StartupBase.IsVie) lst = ETimesList;
                for (int i = 0; i < lst.Length; i++)
                    tbtimes.Rows.Add(i, lst[i]);

                return tbtimes;
            }
        }

        
        /// <summary>
        /// Values 0, 1 and 2 map to All, Top 10 and Top 5.
        /// </summary>
        internal static DataTable DataLimit
        {
            get
            {
                if (tbLimit != null) return tbLimit;
                tbLimit = new System.Data.DataTable();
                tbLimit.Columns.Add("value");
                tbLimit.Columns.Add("name");
                var lst = VDataLimit;
                if (!StartupBase.IsVie) lst = EDataLimit;
                for (int i = 0; i < lst.Length; i++)
                    tbLimit.Rows.Add(i, lst[i]);

                return tbLimit;
            }
        }
        static DataTable tbtimes = null;
        static DataTable tbLimit = null;
        /// <summary>
        /// ARTTBK1 and APTTBK1 ignore nhom and run from M_NGAY_KY1 to today. An nhom with no case
        /// leaves both dates at default(DateTime), DateTime.MinValue.
        /// </summary>
        internal static (DateTime tu, DateTime den) GetDkNgay(string bc, int nhom)
        {
            DateTime tu, den;
            switch (bc)
            {
                case "ARTTBK1":
                case "APTTBK1":
                    return (Sys.Var.M_NGAY_KY1, DateTime.Today);
            }
            tu = default;
            den = default;
            DateTime ngayht = DateTime.Today;
            switch (nhom)
            {
                case -1: // Tuy y
                    tu = Sys.Var.M_NGAY_KY1;
                    den = DateTime.Today;
                    break;
                case 0: // hom nay
                    tu = den = ngayht;
                    break;

                case 1: // hom qua
                    den = tu = ngayht.AddDays(-1);
                    break;
                // Weeks start on Monday. On a Wednesday (DayOfWeek 3), tu = today + (1 - 3), which
                // is Monday. Sunday (0) steps back 6. den is then reset to Sunday, which may be in
                // the future.
                case 2: // Tuan nay
                    den = ngayht;
                    if (ngayht.DayOfWeek == DayOfWeek.Sunday)
                        tu = den.AddDays(-6);
                    else
                        tu = den.AddDays(1 - (int)ngayht.DayOfWeek);
                    den = tu.AddDays(6);
                    break;
                // One week before case 2; Sunday steps back 13 to reach the previous Monday.
                case 3:// Tuan truoc
                    den = ngayht;
                    if (ngayht.DayOfWeek == DayOfWeek.Sunday)
                        tu = den.AddDays(-13);// Vai tro la chu nhat, quay ve 2 tuan..
                    else
                        tu = den.AddDays((1 - (int)ngayht.DayOfWeek) - 7); // neu la T2, thi convert ve ngay T2 tuan truoc..
                    den = tu.AddDays(6);
                    break;
                case 4:// thang nay
                    // The month end is the first of next month less one day, so February ends on
                    // 28 or 29 as the year requires.
                    tu = new DateTime(ngayht.Year, ngayht.Month, 1);
                    den = tu.AddMonths(1).AddDays(-1);
                    break;
                case 5: //thang truoc
                    // AddMonths rolls the year, so in January this gives December of last year.
                    tu = new DateTime(ngayht.Year, ngayht.Month, 1).AddMonths(-1);
                    den = tu.AddMonths(1).AddDays(-1);
                    break;
                case 6: // quy 1
                    // Quarters and halves are fixed calendar spans of the current year, whatever
                    // today's date is.
                    tu = new DateTime(ngayht.Year, 1, 1);
                    den = tu.AddMonths(3).AddDays(-1);
                    break;
                case 7: // quy 2
                    tu = new DateTime(ngayht.Year, 4, 1);
                    den = tu.AddMonths(3).AddDays(-1);
                    break;
                case 8: // quy 3
                    tu = new DateTime(ngayht.Year, 7, 1);
                    den = tu.AddMonths(3).AddDays(-1);
                    break;
                case 9: // quy 4
                    tu = new DateTime(ngayht.Year, 10, 1);
                    den = tu.AddMonths(3).AddDays(-1);
                    break;
                case 10: //6 thang dau nam
                    tu = new DateTime(ngayht.Year, 1, 1);
                    den = tu.AddMonths(6).AddDays(-1);
                    break;
                case 11: // 6thang cuoi nam
                    tu = new DateTime(ngayht.Year, 7, 1);
                    den = new DateTime(ngayht.Year, 12, 31);
                    break;
                case 12: // Nam nay
                    tu = new DateTime(ngayht.Year, 1, 1);
                    den = new DateTime(ngayht.Year, 12, 31);
                    break;
                case 13: // Nam truoc
                    tu = new DateTime(ngayht.Year - 1, 1, 1);
                    den = new DateTime(ngayht.Year - 1, 12, 31);
                    break;
            }
            return (tu, den);
        }
    }
}

/*
 * Builds preconfigured DevExpress chart series and turns period codes into date ranges. Bar, Line
 * and Pie each return a new series with a visible label whose values print with zero decimals:
 * plain numbers for bar and line, percentages after the argument text for pie. Ult.GetDkNgay reads
 * FrmMain.ngayBaoCao on every call and turns a code string from "0" to "13" into a first and last
 * day. The same mapping is repeated inline in UC_BaoCaoCanDoiKeKoan's period handler, so the two
 * copies must be changed together.
 */
using DevExpress.Wpf.Charts;
using DalnoLio;
using SmLib4;
using SmLib4.Context;
using System;
using System.Windows.Media;

namespace CytaVel.Dothi
{
    class ChartBuilder
    {
        #region Bar
        internal class Bar
        {
            /// <summary>
            /// Returns the base Series type so callers can add bar, line and pie results to a chart
            /// the same way. Each call creates its own label and options objects, so no two series
            /// share them.
            /// </summary>
            internal static Series GetSeries(string name, SolidColorBrush color)
            {
                var lbl = new SeriesLabel()
                {
                    Visible = true,
                    ResolveOverlappingMode = ResolveOverlappingMode.Default
                };

                // Side-by-side bars place several series next to each other for each argument, and
                // BarWidth 0.2 keeps each bar narrow. Precision 0 rounds label values to whole
                // numbers.
                var result = new BarSideBySideSeries2D()
                {
                    Name = name,
                    BarWidth = 0.2,
                    Label = lbl,
                    Brush = color,
                    PointOptions = new PointOptions() { PointView = PointView.Values, ValueNumericOptions = new NumericOptions() { Format = NumericFormat.Number, Precision = 0 } }
                };
                return result;
            }
        }
        #endregion

        #region Line
        internal class Line
        {
            internal static Series GetSeries(string name, SolidColorBrush color)
            {
                var lbl = new SeriesLabel()
                {
                    Visible = true,
                    ResolveOverlappingMode = ResolveOverlappingMode.Default
                };

                // Uses the same label and number settings as the bar series, but has no BarWidth.
                var result = new LineSeries2D()
                {
                    Name = name,
                    Label = lbl,
                    Brush = color,
                    PointOptions = new PointOptions() { PointView = PointView.Values, ValueNumericOptions = new NumericOptions() { Format = NumericFormat.Number, Precision = 0 } }
                };
                return result;
            }
        }
        #endregion

        #region Pie
        internal class Pie
        {
            internal static Series GetSeries(string name)
            {
                var lbl = new SeriesLabel()
                {
                    Visible = true,
                    ResolveOverlappingMode = ResolveOverlappingMode.Default
                };

                // HoleRadiusPercent 0 draws a full pie rather than a ring. The pattern prints the
                // argument before the value, and the percent format with Precision 0 shows whole
                // percentages.
                var result = new PieSeries2D()
                {
                    Name = name,
                    Label = lbl,
                    HoleRadiusPercent = 0,
                    PointOptions = new PointOptions()
                    {
                        Pattern = "{A}: {V}",
                        PointView = PointView.Values,
                        ValueNumericOptions = new NumericOptions()
                        {
                            Format = NumericFormat.Percent,
                            Precision = 0
                        }
                    }
                };
                return result;
            }
        }
        #endregion

        #region Ult
        internal class Ult
        {
            /// <summary>
            /// TuNgay is the first day of the period and DenNgay the last. A code outside "0" to
            /// "13", or null, matches no case, so both stay default(DateTime), which is
            /// DateTime.MinValue.
            /// </summary>
            internal static (DateTime TuNgay, DateTime DenNgay) GetDkNgay(string nhom)
            {
                DateTime TuNgay = new DateTime();
                DateTime DenNgay = new DateTime();
                // Every range is measured from the shared report date, not the system clock, so
                // changing FrmMain.ngayBaoCao shifts all results.
                DateTime CurrentDate = FrmMain.ngayBaoCao;
                switch (nhom)
                {
                    case "0":
                        TuNgay = DenNgay = CurrentDate; //Ngay
                        break;
                    case "1":
                        DenNgay = TuNgay = CurrentDate.AddDays(-1); //Hom truoc
                        break;
                    case "2":
                        DenNgay = CurrentDate; //Tuan nay
                        // DayOfWeek counts Sunday as 0, so weeks here run Monday to Sunday. On a
                        // Wednesday (3) the offset 1 - 3 = -2 reaches Monday. On a Sunday, 1 - 0
                        // would land on the next day, so Sunday takes the explicit -6.
                        if (CurrentDate.DayOfWeek == DayOfWeek.Sunday)
                            TuNgay = DenNgay.AddDays(-6);
                        else
                            TuNgay = DenNgay.AddDays(1 - (int)(CurrentDate.DayOfWeek));//Tuần này
                        // DenNgay is overwritten here, so the week always ends on the Sunday six
                        // days after TuNgay, even when the report date falls earlier in the week.
                        DenNgay = TuNgay.AddDays(6);
                        break;
                    case "3":
                        DenNgay = CurrentDate; //Tuan trước
                        // Steps the same Monday back a further 7 days: on a Wednesday, 1 - 3 - 7 =
                        // -9 gives the previous week's Monday, and on a Sunday, -6 - 7 = -13.
                        if (CurrentDate.DayOfWeek == DayOfWeek.Sunday)
                            TuNgay = DenNgay.AddDays(-13);
                        else
                            TuNgay = DenNgay.AddDays(1 - (int)(CurrentDate.DayOfWeek) - 7);//Tuần trước
                        DenNgay = TuNgay.AddDays(6);
                        break;
                    case "4":
                        // The first of the month plus one month, minus one day, gives the month's
                        // last day whatever its length, such as 28 or 29 for February.
                        TuNgay = new DateTime(CurrentDate.Year, CurrentDate.Month, 1);
                        DenNgay = TuNgay.AddMonths(1).AddDays(-1); //Thang nay
                        break;
                    case "5":
                        // When the report date is in January, AddMonths(-1) rolls back into
                        // December of the previous year.
                        TuNgay = new DateTime(CurrentDate.Year, CurrentDate.Month, 1).AddMonths(-1);
                        DenNgay = TuNgay.AddMonths(1).AddDays(-1); //thang truoc
                        break;
                    case "6":
                        TuNgay = new DateTime(CurrentDate.Year, 1, 1);
                        // Quarter codes "6" to "9" are tied to the report date's year whatever its
                        // month. Adding three months to the quarter start and taking one day off
                        // ends the range on the last day of the quarter's third month.
                        DenNgay = TuNgay.AddMonths(3).AddDays(-1); //Quy I
                        break;
                    case "7":
                        TuNgay = new DateTime(CurrentDate.Year, 4, 1);
                        DenNgay = TuNgay.AddMonths(3).AddDays(-1); //Quy II
                        break;
                    case "8":
                        TuNgay = new DateTime(CurrentDate.Year, 7, 1);
                        DenNgay = TuNgay.AddMonths(3).AddDays(-1); //Quy III
                        break;
                    case "9":
                        TuNgay = new DateTime(CurrentDate.Year, 10, 1);
                        DenNgay = TuNgay.AddMonths(3).AddDays(-1); //Quy IV
                        break;
                    case "10":
                        TuNgay = new DateTime(CurrentDate.Year, 1, 1);
                        // The first half-year runs from January to the last day of June. Code "11"
                        // sets July through the end of the year directly.
                        DenNgay = TuNgay.AddMonths(6).AddDays(-1); //Sau thang dau nam
                        break;
                    case "11":
                        TuNgay = new DateTime(CurrentDate.Year, 7, 1);
                        DenNgay = new DateTime(CurrentDate.Year, 12, 31); //Sau thang cuoi nam
                        break;
                    case "12":
                        TuNgay = new DateTime(CurrentDate.Year, 1, 1);
                        DenNgay = new DateTime(CurrentDate.Year, 12, 31); //Nam nay
                        break;
                    case "13":
                        // Both ends are fixed days of the previous calendar year, so leap years
                        // need no special handling.
                        TuNgay = new DateTime(CurrentDate.Year - 1, 1, 1);
                        DenNgay = new DateTime(CurrentDate.Year - 1, 12, 31); //Nam truoc
                        break;
                }

                return (TuNgay, DenNgay);
            }
        }
        #endregion
    }
}

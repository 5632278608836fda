/*
 * Builds preset DevExpress chart series (side-by-side bars, lines and pies) with visible labels
 * and zero-decimal value formatting. It also turns a period code into a start and end date based
 * on DkLoc.Ngay_bc. The nested classes hold no state. Callers take the returned Series and set its
 * data members and data source themselves. GetDkNgay reads the shared DkLoc.Ngay_bc on every call,
 * so its result follows whatever date is current there.
 */
using DevExpress.Xpf.Charts;
using DevExpress.Xpf.Core;
using System;
using System.Windows.Media;

namespace FenveDor.Dothi
{
    internal class ChartBuilder
    {
        public ChartBuilder() { }
        internal class Bar
        {
            /// <summary>
            /// Makes the label visible through SetVisible and sets the bar width to 0.2 with the
            /// given brush.
            /// </summary>
            internal static Series GetSeries(string name, SolidColorBrush color)
            {
                SeriesLabel label = new() { ResolveOverlappingMode = ResolveOverlappingMode.Default };
                label.SetVisible(true);
                BarSideBySideSeries2D series = new() { Name = name, BarWidth = 0.2, Label = label, Brush = color };
                // Precision 0 drops decimals in point labels. Callers reuse this
                // ValueNumericOptions for the Y axis so that the axis and the labels format
                // numbers the same way.
                series.PointOptions = new PointOptions() { PointView = PointView.Values, ValueNumericOptions = new NumericOptions() { Format = NumericFormat.Number, Precision = 0 } };
                return series;
            }
        }

        internal class Line
        {
            internal static Series GetSeries(string name, SolidColorBrush color)
            {
                SeriesLabel label = new() { Visible = true, ResolveOverlappingMode = ResolveOverlappingMode.Default };
                LineSeries2D series = new() { Name = name, Label = label, Brush = color };
                series.PointOptions = new PointOptions() { PointView = PointView.Values, ValueNumericOptions = new NumericOptions() { Format = NumericFormat.Number, Precision = 0 } };
                return series;
            }
        }

        internal class Pie
        {
            /// <summary>
            /// Takes no brush, so slice colours come from the chart. HoleRadiusPercent 0 draws a
            /// full pie rather than a ring.
            /// </summary>
            internal static Series GetSeries(string name)
            {
                SeriesLabel label = new() { Visible = true, ResolveOverlappingMode = ResolveOverlappingMode.Default };
                PieSeries2D series = new() { Name = name, Label = label, HoleRadiusPercent = 0 };
                // Each label shows the argument followed by the value, using the Percent numeric
                // format with zero decimals.
                series.PointOptions = new PointOptions() { Pattern = "{A}: {V}", PointView = PointView.Values, ValueNumericOptions = new NumericOptions() { Format = NumericFormat.Percent, Precision = 0 } };
                return series;
            }
        }

        internal class Ult
        {
            /// <summary>
            /// Maps codes "0" to "13" to a (start, end) pair. Any other code returns two default
            /// DateTime values (DateTime.MinValue).
            /// </summary>
            internal static (DateTime ngayCtu, DateTime ngayCtu2) GetDkNgay(string nhom)
            {
                DateTime tu_ngay = new(), den_ngay = new();
                DateTime ngay_ctu = DkLoc.Ngay_bc;

                switch (nhom)
                {
                    case "0":
                        tu_ngay = ngay_ctu;
                        den_ngay = ngay_ctu;
                        break;
                    // "0" gives the report date alone. "1" gives the day before it as both start
                    // and end.
                    case "1":
                        den_ngay = tu_ngay = ngay_ctu.AddDays(-1);
                        break;
                    // Gives the Monday-to-Sunday week that contains the date. For a Wednesday
                    // (DayOfWeek 3), the start is 1 - 3 = -2 days back (Monday) and the end is
                    // that Monday + 6 (Sunday). Sunday (0) is treated as the last day of the week,
                    // so the start goes back 6 days.
                    case "2":
                        den_ngay = ngay_ctu;
                        if (ngay_ctu.DayOfWeek == 0) tu_ngay = den_ngay.AddDays(-6); else tu_ngay = den_ngay.AddDays(1 - (int)(ngay_ctu.DayOfWeek));
                        den_ngay = tu_ngay.AddDays(6);
                        break;
                    // Gives the week before the one from code "2": the same start shifted back 7
                    // more days. For Sunday, that means 13 days back.
                    case "3":
                        den_ngay = ngay_ctu;
                        if (ngay_ctu.DayOfWeek == 0) tu_ngay = den_ngay.AddDays(-13); else tu_ngay = den_ngay.AddDays(1 - (int)(ngay_ctu.DayOfWeek) - 7);
                        den_ngay = tu_ngay.AddDays(6);
                        break;
                    // Gives the whole current month. Ending one day before the first of the next
                    // month handles months of 28 to 31 days.
                    case "4":
                        tu_ngay = new DateTime(ngay_ctu.Year, ngay_ctu.Month, 1);
                        den_ngay = tu_ngay.AddMonths(1).AddDays(-1);
                        break;
                    case "5":
                        // Gives the previous month. For January, AddMonths(-1) moves to December
                        // of the prior year.
                        tu_ngay = new DateTime(ngay_ctu.Year, ngay_ctu.Month, 1).AddMonths(-1);
                        den_ngay = tu_ngay.AddMonths(1).AddDays(-1);
                        break;
                    // Codes "6" to "9" give quarters one to four of the report date's year,
                    // whichever quarter the date itself falls in.
                    case "6":
                        tu_ngay = new DateTime(ngay_ctu.Year, 1, 1);
                        den_ngay = tu_ngay.AddMonths(3).AddDays(-1);
                        break;
                    case "7":
                        tu_ngay = new DateTime(ngay_ctu.Year, 4, 1);
                        den_ngay = tu_ngay.AddMonths(3).AddDays(-1);
                        break;
                    case "8":
                        tu_ngay = new DateTime(ngay_ctu.Year, 7, 1);
                        den_ngay = tu_ngay.AddMonths(3).AddDays(-1);
                        break;
                    case "9":
                        tu_ngay = new DateTime(ngay_ctu.Year, 10, 1);
                        den_ngay = tu_ngay.AddMonths(3).AddDays(-1);
                        break;
                    // Codes "10" and "11" give the first and second half of the year.
                    case "10":
                        tu_ngay = new DateTime(ngay_ctu.Year, 1, 1);
                        den_ngay = tu_ngay.AddMonths(6).AddDays(-1);
                        break;
                    case "11":
                        tu_ngay = new DateTime(ngay_ctu.Year, 7, 1);
                        den_ngay = new DateTime(ngay_ctu.Year, 12, 31);
                        break;
                    // Code "12" gives the whole current year and "13" the whole previous year.
                    case "12":
                        tu_ngay = new DateTime(ngay_ctu.Year, 1, 1);
                        den_ngay = new DateTime(ngay_ctu.Year, 12, 31);
                        break;
                    case "13":
                        tu_ngay = new DateTime(ngay_ctu.Year - 1, 1, 1);
                        den_ngay = new DateTime(ngay_ctu.Year - 1, 12, 31);
                        break;
                }
                return (tu_ngay, den_ngay);
            }
        }
    }
}

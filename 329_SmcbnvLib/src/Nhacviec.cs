/*
 * Wraps one periodic-task setting whose packed Text holds "flag;start day;day count", loaded from
 * a row's content column or from a name and string. IsNotify turns these values into a date window
 * in the current month. For GTTHANG, GTQUY and TNDN the window is anchored on a name-specific
 * deadline. The item is shown only while today falls inside the window and the row's can_view
 * reads "OK". The display text is fixed at construction from a language-specific column.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Controls;
using DalnoLio;
using LorlaNor;


namespace SmcbnvLib
{
    public sealed class Nhacviec : ICbnv
    {
        #region Properties
        private DataRow Row { get; set; }

        public string Name { get; set; }

        public bool IsCheck { get; set; }

        public int TuNgay { get; set; }

        public int SoNgay { get; set; }

        private bool IsCanView => this["can_view"] == "OK";

        #endregion

        #region constructors
        private Nhacviec() { }

        public Nhacviec(string name, string data)
        {
            Name = name;
            Text = data;
        }

        public Nhacviec(DataRow r)
        {
            Row = r;
            Name = this["name"];
            Text = this["content"];
            // StartupBase.IsVie chooses between notify_text and notify_text2. This is the only
            // place the display text is set, so objects built from a name and data have none.
            NotifyDisplayText = NotifyHelper.GetText(this.Name, this[StartupBase.IsVie ? "notify_text" : "notify_text2"]);
        }
        #endregion

        #region Helper

        public string this[string key] => GetValue(key);

        private string GetValue(string key)
        {
            try
            {
                return Row[key].ToString().Trim();
            }
            catch (Exception)
            {
            }
            return "";
        }
        #endregion

        #region ICbnv

        public string Text 
        {
            get
            {
                // For example, IsCheck true, TuNgay 5 and SoNgay 3 pack to "1;5;3", while an
                // unnamed object packs to "".
                if (string.IsNullOrEmpty(Name)) return "";
                List<string> lst = new List<string>();
                lst.Add(this.IsCheck ? "1" : "0");
                lst.Add(this.TuNgay.ToString());
                lst.Add(this.SoNgay.ToString());
                return string.Join(";", lst);
            }
            set
            {
                if (value == null) return;
                string[] a = value.Split(';');
                // Fewer than three parts leaves all properties unchanged, and each number that
                // fails to parse keeps its previous value.
                if (a.Length < 3) return;
                IsCheck = a[0] == "1";

                int n = 0;
                if (Int32.TryParse(a[1], out n)) TuNgay = n;

                if (Int32.TryParse(a[2], out n)) SoNgay = n;
            }
        }

        public string NotifyDisplayText { get; private set; }

        public bool IsNotify
        {
            get
            {
                if (!this.IsCheck) return false;
                if (SoNgay < 1) return false;
                try
                {
                    DateTime today = DateTime.Today;

                    // TuNgay must be a valid day of the current month even for the named cases
                    // below, because the default window is built from it first. Otherwise nothing
                    // is shown.
                    if (TuNgay < 1 || TuNgay > DateTime.DaysInMonth(today.Year, today.Month)) return false;

                    // Trường hợp thường 
                    DateTime notify = new DateTime(today.Year, today.Month, TuNgay);
                    // In the default window, TuNgay 5 and SoNgay 3 show the item from the 5th up
                    // to, but not including, the 8th.
                    DateTime hideNotify = notify.AddDays(SoNgay);

                    switch (Name)
                    {
                        case "GTTHANG":
                            // Hạn bc tháng lần cuối = 20 của tháng
                            DateTime last = new DateTime(today.Year, today.Month, 20);
                            // The window counts back TuNgay days from the 20th and adds one.
                            // TuNgay 5 gives the 15th, so the item shows from the 16th and, with
                            // SoNgay 3, stops before the 19th.
                            DateTime firstDate = last.AddDays(-TuNgay);

                            notify = firstDate.AddDays(1);
                            hideNotify = notify.AddDays(SoNgay);
                            break;

                        case "GTQUY":
                            // This uses the same count-back, anchored on the date
                            // NotifyHelper.GetHanBCQuy returns for today.
                            DateTime firstQuarter = NotifyHelper.GetHanBCQuy(today);
                            firstDate = firstQuarter.AddDays(-TuNgay);

                            notify = firstDate.AddDays(1);
                            hideNotify = notify.AddDays(SoNgay);
                            break;

                        case "TNDN":
                            firstDate = NgayTC.GetStartDate(today);

                            // The anchor is three months after the start date, less one day. A
                            // start on the 1st of a month gives the last day of the third month,
                            // and the window opens TuNgay - 1 days before it.
                            firstDate = firstDate.AddMonths(3);
                            DateTime lastMonth = firstDate.AddDays(-1);
                            firstDate = lastMonth.AddDays(-TuNgay);

                            notify = firstDate.AddDays(1);
                            hideNotify = notify.AddDays(SoNgay);
                            break;
                    }
                    if (Notify.IsDebug)
                        Notify.WriteLog($"\n{Name} - {NotifyDisplayText}: {notify:dd-MM-yyyy} - {hideNotify:dd-MM-yyyy}");

                    // The start is inclusive and the end exclusive. Any exception, such as a date
                    // out of range, falls to the catch and hides the item.
                    if (notify > today || today >= hideNotify)
                        return false;

                    return this.IsCanView;
                }
                catch(Exception)
                {
                }
                return false;
            }
        }
       
        public void OnClick(object sender, EventArgs e)
        {
            NotifyHelper.CallMenu(this);
        }
        #endregion

        #region Static
        public static int[] GetList(int start, int end)
        {
            List<int> lst = new List<int>();
            // The range is inclusive, so GetList(1, 3) gives [1, 2, 3], and a start greater than
            // the end gives an empty array.
            for(int i = start; i <= end; i++)
                lst.Add(i);

            return lst.ToArray();
        }
        #endregion
    }
}

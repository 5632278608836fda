/*
 * Wraps one warning setting, built either from a name plus a packed settings string or from a
 * database row whose name and content columns go through the same parsing. Text packs the check
 * flag, day count and Dstk into "flag;days;Dstk" and unpacks them, so a setting travels as one
 * string. IsNotify requires both the flag and the row's can_view value. NotifyDisplayText is
 * filled in later by the loader in Notify that fetches the counts.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using DalnoLio;
using SmDefine;
using LorlaNor;


namespace SmcbnvLib
{
    public sealed class Canhbao : ICbnv
    {
        #region Properties
        private DataRow Row { get; set; }

        public string Name { get; set; }

        public bool IsCheck { get; set; }

        public string Dstk { get; set; }

        public int SoNgay { get; set; }

        /// <summary>
        /// Without a row the lookup yields an empty string, so objects built from a name and data
        /// are never viewable.
        /// </summary>
        private bool IsCanView => this["can_view"] == "OK";
        #endregion

        #region constructors

        private Canhbao() { }

        public Canhbao(string name, string data)
        {
            Name = name;
            Text = data;
        }

        public Canhbao(DataRow r)
        {
            Row = r;
            Name = this["name"];
            Text = this["content"];
        }
        #endregion
        
        #region Helper

        internal Canhbao Copy()
        {
            // A row-backed copy re-reads name and content from the row instead of copying the
            // current properties, and its NotifyDisplayText starts unset.
            return Row == null ? (new Canhbao( Name, Text) ) : new Canhbao(Row);
        }

        public string this[string key] => GetValue(key);

        private string GetValue(string key)
        {
            try
            {
                // A null Row, a missing column or any other failure falls through to an empty
                // string.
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
                // An unnamed object packs to an empty string. For example, IsCheck true, SoNgay 30
                // and Dstk "131" give "1;30;131".
                if (string.IsNullOrEmpty(Name)) return "";
                List<string> lst = new List<string>();
                lst.Add(this.IsCheck ? "1" : "0");
                lst.Add(this.SoNgay.ToString());
                lst.Add(this.Dstk);
                return string.Join(";", lst);
            }
            set
            {
                if (value == null) return;
                string[] a = value.Split(';');
                // Null or fewer than three parts leaves every property as it was. A day count that
                // fails to parse keeps the old SoNgay, and any parts after the third are ignored.
                if (a.Length < 3) return;
                IsCheck = a[0] == "1";

                int n = 0;
                if (Int32.TryParse(a[1], out n)) SoNgay = n;

                Dstk = a[2];
            }
        }

        public bool IsNotify
        {
            get
            {
                if (!this.IsCheck) return false;
                return this.IsCanView;
            }
        }

        public string NotifyDisplayText { get; internal set; }

        public void OnClick(object sender, EventArgs e)
        {
            NotifyHelper.CallMenu(this);
        }
        #endregion
    }
}

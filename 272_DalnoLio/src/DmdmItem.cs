/*
 * Decides, for one AutoCompleteTextBox, which lookup buttons (F2, F3, F4, Ctrl+F4) are enabled,
 * based on the ListId row's f2, f3, f4 and ctrl_f4 columns. Each answer is cached as -1 (unknown),
 * 0 or 1 until a different ListId row is assigned. A button is enabled when the first
 * ';'-separated entry of its column, upper-cased and cut at its last '.', differs from the
 * namespace prefix of the owner's ParentControl.
 */
using Infragistics.Windows.Editors;
using System;
using System.Windows;

namespace DalnoLio
{
    internal class DmdmItem
    {
        AutoCompleteTextBox txt = null;
        private System.Data.DataRow _listid = null;
        private int _canF2 = -1;
        private int _canF3 = -1;
        private int _canF4 = -1;
        private int _canCtrlF4 = -1;
        private string _namespace = "";
        public DmdmItem(AutoCompleteTextBox owner)
        {
            this.txt = owner;
        }
        private string NameSpace
        {
            get
            {
                // The text of ParentControl before its first '.', upper-cased, so "Sales.Forms.Order" gives
                // "SALES". The text must contain a '.'. The value stays empty, and is retried,
                // while there is no ParentControl.
                if (_namespace == "" && txt.ParentControl != null) _namespace = txt.ParentControl.ToString().Substring(0, txt.ParentControl.ToString().IndexOf('.')).ToUpper();
                return _namespace;
            }
        }

        internal System.Data.DataRow ListId
        {
            get
            {
                return _listid;
            }
            set
            {
                // The comparison is by reference, so assigning the same row keeps the caches; a
                // new row clears all of them, and the namespace too.
                if (this._listid == value) return;
                _listid = value;
                _canF2 = -1;
                _canF3 = -1;
                _canF4 = -1;
                _canCtrlF4 = -1;
                _namespace = "";
            }
        }

        /// <summary>
        /// Reading each Can* property here fills its cache. The field button is only ever hidden
        /// here, never shown again.
        /// </summary>
        internal void SetEnableButton()
        {
            txt.btnSearchXem.IsEnabled = CanF2;
            txt.btnSearchThem.IsEnabled = CanF4;
            txt.btnSearchCopy.IsEnabled = CanCtrlF4;
            txt.btnSearchSua.IsEnabled = CanF3;
            if (!txt.AllowSetting) txt.btnSearchField.Visibility = Visibility.Hidden;
            if (Sys.Option.M_QL_LOT_CK == "1") txt.btnSearchCalLot.Width = 150;
            txt.EditLanguage();
        }
        internal bool CanF2
        {
            get
            {
                // While ListId is null nothing is computed, and an unknown (-1) answer reads as
                // false.
                if (this._canF2 != -1 || ListId == null) return this._canF2 == 1;
                // The cache is set to 0 before the checks, so if the Substring below throws, later
                // reads return false.
                this._canF2 = 0;
                if (ListId["f2"]!=DBNull.Value)
                {
                    if (!string.IsNullOrEmpty(ListId["f2"].ToString().Trim()))
                    {
                        
                        // For "Sales.Forms.Order;x", the part up to the last '.' is "SALES.FORMS",
                        // which differs from "SALES" and enables F2; "Sales.Order" gives "SALES"
                        // and disables it. An entry without '.' makes Substring throw.
                        if (ListId["f2"].ToString().Trim().Split(';')[0].ToUpper().Substring(0, ListId["f2"].ToString().Trim().Split(';')[0].ToUpper().LastIndexOf('.')) != NameSpace)
                            this._canF2 = 1;
                    }
                }
                return this._canF2 == 1;
            }
        }

        internal bool CanF3
        {
            get
            {
                // Same rule as CanF2, applied to column f3.
                if (this._canF3 != -1 || ListId == null) return this._canF3 == 1;
                this._canF3 = 0;
                if (ListId["f3"] != DBNull.Value)
                {
                    if (!string.IsNullOrEmpty(ListId["f3"].ToString().Trim()))
                    {
                        if (ListId["f3"].ToString().Trim().Split(';')[0].ToUpper().Substring(0, ListId["f3"].ToString().Trim().Split(';')[0].ToUpper().LastIndexOf('.')) != NameSpace)
                            this._canF3 = 1;
                    }
                }
                return this._canF3 == 1;
            }
        }
        internal bool CanF4
        {
            get
            {
                // Same rule as CanF2, applied to column f4.
                if (this._canF4 != -1 || ListId == null) return this._canF4 == 1;
                this._canF4 = 0;
                if (ListId["f4"] != DBNull.Value)
                {
                    if (!string.IsNullOrEmpty(ListId["f4"].ToString().Trim()))
                    {
                        if (ListId["f4"].ToString().Trim().Split(';')[0].ToUpper().Substring(0, ListId["f4"].ToString().Trim().Split(';')[0].ToUpper().LastIndexOf('.')) != NameSpace)
                            this._canF4 = 1;
                    }
                }
                return this._canF4 == 1;
            }
        }
        internal bool CanCtrlF4
        {
            get
            {
                // Same rule as CanF2, applied to column ctrl_f4.
                if (this._canCtrlF4 != -1 || ListId == null) return this._canCtrlF4 == 1;
                this._canCtrlF4 = 0;
                if (ListId["ctrl_f4"] != DBNull.Value)
                {
                    if (!string.IsNullOrEmpty(ListId["ctrl_f4"].ToString().Trim()))
                    {
                        if (ListId["ctrl_f4"].ToString().Trim().Split(';')[0].ToUpper().Substring(0, ListId["ctrl_f4"].ToString().Trim().Split(';')[0].ToUpper().LastIndexOf('.')) != NameSpace)
                            this._canCtrlF4 = 1;
                    }
                }
                return this._canCtrlF4 == 1;
            }
        }

    }
}

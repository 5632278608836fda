/*
 * A tax-code picker window. On load it reads every dmthue row with an unchecked is_check column
 * and ticks the rows whose ma_thue appears in the comma-separated strMatc it was given. It then
 * hides the name column that does not match the language and binds the grid. Ctrl+A, Ctrl+U and
 * Space check all rows, clear all rows, or toggle the active row. On close, strMatc is rebuilt
 * from the ticked rows, while isOk tells the caller whether the OK button closed the window.
 */
#region

using System;
using System.Data;
using System.Data.SqlClient;
using System.Windows;
using System.Windows.Input;
using Infragistics.Windows.DataPresenter;
using JalroTra;
using LorlaNor;

#endregion

namespace Glthuebk3TT28
{
    public partial class FrmMATCTHUE
    {
        /// <summary>
        /// Carries the caller's code list in, and after the window closes carries the ticked codes
        /// back out.
        /// </summary>
        public string strMatc = string.Empty;
        /// <summary>
        /// Becomes true only in the OK handler, so closing the window any other way leaves it
        /// false.
        /// </summary>
        public bool isOk = false;
        private DataTable dtDMTCTHUE;

        public FrmMATCTHUE()
        {
            InitializeComponent();
        }

        public FrmMATCTHUE(string txtMatc)
        {
            InitializeComponent();
            SysFunc.LoadIcon(this);
            strMatc = txtMatc;
        }

        private void FormDMMATC_Loaded(object sender, RoutedEventArgs e)
        {
            var Cmd = new SqlCommand();
            Cmd.CommandText = "Select Cast(0 as bit) is_check, ma_thue, ten_thue, ten_thue2 From dmthue order by ma_thue";
            dtDMTCTHUE = Sql.ExcuteReader(Cmd).Tables[0];

            // Both sides are trimmed before comparing, so "10, KT" ticks the rows whose codes are
            // "10" and "KT". An empty strMatc yields one empty entry, which matches only a code
            // that trims to empty.
            var arrMaTC = strMatc.Split(',');
            for (var ix = 0; ix < arrMaTC.Length; ix++)
            {
                for (var ixx = 0; ixx < dtDMTCTHUE.Rows.Count; ixx++)
                {
                    if (dtDMTCTHUE.Rows[ixx]["ma_thue"].ToString().Trim().Equals(arrMaTC[ix].Trim().ToString()))
                    {
                        // Ticks are always read back by comparing the value's ToString() with
                        // "True", in this file's closing and key handlers.
                        dtDMTCTHUE.Rows[ixx]["is_check"] = "True";
                    }
                }
            }
            // With language "V" only ten_thue stays visible. Any other value shows ten_thue2 and
            // switches the title to English.
            if (StartupBase.M_LAN == "V")
            {
                GrdMaTCThue.FieldLayouts[0].Fields["ten_thue2"].Visibility = Visibility.Collapsed;
                GrdMaTCThue.FieldLayouts[0].Fields["ten_thue2"].Width = new FieldLength(0);
            }
            else
            {
                GrdMaTCThue.FieldLayouts[0].Fields["ten_thue"].Visibility = Visibility.Collapsed;
                GrdMaTCThue.FieldLayouts[0].Fields["ten_thue"].Width = new FieldLength(0);
                // Thiết lập title bar
                Title = "Tax rate list";
            }
            // Binding happens after the ticks are set, so the grid opens showing the incoming
            // selection.
            GrdMaTCThue.DataSource = dtDMTCTHUE.DefaultView;
        }

        private void FormDMMATC_Closed(object sender, EventArgs e)
        {
            // This runs on every close, including closing without OK, so strMatc is always
            // replaced. Each code gets a ", " prefix, and the first two characters are cut
            // afterwards. For example, ticked "10" and "KT" build ", 10, KT", which becomes "10,
            // KT". With nothing ticked the result is "".
            strMatc = "";
            for (var iy = 0; iy < dtDMTCTHUE.DefaultView.Count; iy++)
            {
                if (dtDMTCTHUE.DefaultView[iy]["is_check"].ToString().Trim().Equals("True"))
                {
                    strMatc += ", ";
                    strMatc += dtDMTCTHUE.DefaultView[iy]["ma_thue"].ToString().Trim();
                }
            }
            if (strMatc.Length > 2)
            {
                strMatc = strMatc.Substring(2, strMatc.Length - 2);
            }
        }

        private void FormDMMATC_PreviewKeyUp(object sender, KeyEventArgs e)
        {
        }

        private void FormDMMATC_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Ctrl+A ticks every row and Ctrl+U clears every row. Each key is tested separately,
            // so only the matching branch acts.
            if (Keyboard.Modifiers == ModifierKeys.Control && e.Key == Key.A)
            {
                for (var iz = 0; iz < dtDMTCTHUE.DefaultView.Count; iz++)
                {
                    dtDMTCTHUE.Rows[iz]["is_check"] = "True";
                }
            }
            if (Keyboard.Modifiers == ModifierKeys.Control && e.Key == Key.U)
            {
                for (var iz = 0; iz < dtDMTCTHUE.DefaultView.Count; iz++)
                {
                    dtDMTCTHUE.Rows[iz]["is_check"] = "False";
                }
            }
            if (e.Key == Key.Space)
            {
                // The record's bound row is toggled, so the toggle hits the shown row whatever
                // order the grid uses.
                var record = GrdMaTCThue.ActiveRecord as DataRecord;
                if (record != null)
                {
                    var drCurrent = ((DataRowView)record.DataItem).Row;
                    if (drCurrent["is_check"].ToString().Trim().Equals("True"))
                    {
                        drCurrent["is_check"] = "False";
                    }
                    else
                    {
                        drCurrent["is_check"] = "True";
                    }
                }
            }
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            isOk = true;
            Close();
        }
    }
}

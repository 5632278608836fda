/*
 * A checklist dialog over the dmms template table. On load it reads every row with an is_check
 * flag set to false, ticks rows whose mau_so_tt119 code matches a character of the incoming
 * strMatc, and shows the name column for the current language. Ctrl+A ticks every row, Ctrl+U
 * clears every row, and Space toggles the active row. On close, strMatc is rebuilt as a
 * comma-separated list of the ticked codes, ready to be read back from the form.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Windows;
using System.Windows.Input;
using Infragistics.Windows.DataPresenter;
using JalroTra;

namespace Glthuebk4
{
    /// <summary>
    /// Interaction logic for FrmMATCTHUE.xaml
    /// </summary>
    public partial class FrmMATCTHUE : FormList
    {
        #region Biến

        /// <summary>
        /// Holds the incoming selection and, after the form closes, the outgoing list of codes
        /// separated by ", ".
        /// </summary>
        public string strMatc = string.Empty;
        /// <summary>
        /// The loaded dmms rows; the Closed and key handlers use it, so it must be filled by the
        /// Loaded handler first.
        /// </summary>
        DataTable dtDMTCTHUE;
        #endregion

        #region Constructor

        public FrmMATCTHUE()
        {
            InitializeComponent();
        }

        public FrmMATCTHUE(string txtMatc)
        {
            InitializeComponent();
            LorlaNor.SysFunc.LoadIcon(this);
            strMatc = txtMatc;
        }
        #endregion

        #region Method Events

        private void FormDMMATC_Loaded(object sender, RoutedEventArgs e)
        {
            SqlCommand Sql = new SqlCommand();
            // Cast(0 as bit) adds an is_check column that starts unticked for each row.
            Sql.CommandText = "Select Cast(0 as bit) is_check, ma_ms, mau_so_tt119, ten_mau, ten_mau2 From dmms";
            dtDMTCTHUE = JalroTra.Sql.ExcuteReader(Sql).Tables[0];

            for (int i = 0; i < dtDMTCTHUE.Rows.Count; i++)
            {
                // Each single character of strMatc is compared with the trimmed code, so only
                // one-character codes can match. For example, "1, 3" ticks codes 1 and 3.
                for (int j = 0; j < strMatc.Length; j++)
                {
                    if (dtDMTCTHUE.Rows[i]["mau_so_tt119"].ToString().Trim().Equals(strMatc[j].ToString()))
                    {
                        // The string "True" is stored into the bit column. The Closed handler
                        // later reads that column back by its text.
                        dtDMTCTHUE.Rows[i]["is_check"] = "True";
                    }
                }
            }
            // M_LAN "V" hides ten_mau2 and keeps ten_mau. Any other value hides ten_mau and
            // switches the title to English.
            if (StartupBase.M_LAN == "V")
            {
                GrdMaTCThue.FieldLayouts[0].Fields["ten_mau2"].Visibility = System.Windows.Visibility.Collapsed;
                GrdMaTCThue.FieldLayouts[0].Fields["ten_mau2"].Width = new FieldLength(0);
            }
            else
            {
                GrdMaTCThue.FieldLayouts[0].Fields["ten_mau"].Visibility = System.Windows.Visibility.Collapsed;
                GrdMaTCThue.FieldLayouts[0].Fields["ten_mau"].Width = new FieldLength(0);
                Title = "Tax type list";
            }

            GrdMaTCThue.DataSource = dtDMTCTHUE.DefaultView;
        }

        /// <summary>
        /// Walks DefaultView, so the result follows the grid's view order. Each ticked row adds ",
        /// " and then its code; for example, ticking 1 and 3 gives ", 1, 3", which is trimmed to
        /// "1, 3".
        /// </summary>
        private void FormDMMATC_Closed(object sender, EventArgs e)
        {
            strMatc = "";
            for (int i = 0; i < dtDMTCTHUE.DefaultView.Count; i++)
            {
                if (dtDMTCTHUE.DefaultView[i]["is_check"].ToString().Trim().Equals("True"))
                {
                    strMatc += ", ";
                    strMatc += dtDMTCTHUE.DefaultView[i]["mau_so_tt119"].ToString().Trim();
                }
            }
            // The length check keeps Substring from running when nothing is ticked, which leaves
            // strMatc as an empty string.
            if (strMatc.Length > 2)
            {
                strMatc = strMatc.Substring(2, strMatc.Length - 2);
            }
        }

        private void FormDMMATC_PreviewKeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            
        }

        private void FormDMMATC_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            //Ctrl + a
            if (Keyboard.Modifiers == ModifierKeys.Control && e.Key == Key.A)
            {
                // Works on every row of the table, not just the rows visible in the grid.
                foreach (DataRow drDMTCTHUE in dtDMTCTHUE.Rows)
                {
                    drDMTCTHUE["is_check"] = "True";
                }
            }
            //Ctrl + u
            if (Keyboard.Modifiers == ModifierKeys.Control && e.Key == Key.U)
            {
                foreach (DataRow drDMTCTHUE in dtDMTCTHUE.Rows)
                {
                    drDMTCTHUE["is_check"] = "False";
                }
            }
            //Space
            if (e.Key == Key.Space)
            {
                // Only the active record is toggled; if no data record is active, Space does
                // nothing.
                Infragistics.Windows.DataPresenter.DataRecord _currentDataRecord1 = GrdMaTCThue.ActiveRecord as Infragistics.Windows.DataPresenter.DataRecord;
                if (_currentDataRecord1 != null)
                {
                    // The record's bound row is toggled, so the toggle hits the shown row
                    // whatever order the grid uses.
                    DataRow drCurrent = ((DataRowView)_currentDataRecord1.DataItem).Row;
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
        #endregion
    }
}

/*
 * Multi-select picker for tax codes. The caller passes a comma-separated list of codes, and the
 * form loads every code from dmthue with an unchecked check column, then ticks the ones in that
 * list. The name column shown depends on the language setting. Users toggle ticks in the grid,
 * with Space, or all at once with Ctrl+A and Ctrl+U. When the form closes, the ticked codes are
 * written back into strMatc as a ", "-separated list. isOk is set only by the OK button, so the
 * caller can tell whether to use the result.
 */
using System;
using System.Windows;
using System.Data;
using System.Data.SqlClient;
using System.Windows.Input;

using Infragistics.Windows.DataPresenter;
using JalroTra;
using LorlaNor;

namespace Glthuebk3TT28
{
    /// <summary>
    /// Interaction logic for FrmMATHUE.xaml
    /// </summary>
    public partial class FrmMATCTHUE : FormList
    {
        /// <summary>
        /// Holds the preselected codes on entry and the ticked codes after the form closes.
        /// </summary>
        public string strMatc = string.Empty;
        public bool isOk = false;
        private DataTable dtDMTCTHUE;

        public FrmMATCTHUE()
        {
            InitializeComponent();
        }
        public FrmMATCTHUE(string txtMatc)
        {
            InitializeComponent();
            LorlaNor.SysFunc.LoadIcon(this);
            this.strMatc = txtMatc;
        }
        private void FormDMMATC_Loaded(object sender, RoutedEventArgs e)
        {

            SqlCommand sql = new SqlCommand();
            // The bit cast adds an is_check column that starts false on every row.
            sql.CommandText = "Select Cast(0 as bit) is_check, ma_thue, ten_thue, ten_thue2 From dmthue order by ma_thue";
            dtDMTCTHUE = JalroTra.Sql.ExcuteReader(sql).Tables[0];

            // Each list entry is trimmed, so "A, B" and "A,B" match the same codes. Matching is
            // exact and case-sensitive against the trimmed ma_thue.
            string[] arrayCheckValue = strMatc.Split(',');
            for (Int32 i = 0; i < arrayCheckValue.Length; i++)
            {
                for (Int32 j = 0; j < dtDMTCTHUE.Rows.Count; j++)
                {
                    if (dtDMTCTHUE.Rows[j]["ma_thue"].ToString().Trim().Equals(arrayCheckValue[i].Trim().ToString()))
                    {
                        dtDMTCTHUE.Rows[j]["is_check"] = "True";
                    }
                }
            }

            // With language "V" the second-language name is hidden; otherwise the primary name is
            // hidden and the title is switched to English.
            if (JalroTra.StartupBase.M_LAN == "V")
            {
                GrdMaTCThue.FieldLayouts[0].Fields["ten_thue2"].Visibility = Visibility.Collapsed;
                GrdMaTCThue.FieldLayouts[0].Fields["ten_thue2"].Width = new FieldLength(0);
            }
            else
            {
                GrdMaTCThue.FieldLayouts[0].Fields["ten_thue"].Visibility = Visibility.Collapsed;
                GrdMaTCThue.FieldLayouts[0].Fields["ten_thue"].Width = new FieldLength(0);
                this.Title = "Tax rate list";
            }

            GrdMaTCThue.DataSource = dtDMTCTHUE.DefaultView;
        }
        private void FormDMMATC_Closed(object sender, EventArgs e)
        {
            // Rebuilt in the grid view's current order. For example, ticked codes A and C give ",
            // A, C", and cutting the first two characters leaves "A, C". With nothing ticked the
            // result is an empty string.
            strMatc = "";
            for (int i = 0; i < dtDMTCTHUE.DefaultView.Count; i++)
            {
                if (dtDMTCTHUE.DefaultView[i]["is_check"].ToString().Trim().Equals("True"))
                {
                    strMatc += ", ";
                    strMatc += dtDMTCTHUE.DefaultView[i]["ma_thue"].ToString().Trim();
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
            // Ctrl+A ticks and Ctrl+U unticks rows by position, up to the number of rows in the
            // view.
            if (Keyboard.Modifiers == ModifierKeys.Control && e.Key == Key.A)
            {
                for (int i = 0; i < dtDMTCTHUE.DefaultView.Count; i++)
                {
                    dtDMTCTHUE.Rows[i]["is_check"] = "True";
                }
            }

            if (Keyboard.Modifiers == ModifierKeys.Control && e.Key == Key.U)
            {
                for (int i = 0; i < dtDMTCTHUE.DefaultView.Count; i++)
                {
                    dtDMTCTHUE.Rows[i]["is_check"] = "False";
                }
            }

            // Space flips the tick of the active grid record, if one is active, by editing its
            // underlying DataRow.
            if (e.Key == Key.Space)
            {
                DataRecord oRec = GrdMaTCThue.ActiveRecord as DataRecord;
                if (!(oRec == null))
                {
                    DataRow drCurrent = ((DataRowView)oRec.DataItem).Row;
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
            this.Close();
        }
    }
}

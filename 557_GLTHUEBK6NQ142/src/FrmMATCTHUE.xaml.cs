/*
 * Multi-select picker over the dmms table. On load it reads every row with is_check starting
 * false, checks rows whose mau_so_tt119 matches the incoming strMatc, shows one of two name
 * columns according to StartupBase.M_LAN and binds the grid. Ctrl+A checks all rows, Ctrl+U clears
 * them, and Space toggles the active row. On close, strMatc is rebuilt from the checked rows, and
 * the caller reads it after ShowDialog returns.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Infragistics.Windows.DataPresenter;
using JalroTra;
using System.Data;
using LorlaNor;
using System.Windows.Input;
using System.Data.SqlClient;

namespace GLTHUEBK6NQ142
{
    /// <summary>
    /// Interaction logic for FrmMATCTHUE.xaml
    /// </summary>
    public partial class FrmMATCTHUE : FormList
    {
        /// <summary>
        /// Filled in the Loaded handler and read by the Closed and key handlers. It is null until
        /// the form has loaded.
        /// </summary>
        DataTable dtDMTCTHUE;
        /// <summary>
        /// Carries the pre-selected codes into the form and the chosen codes back out.
        /// </summary>
        public string strMatc = string.Empty;
               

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

        private void FormDMMATC_Loaded(object sender, RoutedEventArgs e)
        {
            SqlCommand cmd = new SqlCommand();
            cmd.CommandText = @"Select Cast(0 as bit) is_check, ma_ms, mau_so_tt119, ten_mau, ten_mau2 From dmms";
            dtDMTCTHUE =  Sql.ExcuteReader(cmd).Tables[0];
             
            for (int i = 0; i < dtDMTCTHUE.Rows.Count; i++)
            {
                // Compares each single character of strMatc with the trimmed code, so only
                // one-character codes can match. For example, "1, 3" checks codes "1" and "3".
                for (int j = 0; j < strMatc.Length; j++)
                {

                    if (dtDMTCTHUE.Rows[i]["mau_so_tt119"].ToString().Trim().Equals(strMatc[j].ToString()))
                    {
                        // is_check is set and compared as the text "True" or "False" throughout
                        // this form.
                        dtDMTCTHUE.Rows[i]["is_check"] = "True";
                    }
                }
            }

            // "V" hides ten_mau2. Any other value hides ten_mau and sets an English title.
            if (StartupBase.M_LAN == "V")
            {
                GrdMaTCThue.FieldLayouts[0].Fields["ten_mau2"].Visibility = System.Windows.Visibility.Collapsed;
                GrdMaTCThue.FieldLayouts[0].Fields["ten_mau2"].Width = new FieldLength(0);
            }
            else
            {
                GrdMaTCThue.FieldLayouts[0].Fields["ten_mau"].Visibility = System.Windows.Visibility.Collapsed;
                GrdMaTCThue.FieldLayouts[0].Fields["ten_mau"].Width = new FieldLength(0);
                this.Title = "Tax type list";                
            }

            GrdMaTCThue.DataSource = dtDMTCTHUE.DefaultView;       
        }

        private void FormDMMATC_Closed(object sender, EventArgs e)
        {
            strMatc = "";
            // Walks DefaultView, so the output follows the grid's current view order.
            for (int i = 0; i < dtDMTCTHUE.DefaultView.Count; i++)
            {
                if (dtDMTCTHUE.DefaultView[i]["is_check"].ToString().Trim().Equals("True"))
                {
                    // Each code gets a ", " prefix, and the first two characters are cut
                    // afterwards. For example, checking 1 and 3 gives ", 1, 3", then "1, 3". With
                    // nothing checked the result stays empty.
                    strMatc += ", ";
                    strMatc += dtDMTCTHUE.DefaultView[i]["mau_so_tt119"].ToString().Trim();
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
            // The modifier test is an exact match, so Ctrl+Shift+A does nothing.
            if (Keyboard.Modifiers == ModifierKeys.Control && e.Key == Key.A)
            {
                foreach (DataRow drv in dtDMTCTHUE.Rows)
                {
                    drv["is_check"] = "True";
                }
            }
            if (Keyboard.Modifiers == ModifierKeys.Control && e.Key == Key.U)
            {
                foreach (DataRow drv in dtDMTCTHUE.Rows)
                {
                    drv["is_check"] = "False";
                }
            }

            if (e.Key == Key.Space)
            {
                // Only toggles when the active record is a DataRecord bound to a DataRowView.
                DataRecord csr = GrdMaTCThue.ActiveRecord as DataRecord;
                if (csr != null)
                {
                    DataRow drCurrent = ((DataRowView)csr.DataItem).Row;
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



    }
}

/*
 * Shows the tax-code list as a checklist grid. Codes passed in as a comma-separated string are
 * ticked on load, and the ticked rows are turned back into such a string when the window closes.
 * Load reads the table with a tick column, ticks the matching codes, hides one of the two name
 * columns by language, then binds the grid. The key handler ticks and unticks rows in that same
 * table. isOk turns true only through the OK handler, so the caller can tell OK from any other way
 * of closing.
 */
using System;
using System.Data;
using System.Media;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Xaml;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Events;
using Infragistics.Windows.Documents.Excel;
using Infragistics.Windows.Editors;
using DalnoLio;
using SmErrorLib;
using Sql = DalnoLio.Sql;
using System.Windows.Threading;

namespace Glthuebk3TT28
{
    public partial class FrmMATCTHUE : FormList
    {
        /// <summary>
        /// Backing table for the grid, filled on load; the key and close handlers use it, so they
        /// need the load to have run first.
        /// </summary>
        DataTable dtDMTCTHUE;
        /// <summary>
        /// Holds the comma-separated codes to tick on load; the close handler overwrites it with
        /// the ticked codes joined by ", ".
        /// </summary>
        public string strMatc = string.Empty;
        /// <summary>
        /// Set to true only by the OK handler, just before closing.
        /// </summary>
        public bool isOk = false;

        public FrmMATCTHUE()
        {
            InitializeComponent();
        }

        public FrmMATCTHUE(string txtMatc)
        {
            InitializeComponent();
            strMatc = txtMatc;
        }

        void FormDMMATC_Loaded(object sender, RoutedEventArgs e)
        {
            // Cau truc bang
            var cmdDMMATC = new System.Data.SqlClient.SqlCommand();
            // The constant bit column gives every row an unticked flag that is not stored in
            // dmthue.
            cmdDMMATC.CommandText = "Select Cast(0 as bit) is_check, ma_thue, ten_thue, ten_thue2 From dmthue order by ma_thue";
            dtDMTCTHUE = Sql.ExcuteReader(cmdDMMATC).Tables[0];
            // Splits on ',' only; the Trim calls below drop the spaces that the close handler puts
            // after each comma.
            string[] filter = strMatc.Split(',');

            for (int i = 0; i < filter.Length; i++)
            {
                for (int j = 0; j < dtDMTCTHUE.Rows.Count; j++)
                {
                    if (dtDMTCTHUE.Rows[j]["ma_thue"].ToString().Trim().Equals(filter[i].Trim().ToString()))
                    {
                        // Each code in the input ticks every row whose trimmed ma_thue equals it;
                        // the other handlers test the flag by comparing its ToString() with
                        // "True".
                        dtDMTCTHUE.Rows[j]["is_check"] = "True";
                    }
                }
            }

            // "V" keeps ten_thue and hides ten_thue2; any other language hides ten_thue and
            // switches the title to English.
            if (StartupBase.M_LAN == "V")
            {
                GrdMaTCThue.FieldLayouts[0].Fields["ten_thue2"].Visibility = System.Windows.Visibility.Collapsed;
                GrdMaTCThue.FieldLayouts[0].Fields["ten_thue2"].Width = new FieldLength(0);
            }
            else
            {
                GrdMaTCThue.FieldLayouts[0].Fields["ten_thue"].Visibility = System.Windows.Visibility.Collapsed;
                GrdMaTCThue.FieldLayouts[0].Fields["ten_thue"].Width = new FieldLength(0);
                Title = "Tax rate list";
            }


            // The grid is bound only after the flags are set, so it shows the input codes already
            // ticked.
            GrdMaTCThue.DataSource = dtDMTCTHUE.DefaultView;
        }

        void FormDMMATC_Closed(object sender, EventArgs e)
        {
            // Rebuilt in view order, not input order: if C and A are ticked and the view lists A
            // before C, the result is "A, C".
            strMatc = "";
            for (int i = 0; i < dtDMTCTHUE.DefaultView.Count; i++)
            {
                if (dtDMTCTHUE.DefaultView[i]["is_check"].ToString().Trim().Equals("True"))
                {
                    strMatc += ", ";
                    strMatc += dtDMTCTHUE.DefaultView[i]["ma_thue"].ToString().Trim();
                }
            }

            // Strips the leading ", ", so ", A, C" becomes "A, C"; if nothing is ticked, strMatc
            // stays empty.
            if (strMatc.Length > 2)
            {
                strMatc = strMatc.Substring(2, strMatc.Length - 2);
            }
        }

        void FormDMMATC_PreviewKeyUp(object sender, KeyEventArgs e)
        {
        }

        void FormDMMATC_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Ctrl+A ticks rows and Ctrl+U unticks them, both by writing the same string flags
            // that Load uses.
            if ((Keyboard.Modifiers == ModifierKeys.Control && e.Key == Key.A))
            {
                for (int i = 0; i < dtDMTCTHUE.DefaultView.Count; i++)
                {
                    dtDMTCTHUE.Rows[i]["is_check"] = "True";
                }
            }

            if ((Keyboard.Modifiers == ModifierKeys.Control && e.Key == Key.U))
            {
                for (int i = 0; i < dtDMTCTHUE.DefaultView.Count; i++)
                {
                    dtDMTCTHUE.Rows[i]["is_check"] = "False";
                }
            }

            // Space toggles the flag of the active record's underlying DataRow.
            if (e.Key == Key.Space)
            {
                var row = GrdMaTCThue.ActiveRecord as DataRecord;

                if (row != null)
                {
                    // DataItem is a DataRowView because the grid is bound to the table's
                    // DefaultView.
                    var drCurrent = ((DataRowView)row.DataItem).Row;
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

        void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            // Set before Close so the caller can read it once ShowDialog returns.
            isOk = true;
            Close();
        }
    }
}

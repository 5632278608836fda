/*
 * Shows the dmms form-code list as a checkable grid and converts between that grid and a
 * comma-separated code string in strMatc. A caller can preselect codes through the second
 * constructor, and Loaded checks the matching rows. Closed rebuilds strMatc from the checked rows
 * for the caller to read back. In between, Ctrl+A, Ctrl+U and Space change the checks; dtDMTCTHUE
 * is filled only in Loaded, so the other handlers rely on Loaded having run.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Windows;
using System.Windows.Input;
using Infragistics.Windows.DataPresenter;
using DalnoLio;

namespace Glthuebk3TT80
{
    public partial class FrmMATCTHUE : FormList
    {
        DataTable dtDMTCTHUE;
        public string strMatc = String.Empty;                        

        public FrmMATCTHUE()
        {
            InitializeComponent();
        }

        public FrmMATCTHUE(string txtMatc) :this()
        {
            strMatc = txtMatc;
        }

        private void FormDMMATC_Loaded(object sender, RoutedEventArgs e)
        {
            var sqlCommand = new SqlCommand
            {
                CommandText =
                    "Select Cast(0 as bit) is_check, ma_ms, mau_so_tt119, ten_mau, ten_mau2 From dmms"
            };
            dtDMTCTHUE = Sql.ExcuteReader(sqlCommand).Tables[0];
            // Each character of strMatc is compared on its own, so only single-character codes can
            // match. For "1, 2" the characters '1', ',', ' ' and '2' are tried, and rows coded "1"
            // or "2" become checked.
            for (int i = 0; i < dtDMTCTHUE.Rows.Count; i++)
            {
                for (int x = 0; x < strMatc.Length; x++)
                {
                    if (dtDMTCTHUE.Rows[i]["mau_so_tt119"].ToString().Trim().Equals(strMatc[x].ToString()))
                    {
                        dtDMTCTHUE.Rows[i]["is_check"] = "True";
                    }
                }
            }

            //mặc định cột pos (tiếng việt) được hiển thị--> đổi sang cột ENG khi ENG
            if (StartupBase.M_LAN == "V")
            {
                GrdMaTCThue.FieldLayouts[0].Fields["ten_mau2"].Visibility = Visibility.Collapsed;
                GrdMaTCThue.FieldLayouts[0].Fields["ten_mau2"].Width =
                    new FieldLength(0);
            }
            else
            {
                GrdMaTCThue.FieldLayouts[0].Fields["ten_mau"].Visibility = Visibility.Collapsed;
                GrdMaTCThue.FieldLayouts[0].Fields["ten_mau"].Width =
                    new FieldLength(0);
                Title = "Tax type list";
            }
            // The grid shows the same DefaultView that Closed walks, so Closed collects the checks
            // made through the grid or the key handlers.
            GrdMaTCThue.DataSource = dtDMTCTHUE.DefaultView;
        }

        private void FormDMMATC_Closed(object sender, EventArgs e)
        {
            strMatc = "";
            // Each checked code is appended after ", ", and the first two characters are then cut
            // off. Checked codes 1 and 2 give ", 1, 2" and then "1, 2"; with nothing checked,
            // strMatc stays empty.
            for (int i = 0; i < dtDMTCTHUE.DefaultView.Count; i++)
            {
                if (dtDMTCTHUE.DefaultView[i]["is_check"].ToString().Trim().Equals("True"))
                {
                    strMatc = strMatc + ", ";
                    strMatc = strMatc + dtDMTCTHUE.DefaultView[i]["mau_so_tt119"].ToString().Trim();
                }
            }
            if ((strMatc.Length > 2))
            {
                strMatc = strMatc.Substring(2, strMatc.Length - 2);
            }
        }

        private void FormDMMATC_PreviewKeyUp(object sender, KeyEventArgs e)
        {

        }

        private void FormDMMATC_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Modifiers must equal Control exactly, so Ctrl+Shift+A does not check all rows.
            if ((Keyboard.Modifiers == ModifierKeys.Control) && (e.Key == Key.A))
            {
                foreach (DataRow row in dtDMTCTHUE.Rows)
                    row["is_check"] = "True";
            }
            if (Keyboard.Modifiers == ModifierKeys.Control && e.Key ==
                Key.U)
            {
                foreach (DataRow row in dtDMTCTHUE.Rows)
                    row["is_check"] = "False";
            }
            if (e.Key == Key.Space)
            {
                // When there is no active record or it is not a DataRecord, the cast gives null
                // and nothing is toggled.
                var dataRecorde = GrdMaTCThue.ActiveRecord as DataRecord;
                if (dataRecorde != null)
                {
                    // The record's underlying row gives the row position in dtDMTCTHUE.Rows.
                    int indexRow = dtDMTCTHUE.Rows.IndexOf(((DataRowView)dataRecorde.DataItem).Row);
                    if (dtDMTCTHUE.Rows[indexRow]["is_check"].ToString().Trim().Equals("True"))
                    {
                        dtDMTCTHUE.Rows[indexRow]["is_check"] = "False";
                    }
                    else
                    {
                        dtDMTCTHUE.Rows[indexRow]["is_check"] = "True";
                    }
                }
            }
        }
    }
}

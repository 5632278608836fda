/*
 * Changes an item's unit of measure and, when option M_2DVT_CK is "1", its second unit, conversion
 * factor and factor type. Init loads the item's dmvt row into oldRow and fills the second-unit
 * fields, or hides them. On OK, CheckValid runs first, then the Change_dvt and Change_hs_dvt_hai
 * procedures write the changes, before and after copies of oldRow go to the change log, and the
 * form closes with IsCancel false. Init must run before OK, since oldRow is set only there.
 */
using System;
using System.Data;
using System.Media;
using System.Windows;
using JalroTra;
using System.Data.SqlClient;

namespace Invt
{
    /// <summary>
    /// Interaction logic for frmChangeTUC.xaml
    /// </summary>
    public partial class frmChangeTUC : Form
    {
        /// <summary>
        /// Bound resource whose Text is filled from the system option of the same name when the
        /// form is built.
        /// </summary>
        private CodeValueBindingObject M_IP_SL;
        /// <summary>
        /// Item row read by Init, with loai_hs_dvt_hai flipped for display; OnOk flips it back
        /// before building the log rows.
        /// </summary>
        private DataRow oldRow;

        public frmChangeTUC()
        {
            InitializeComponent();

            M_IP_SL = (CodeValueBindingObject)this.FindResource("M_IP_SL");
            M_IP_SL.Text = JalroTra.StartupBase.SysObj.GetOption("M_IP_SL").ToString();


            // Shows thousands separators and four decimals, so 1234.5 appears as 1,234.5000; the
            // mask takes its decimal count from the same format string.
            string nformat = "#,0.0000;-#,0.0000";
            string nmask = "{" + String.Format("double:-7.{0}", LorlaNor.SysFunc.GetFormatDecimal(nformat)) + "}";

            txtHs_dvt_hai.Format = nformat;
            txtHs_dvt_hai.Mask = nmask;

        }


        public void Init(string ma_vt, string loai_vt)
        {
            if (JalroTra.Sys.Option.M_2DVT_CK == "1")
            {
                const string cs = "SELECT ma_vt, dvt, dvt_hai, hs_dvt_hai, loai_hs_dvt_hai, ten_vt, ten_vt2,date,time,user_id,user_name FROM dmvt WHERE ma_vt = @ma_vt";
                SqlCommand cmd = new SqlCommand(cs);
                // A null item code is sent as DBNull.
                cmd.Parameters.Add("@ma_vt", SqlDbType.VarChar).Value = (object)ma_vt ?? DBNull.Value;
                DataSet ds = JalroTra.Sql.ExcuteReader(cmd);
                // When no item matches, Init returns here, so oldRow stays null and the hiding and
                // focus steps below are skipped.
                if (ds.Tables[0].Rows.Count == 0)
                    return;

                oldRow = ds.Tables[0].Rows[0];

                // The stored type is shown inverted: null or 1 is displayed as 2, anything else as
                // 1.
                if (oldRow["loai_hs_dvt_hai"] == DBNull.Value || (int)oldRow["loai_hs_dvt_hai"] == 1)
                {
                    oldRow["loai_hs_dvt_hai"] = 2;
                }
                else
                {
                    oldRow["loai_hs_dvt_hai"] = 1;
                }

                String tmp2 = oldRow["dvt_hai"].ToString().Trim();
                txtDvt_cu2.Text = tmp2;
                txtDvt_moi2.Text = tmp2;
                txtHs_dvt_hai.Value = oldRow["hs_dvt_hai"];
                txtloai_hs_dvt_hai.Value = oldRow["loai_hs_dvt_hai"];
            }

            // With the option off, or for item types 71 and 81, grid rows 3 to 6 collapse to zero
            // height and the window shrinks by 100 to close the gap.
            if (JalroTra.Sys.Option.M_2DVT_CK != "1" || loai_vt == "71" || loai_vt == "81")
            {
                tbldvt_cu2.Visibility = Visibility.Collapsed;
                txtDvt_cu2.Visibility = Visibility.Collapsed;

                tbldvt_moi2.Visibility = Visibility.Collapsed;
                txtDvt_moi2.Visibility = Visibility.Collapsed;

                tblhs_dvt_hai.Visibility = Visibility.Collapsed;
                txtHs_dvt_hai.Visibility = Visibility.Collapsed;

                tblloai_hs_dvt_hai.Visibility = Visibility.Collapsed;
                txtloai_hs_dvt_hai.Visibility = Visibility.Collapsed;

                grdLayoutMain.RowDefinitions[3].Height = new GridLength(0);
                grdLayoutMain.RowDefinitions[4].Height = new GridLength(0);
                grdLayoutMain.RowDefinitions[5].Height = new GridLength(0);
                grdLayoutMain.RowDefinitions[6].Height = new GridLength(0);

                this.Height -= 100;
            }

            txtDvt_moi.Focus();
        }

        private void GridOkCancel_OnOk(object sender, RoutedEventArgs e)
        {
            if (!CheckValid())
            {
                return;
            }

            DataRow oldDataRow = null;
            DataRow newDataRow = null;

            if (oldRow != null)
            {
                // toggle
                if (oldRow["loai_hs_dvt_hai"] != DBNull.Value && (int)oldRow["loai_hs_dvt_hai"] == 2)
                {
                    oldRow["loai_hs_dvt_hai"] = 1;
                }
                else
                {
                    oldRow["loai_hs_dvt_hai"] = 2;
                }

                // NewRow gives detached rows, and copying ItemArray into each lets newDataRow be
                // edited without touching oldRow.
                oldDataRow = oldRow.Table.NewRow();
                newDataRow = oldRow.Table.NewRow();

                oldDataRow.ItemArray = oldRow.ItemArray;
                newDataRow.ItemArray = oldRow.ItemArray;
            }

            string tmp;
            string old_dvt = txtDvt_cu.Text.Trim();
            string new_dvt = txtDvt_moi.Text.Trim();
            string old_dvt_hai = txtDvt_cu2.Text.Trim();
            string new_dvt_hai = txtDvt_moi2.Text.Trim();

            // Change_dvt runs only when a unit text changed; if only the first unit changed, both
            // second-unit values are sent as empty strings, for example old "A"/"X" and new
            // "B"/"X" send "", "".
            if (old_dvt != new_dvt || old_dvt_hai != new_dvt_hai)
            {
                if (old_dvt_hai == new_dvt_hai)
                {
                    old_dvt_hai = new_dvt_hai = "";
                }

                //Thay doi dvt
                SqlCommand cmd = new SqlCommand("Exec [dbo].[Change_dvt] @ma_vt, @old_dvt, @new_dvt, @old_dvt_hai, @new_dvt_hai");

                cmd.Parameters.Add("@ma_vt", SqlDbType.VarChar).Value = txtmavt.Text.Trim();
                cmd.Parameters.Add("@old_dvt", SqlDbType.NVarChar).Value = old_dvt;
                cmd.Parameters.Add("@new_dvt", SqlDbType.NVarChar).Value = new_dvt;
                
                cmd.Parameters.Add("@old_dvt_hai", SqlDbType.NVarChar).Value = old_dvt_hai;
                cmd.Parameters.Add("@new_dvt_hai", SqlDbType.NVarChar).Value = new_dvt_hai;


                JalroTra.Sql.ExcuteNonQuery(cmd);

                // Only the unit columns of the log's new row are updated; its factor columns keep
                // the values read in Init.
                if (newDataRow != null)
                {
                    newDataRow["dvt"] = new_dvt;
                    newDataRow["dvt_hai"] = new_dvt_hai;
                }
            }

            // Runs whenever the option is on, even with nothing changed; the displayed type is
            // flipped back before saving, so a shown 1 is stored as 2.
            if (JalroTra.Sys.Option.M_2DVT_CK == "1")
            {
                tmp = txtloai_hs_dvt_hai.Text.Trim();
                if (tmp == "2")
                {
                    tmp = "1";
                }
                else
                {
                    tmp = "2";
                }

                SqlCommand cmd = new SqlCommand("Exec [dbo].[Change_hs_dvt_hai] @ma_vt, @hs_dvt_hai, @loai_hs_dvt_hai");
                cmd.Parameters.Add("@ma_vt", SqlDbType.VarChar).Value = txtmavt.Text.Trim();
                cmd.Parameters.Add("@hs_dvt_hai", SqlDbType.Decimal).Value = txtHs_dvt_hai.nValue;
                cmd.Parameters.Add("@loai_hs_dvt_hai", SqlDbType.VarChar).Value = tmp;

                JalroTra.Sql.ExcuteNonQuery(cmd);
            }

            // Both rows are null when Init found no item.
            Smdmlog.Dmlog.WriteF6(Smdmlog.LogInfo.Dmvt, oldDataRow, newDataRow);

            ExMessageBox.Show(12, "Chương trình đã thực hiện xong!", MessageBoxButton.OK, MessageBoxImage.Asterisk);

            IsCancel = false;

            Close();

        }

        /// <summary>
        /// Only the new first unit is required; the second-unit fields are not checked.
        /// </summary>
        private bool CheckValid()
        {
            if (txtDvt_moi.Text.Trim() == "")
            {
                ExMessageBox.Show(2940, "Đơn vị tính mới không được để trống!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtDvt_moi.Focus();
                return false;
            }
            
            return true;
        }

        private void GridOkCancel_OnCancel(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Selects the whole factor text on focus so typing replaces it.
        /// </summary>
        private void txtHs_qd_GotFocus(object sender, RoutedEventArgs e)
        {
            txtHs_dvt_hai.SelectAll();
        }

    }
}

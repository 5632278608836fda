/*
 * A form that assigns assets (rows of dmts) to groups of one of three group kinds, stored in the
 * columns nh_ts1, nh_ts2 and nh_ts3. The left list shows the dmnhts groups of the current kind
 * plus a "no group" row, and the right grid shows the assets whose column for that kind equals the
 * selected group code. Two fields drive both filters: g_loai_nh is set by the radio buttons and
 * g_ma_nh by activating a group. Checked assets are moved to a group picked in FrmPhanNhom, or
 * cleared to an empty code. Each move is written to the in-memory row and to the database, and
 * then the filter is reapplied.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using LorlaNor;
using JalroTra;
using SmErrorLib;
using Infragistics.Windows.DataPresenter;
using System.Data.SqlClient;
using SmReport;
using System.Data.SqlTypes;
using Infragistics.Windows.DataPresenter.Events;
using System.Windows.Threading;

namespace FANHTS
{
    /// <summary>
    /// Interaction logic for FrmDMPhanNhom.xaml
    /// </summary>
    public partial class FrmDMPhanNhom : JalroTra.FormList
    {
        public FrmDMPhanNhom()
        {
            this.InitializeComponent();
            SysFunc.LoadIcon(this);
        }

        /// <summary>
        /// Holds the group rows from dmnhts plus the added "no group" row. Its DefaultView feeds
        /// lstNhomTS.
        /// </summary>
        private DataTable dtListTenNhom;
        /// <summary>
        /// Holds every asset with an is_check column that starts false. The update loops walk this
        /// table's Rows, not its filtered view.
        /// </summary>
        private DataTable dtListTS;
        /// <summary>
        /// The current group kind, 1 to 3. It picks which nh_tsN column is filtered and updated.
        /// The default of 1 matches rdoNhom1 being checked on load.
        /// </summary>
        int g_loai_nh = 1;
        /// <summary>
        /// The selected group code. An empty string matches the "no group" row, so the grid then
        /// lists assets whose column for the current kind is empty.
        /// </summary>
        string g_ma_nh = "";
        CodeValueBindingObject Voucher_Lan0;
        /// <summary>
        /// Both tables must be loaded before rdoNhom1 is checked, because its Checked handler
        /// filters both of them and activates Records[0].
        /// </summary>
        private void FormList_Loaded(object sender, RoutedEventArgs e)
        {
            loadListTenNhom();
            loadListTS();
            rdoNhom1.IsChecked = true;
            this.FormDMPhanNhom.Title = StartupBase.M_LAN.Equals("V") ? "Danh muc phan nhom tai san" : "List";
            Voucher_Lan0 = (CodeValueBindingObject)this.FormDMPhanNhom.FindResource("Voucher_Lan0");
            // The bound resource is true only when the language code is "V".
            Voucher_Lan0.Value = StartupBase.M_LAN.Equals("V");
        }
       
        public void loadListTenNhom()
        {
            try
            {
                SqlCommand cmd = new SqlCommand();
                cmd.CommandText = "Select loai_nh, ma_nh, ten_nh,ten_nh2 From dmnhts order by loai_nh ASC";
                dtListTenNhom = StartupBase.SysObj.ExcuteReader(cmd).Tables[0];
                // This row is only added locally, with loai_nh 0 and ma_nh "". It stands for "no
                // group" and is not stored in dmnhts.
                dtListTenNhom.Rows.Add(0, "", "<Chưa phân nhóm>", "<Not have grouping>");
                // With the defaults the filter is "loai_nh=1 or ma_nh = ''". It shows kind-1
                // groups and any row with an empty code, which includes the added row.
                dtListTenNhom.DefaultView.RowFilter = "loai_nh=" + g_loai_nh + " or ma_nh = '" + g_ma_nh + "'";
                // Sorting by loai_nh puts the added row (0) first, so Records[0] in the radio
                // handlers is the "no group" entry.
                dtListTenNhom.DefaultView.Sort = "loai_nh ASC";
                lstNhomTS.DataSource = dtListTenNhom.DefaultView;
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        public void loadListTS()
        {
            try
            {
                SqlCommand cmd = new SqlCommand();
                // is_check is a computed bit column that gives each asset a checkbox in the grid.
                // It is not a dmts field.
                cmd.CommandText = "Select cast(0 as bit) as is_check, so_the_ts, ten_ts,ten_ts2, nh_ts1, nh_ts2, nh_ts3,loai_ts,ma_bpts,ma_dvcs from dmts order by ma_dvcs,loai_ts,ma_bpts";
                dtListTS = StartupBase.SysObj.ExcuteReader(cmd).Tables[0];
                // For example, with g_loai_nh 2 and g_ma_nh "", the grid shows assets whose nh_ts2
                // is empty.
                if (g_loai_nh == 1)
                {
                    dtListTS.DefaultView.RowFilter = "nh_ts1 = '" + g_ma_nh + "'";
                }
                if (g_loai_nh == 2)
                {
                    dtListTS.DefaultView.RowFilter = "nh_ts2 = '" + g_ma_nh + "'";
                }
                if (g_loai_nh == 3)
                {
                    dtListTS.DefaultView.RowFilter = "nh_ts3 = '" + g_ma_nh + "'";
                }
                GrdNhTs.DataSource = dtListTS.DefaultView;
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }
        
        /// <summary>
        /// Resets the flag on every row, including rows hidden by the current filter.
        /// </summary>
        public void clearCheckBox()
        {
            for (int i = 0; i < dtListTS.Rows.Count; i++)
            {
                dtListTS.Rows[i]["is_check"] = false;
            }
        }
        /// <summary>
        /// i is an index into dtListTS.Rows, and that row is changed locally only when its
        /// so_the_ts matches the one passed in. The database row is updated by so_the_ts in the
        /// column for loai_nh. A failure is logged here, so a caller's loop carries on with the
        /// next row.
        /// </summary>
        public void updateTSIntoGroup(int loai_nh, string ma_nh, string so_the_ts, int i)
        {
            try
            {
                SqlCommand cmd = new SqlCommand();
                if (loai_nh == 1)
                {
                    if (dtListTS.Rows[i]["so_the_ts"].ToString() == so_the_ts)
                    {
                        dtListTS.Rows[i]["nh_ts1"] = ma_nh;
                    }
                    cmd.CommandText = "Update dmts set nh_ts1=@nh_ts1 where so_the_ts=@so_the_ts";
                    cmd.Parameters.Add("@nh_ts1", SqlDbType.VarChar).Value = ma_nh;
                    cmd.Parameters.Add("@so_the_ts", SqlDbType.VarChar).Value = so_the_ts;
                }
                if (loai_nh == 2)
                {
                    if(dtListTS.Rows[i]["so_the_ts"].ToString() == so_the_ts)
                    {
                        dtListTS.Rows[i]["nh_ts2"] = ma_nh;
                    }
                    cmd.CommandText = "Update dmts set nh_ts2=@nh_ts2 where so_the_ts=@so_the_ts";
                    cmd.Parameters.Add("@nh_ts2", SqlDbType.VarChar).Value = ma_nh;
                    cmd.Parameters.Add("@so_the_ts", SqlDbType.VarChar).Value = so_the_ts;
                }
                if (loai_nh == 3)
                {
                    if (dtListTS.Rows[i]["so_the_ts"].ToString() == so_the_ts)
                    {
                        dtListTS.Rows[i]["nh_ts3"] = ma_nh;
                    }
                    cmd.CommandText = "Update dmts set nh_ts3=@nh_ts3 where so_the_ts=@so_the_ts";
                    cmd.Parameters.Add("@nh_ts3", SqlDbType.VarChar).Value = ma_nh;
                    cmd.Parameters.Add("@so_the_ts", SqlDbType.VarChar).Value = so_the_ts;
                }
                // One UPDATE is sent per asset, so a move of n checked assets makes n round trips.
                StartupBase.SysObj.ExcuteNonQuery(cmd);
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        /// <summary>
        /// Takes the activated group's ma_nh and filters the grid on the current kind's column.
        /// Activating the "no group" row gives "" and lists ungrouped assets. Any exception here is
        /// ignored.
        /// </summary>
        private void lstNhomTS_RecordActivated(object sender, RecordActivatedEventArgs e)
        {
            try
            {
                if (lstNhomTS.ActiveRecord != null)
                {
                    DataRecord i = lstNhomTS.ActiveRecord as DataRecord;
                    g_ma_nh = i.Cells["ma_nh"].Value.ToString();
                    if (g_loai_nh == 1)
                    {
                        dtListTS.DefaultView.RowFilter = "nh_ts1 = '" + g_ma_nh + "'";
                    }
                    if (g_loai_nh == 2)
                    {
                        dtListTS.DefaultView.RowFilter = "nh_ts2 = '" + g_ma_nh + "'";
                    }

                    if (g_loai_nh == 3)
                    {
                        dtListTS.DefaultView.RowFilter = "nh_ts3 = '" + g_ma_nh + "'";
                    }
                }
            }catch(Exception)
            {
               
            }
        }

        /// <summary>
        /// Switching kind resets the code to "" and selects the first record, which is the "no
        /// group" row. It also clears all checks, so checks do not carry over between kinds.
        /// </summary>
        private void rdoNhom1_Checked(object sender, RoutedEventArgs e)
        {
            g_loai_nh = 1;
            g_ma_nh = "";
            // Record activation is queued on the dispatcher at Background priority, so it runs
            // after this handler and pending higher-priority work rather than immediately.
            this.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() => lstNhomTS.ActiveRecord = lstNhomTS.Records[0]));
            // For kind 1 the filter becomes "loai_nh = 0 or loai_nh=1 or ma_nh = ''". The "loai_nh
            // = 0" term keeps the added row visible.
            dtListTenNhom.DefaultView.RowFilter = "loai_nh = 0 or loai_nh=" + g_loai_nh + " or ma_nh = '" + g_ma_nh + "'";
            dtListTS.DefaultView.RowFilter = "nh_ts1 = '" + g_ma_nh + "'";
            clearCheckBox();
            
        }

        private void rdoNhom2_Checked(object sender, RoutedEventArgs e)
        {
            g_loai_nh = 2;
            g_ma_nh = "";
            // Unlike rdoNhom1, this handler activates the first record immediately.
            lstNhomTS.ActiveRecord = lstNhomTS.Records[0];
            dtListTenNhom.DefaultView.RowFilter = "loai_nh = 0 or loai_nh=" + g_loai_nh + " or ma_nh = '" + g_ma_nh + "'";
            dtListTS.DefaultView.RowFilter = "nh_ts2 = '" + g_ma_nh + "'";
            clearCheckBox();
            
        }

        private void rdoNhom3_Checked(object sender, RoutedEventArgs e)
        {
            g_loai_nh = 3;
            g_ma_nh = "";
            lstNhomTS.ActiveRecord = lstNhomTS.Records[0];
            dtListTenNhom.DefaultView.RowFilter = "loai_nh = 0 or loai_nh=" + g_loai_nh + " or ma_nh = '" + g_ma_nh + "'";
            dtListTS.DefaultView.RowFilter = "nh_ts3 = '" + g_ma_nh + "'";
            clearCheckBox();
            
        }

        /// <summary>
        /// Opens FrmPhanNhom modally, with its lookup list set to the current kind (dmnhts1 to
        /// dmnhts3), and moves every checked asset into the chosen group.
        /// </summary>
        private void btnPhanNhom_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string ma_nh=string.Empty;
                FrmPhanNhom frm = new FrmPhanNhom();
                if (g_loai_nh == 1)
                {
                    frm.txtNhTs.ListID = "dmnhts1";
                }

                if (g_loai_nh == 2)
                {
                    frm.txtNhTs.ListID = "dmnhts2";
                }

                if (g_loai_nh == 3)
                {
                    frm.txtNhTs.ListID = "dmnhts3";
                }
                frm.ShowDialog();
                // If the dialog is confirmed but no row was picked, ma_nh stays empty and the
                // checked assets end up with no group.
                if (frm.IsNhan)
                {
                    if (frm.txtNhTs != null)
                    {
                        if (frm.txtNhTs.RowResult != null)
                        {
                            ma_nh = frm.txtNhTs.RowResult["ma_nh"].ToString();
                        }
                    }


                    for (int i = 0; i < dtListTS.Rows.Count; i++)
                    {
                        // is_check is cast directly to bool. It holds a bool because the query
                        // casts it to bit and clearCheckBox writes false.
                        if ((bool)dtListTS.Rows[i]["is_check"])
                        {
                            updateTSIntoGroup(g_loai_nh, ma_nh, dtListTS.Rows[i]["so_the_ts"].ToString(), i);
                        }
                    }
                }
                // Checks are cleared and the filter is reapplied even when the dialog was not
                // confirmed. Reassigning the filter refreshes the grid after the group columns
                // change.
                clearCheckBox();
                if (g_loai_nh == 1)
                {
                    dtListTS.DefaultView.RowFilter = "nh_ts1 = '" + g_ma_nh + "'";
                }
                if (g_loai_nh == 2)
                {
                    dtListTS.DefaultView.RowFilter = "nh_ts2 = '" + g_ma_nh + "'";
                }

                if (g_loai_nh == 3)
                {
                    dtListTS.DefaultView.RowFilter = "nh_ts3 = '" + g_ma_nh + "'";
                }
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        private void btnThoat_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Asks for confirmation, with No as the default, and then writes an empty code for each
        /// checked asset in the current kind. Those assets then appear under the "no group" row.
        /// </summary>
        private void btnHuyPhanNhom_Click(object sender, RoutedEventArgs e)
        {
            if (ExMessageBox.Show(1145, base.BindingSysObj, "Có chắn chắn hủy phân nhóm không?", "", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No)
                              == MessageBoxResult.No)
                return;
            for (int i = 0; i < dtListTS.Rows.Count; i++)
            {
                if ((bool)dtListTS.Rows[i]["is_check"])
                {
                    updateTSIntoGroup(g_loai_nh, string.Empty, dtListTS.Rows[i]["so_the_ts"].ToString(), i);
                }
            }
            clearCheckBox();
            if (g_loai_nh == 1)
            {
                dtListTS.DefaultView.RowFilter = "nh_ts1 = '" + g_ma_nh + "'";
            }
            if (g_loai_nh == 2)
            {
                dtListTS.DefaultView.RowFilter = "nh_ts2 = '" + g_ma_nh + "'";
            }
            if (g_loai_nh == 3)
            {
                dtListTS.DefaultView.RowFilter = "nh_ts3 = '" + g_ma_nh + "'";
            }
        }
    }
}

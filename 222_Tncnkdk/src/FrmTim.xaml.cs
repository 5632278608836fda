// Stays a copy of 248_PersonalIncomeTax's FrmTim: it reads this part's StartUp.TransFilterCmd and sets FrmTncnkdk.iRow.
#region

using System;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Editors;
using JalroTra;
using SmErrorLib;
using LorlaNor;
using SmReport;
using SmVoucherLib;
using SysLib;
using DataProvider = SmVoucherLib.DataProvider;
using MessageBox = JalroTra.ExMessageBox;

#endregion

namespace Tncnkdk
{
    /// <summary>
    ///     Interaction logic for FrmTim.xaml
    /// </summary>
    public partial class FrmTim
    {
        public static readonly DependencyProperty SysObjProperty = DependencyProperty.Register("SysObj", typeof(SysObject), typeof(FrmTim), new UIPropertyMetadata(null));
        public FrmTim()
        {
            InitializeComponent();
        }

        public SysObject SysObj
        {
            get { return (SysObject)GetValue(SysObjProperty); }
            set { SetValue(SysObjProperty, value); }
        }


        public FrmTim(SysObject _SysObj, string _filterID, string _tableList)
        {
            InitializeComponent();

            SysObj = _SysObj;
            BindingSysObj = _SysObj;

            GridSearch.filterID = _filterID;
            GridSearch.SysObj = _SysObj;
            GridSearch.tableList = _tableList;

            Title = SysFunc.Cat_Dau(Title);

            txtthu_nhap_tu.Format = _SysObj.GetOption("M_IP_TIEN").ToString();
            txtthu_nhap_den.Format = _SysObj.GetOption("M_IP_TIEN").ToString();
        }

        private void FrmTim_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape) Close();
        }

        private void FrmTim_Loaded(object sender, RoutedEventArgs e)
        {
            txtSo_ct1.Focus();

            txtloc_nsd.Value = StartUpTrans.DmctInfo["m_loc_nsd"] == DBNull.Value ? 0 : StartUpTrans.DmctInfo["m_loc_nsd"];

            txtNgay_ct1.Value = (DateTime) SysObj.GetSysVar("M_ngay_ct1");
            txtNgay_ct2.Value = (DateTime) SysObj.GetSysVar("M_ngay_ct2");

            txtMaDVCS.SearchInit();
            // Tim Tên thương mại DVCS
            if (StartupBase.SysObj.GetOption("M_LAN").ToString().ToUpper().Equals("V"))
            {
                if (txtMaDVCS.RowResult != null) lblTenDVCS.Text = txtMaDVCS.RowResult["ten_dvcs"].ToString();
            }
            else
            {
                if (txtMaDVCS.RowResult != null) lblTenDVCS.Text = txtMaDVCS.RowResult["ten_dvcs2"].ToString();
            }

            txtSo_ct1.Focus();

            Title = StartUpTrans.M_LAN.Equals("V") ? "Loc chung tu" : "filter documents";
        }

        #region tao bieu thuc loc

        private string GetPhFilterExpr()
        {
            int sign = BindingSysObj.GetDatabaseFieldLength("so_ct");
            string result = "1=1 ";

            if (!string.IsNullOrEmpty(txtNgay_ct1.Text))
            {
                result += " and ngay_ct >= " + ConvertDataToSql(txtNgay_ct1.Value, typeof (DateTime));
            }

            if (!string.IsNullOrEmpty(txtNgay_ct2.Text))
            {
                result += " and ngay_ct <= " + ConvertDataToSql(txtNgay_ct2.Value, typeof (DateTime));
            }

            if (!string.IsNullOrEmpty(txtSo_ct1.Text))
            {
                result += " and so_ct >= '" + txtSo_ct1.Text.Trim().PadLeft(sign, ' ').Replace("'", "''") + "'";
            }

            if (!string.IsNullOrEmpty(txtSo_ct2.Text))
            {
                result += " and so_ct <= '" + txtSo_ct2.Text.Trim().PadLeft(sign, ' ').Replace("'", "''") + "'";
            }

            if (!string.IsNullOrEmpty(txtma_tn.Text))
            {
                result += " and ma_tn = " + ConvertDataToSql(txtma_tn.Text.Trim(), typeof (string));
            }

            if (txtthu_nhap_tu.Value != null)
            {
                result += " and t_tien > " + txtthu_nhap_tu.Value;
            }

            if (txtthu_nhap_den.Value != null)
            {
                decimal v = 0;
                decimal.TryParse(txtthu_nhap_den.Value.ToString(), out v);
                if (!v.Equals(0))
                    result += " and t_tien < " + txtthu_nhap_den.Value;
            }

            //them dvcs  
            if (!string.IsNullOrEmpty(txtMaDVCS.Text))
            {
                result += " and ma_dvcs LIKE '" + txtMaDVCS.Text.Trim().Replace("'", "''") + "%'";
            }

            if (Convert.ToInt16(txtloc_nsd.Value) == 1)
            {
                result += " and [user_id] = " + StartUpTrans.M_User_Id;
            }

            if (!string.IsNullOrEmpty(GridSearch.arrStrFilter[0]))
            {
                result += " and " + GridSearch.arrStrFilter[0];
            }
            return result;
        }

        private string GetCtFilterExpr()
        {
            string result = "1=1";

            if (!string.IsNullOrEmpty(txtma_ns.Text))
            {
                result += " and ma_ns like '" + txtma_ns.Text.Replace("'", "''") + "'";
            }


            if (!string.IsNullOrEmpty(GridSearch.arrStrFilter[1]))
            {
                result += " and " + GridSearch.arrStrFilter[1];
            }


            return result;
        }

        private string GetCtgtFilterExpr()
        {
            string result = " 1=1 ";

            if (!string.IsNullOrEmpty(GridSearch.arrStrFilter[2]))
            {
                result += " and " + GridSearch.arrStrFilter[2];
            }
            return result;
        }

        public string ConvertDataToSql(object value, Type ValueType)
        {
            string result = "";
            switch (ValueType.ToString())
            {
                case "System.String":
                    result = string.Format("'{0}'", (value as string).Replace("'", "''"));
                    break;
                case "System.DateTime":
                    result = string.Format("'{0}'", ((DateTime)value).ToString("yyyyMMdd"));
                    break;
                default:
                    result = string.Format("'{0}'", value);
                    break;
            }
            return result;
        }

        #endregion

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            try
            {
                if (Keyboard.FocusedElement.GetType().Equals(typeof (TextBoxAutoComplete)))
                {
                    AutoCompleteTextBox txtControl = ((Keyboard.FocusedElement as TextBoxAutoComplete).ParentControl);
                    if (!txtControl.CheckLostFocus())
                    {
                        return;
                    }
                }

                if (IsHopLe())
                {
                    SysObj.SetSysvar("M_ngay_ct1", txtNgay_ct1.dValue);
                    SysObj.SetSysvar("M_ngay_ct2", txtNgay_ct2.dValue);

                    bool timThay = false;
                    GridSearch._GenerateSQLString();
                    GridSearch.GrdSearch.ExecuteCommand(DataPresenterCommands.EndEditModeAndAcceptChanges);

                    StartUp.TransFilterCmd.Parameters["@PhFilter"].Value = GetPhFilterExpr();
                    StartUp.TransFilterCmd.Parameters["@CtFilter"].Value = GetCtFilterExpr();
                    StartUp.TransFilterCmd.Parameters["@GtFilter"].Value = "1=1";
                    StartUp.TransFilterCmd.Parameters["@sl_ct"].Value = -1; //khong xac dinh >> lay ca 2

                    DataSet ds = DataProvider.FillCommand(StartupBase.SysObj, StartUp.TransFilterCmd);

                    int n = 0;
                    decimal t_tien = ds.Tables[1].AsEnumerable().Select(p => p.Field<decimal?>("tien")).Sum().Value;
                    string txtint2 = t_tien.ToString(SysObj.GetOption("M_IP_TIEN").ToString());

                    decimal t_ngtien = ds.Tables[1].AsEnumerable().Select(p => p.Field<decimal?>("tien_nt")).Sum().Value;
                    string txtint = t_ngtien.ToString(SysObj.GetOption("M_IP_TIEN_NT").ToString());

                    n = ds.Tables[0].Rows.Count;
                    if (n > 0)
                    {
                        timThay = true;
                        MessageBox.Show(1425, "Có [" + n.ToString() + "] chứng từ. Tổng phát sinh  [" + txtint + "] / [" + txtint2 + "]",
                                        MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                    else
                    {
                        MessageBox.Show(1430, "Không có chứng từ nào như vậy ! ", MessageBoxButton.OK, MessageBoxImage.Information);
                    }

                    if (timThay)
                    {
                        string field = "", bien = "";
                        if (StartUpTrans.M_LAN == "V")
                        {
                            field = StartUpTrans.CommandInfo["Vbrowse2"].ToString().Split('|')[0];
                            bien = StartUpTrans.CommandInfo["Vbrowse2"].ToString().Split('|')[1];
                        }
                        if (StartUpTrans.M_LAN == "E")
                        {
                            field = StartUpTrans.CommandInfo["Ebrowse2"].ToString().Split('|')[0];
                            bien = StartUpTrans.CommandInfo["Ebrowse2"].ToString().Split('|')[1];
                        }

                        //browser framework
                        FormView f = new FormView(ds.Tables[0].DefaultView, ds.Tables[1].DefaultView, field, bien, "stt_rec", 1);

                        if (StartUpTrans.M_LAN == "V")
                            f.frmBrw.Title = SysFunc.Cat_Dau(StartUpTrans.CommandInfo["bar"] + ". Ky " + txtNgay_ct1.Text + " - " + txtNgay_ct2.Text);
                        else
                        {
                            f.frmBrw.Title = StartUpTrans.CommandInfo["bar2"] + ". Month " + txtNgay_ct1.Text + " - " + txtNgay_ct2.Text;
                        }

                        f.ListFieldSum = "t_tien_nt;t_tien";
                        FreeCodeFieldLib.InitFreeCodeField(StartupBase.SysObj, f.frmBrw.oBrowseCt, StartUpTrans.Ma_ct, 1);
                        f.frmBrw.LanguageID = "Tncnkdk_8";

                        if (!f.ShowDialog2()) return;

                        //Tao du lieu chinh
                        StartUpTrans.DsTrans.Tables[0].DefaultView.RowFilter = "stt_rec= '" + StartUpTrans.DsTrans.Tables[0].Rows[0]["stt_rec"] + "'";
                        StartUpTrans.DsTrans.Tables[1].DefaultView.RowFilter = "stt_rec= '" + StartUpTrans.DsTrans.Tables[0].Rows[0]["stt_rec"] + "'";

                        //Xoa du lieu cu
                        int dtMasterorg = StartUpTrans.DsTrans.Tables[0].Rows.Count;
                        int dtDetailorg = StartUpTrans.DsTrans.Tables[1].Rows.Count;

                        for (int i = dtMasterorg - 1; i >= 1; i--) //Giu lai 1 dong
                            StartUpTrans.DsTrans.Tables[0].Rows.RemoveAt(i);

                        for (int i = 0; i < dtDetailorg; i++)
                            StartUpTrans.DsTrans.Tables[1].Rows.RemoveAt(0);

                        //Tao du lieu moi
                        n = 0;
                        n = ds.Tables[0].Rows.Count;
                        for (int i = 0; i < n; i++)
                        {
                            StartUpTrans.DsTrans.Tables[0].Rows.Add(ds.Tables[0].Rows[i].ItemArray);
                        }

                        n = ds.Tables[1].Rows.Count;
                        for (int i = 0; i < n; i++)
                        {
                            StartUpTrans.DsTrans.Tables[1].Rows.Add(ds.Tables[1].Rows[i].ItemArray);
                        }

                        if (f.DataGrid.ActiveRecord != null)
                        {
                            int iInd = ((f.DataGrid.ActiveRecord as DataRecord).DataItemIndex);
                            if (iInd == -1) iInd = 0;
                            string tmpidrec = (f.DataGrid.DataSource as DataView)[iInd]["stt_rec"].ToString();
                            FrmTncnkdk.iRow = iInd + 1;
                            StartUpTrans.DsTrans.Tables[0].DefaultView.RowFilter = "stt_rec= '" + tmpidrec + "'";
                            StartUpTrans.DsTrans.Tables[1].DefaultView.RowFilter = "stt_rec= '" + tmpidrec + "'";
                        }

                        Close();
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        private void ConfirmGridView_OnCancel(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private bool IsHopLe()
        {
            if (string.IsNullOrEmpty(Convert.ToString(txtNgay_ct1.Value)) || !txtNgay_ct1.IsValueValid)
            {
                MessageBox.Show(1435, "Hãy nhập từ ngày !", MessageBoxButton.OK, MessageBoxImage.Information);
                txtNgay_ct1.Focus();
                txtNgay_ct1.SelectAll();
                return false;
            }

            if (string.IsNullOrEmpty(Convert.ToString(txtNgay_ct2.Value)) || !txtNgay_ct2.IsValueValid)
            {
                MessageBox.Show(1440, "Hãy nhập đến ngày !", MessageBoxButton.OK, MessageBoxImage.Information);
                txtNgay_ct2.Focus();
                txtNgay_ct2.SelectAll();
                return false;
            }

            return true;
        }

        private void txtMaDVCS_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (txtMaDVCS.RowResult != null)
            {
                if (StartUpTrans.M_LAN.ToUpper().Equals("V"))
                    lblTenDVCS.Text = txtMaDVCS.RowResult["ten_dvcs"].ToString();
                else
                    lblTenDVCS.Text = txtMaDVCS.RowResult["ten_dvcs2"].ToString();
            }
            else lblTenDVCS.Text = "";
        }

        private void txtma_tn_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            lblten_thu_nhap.Text = txtma_tn.RowResult == null ? "" : txtma_tn.RowResult[StartUpTrans.M_LAN.Equals("V") ? "ten_tn" : "ten_tn2"].ToString();
        }

        private void txtma_ns_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            lblten_nhan_su.Text = txtma_ns.RowResult == null ? "" : txtma_ns.RowResult[StartUpTrans.M_LAN.Equals("V") ? "ten_ns" : "ten_ns2"].ToString();
        }

        private void txtloc_nsd_LostFocus(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(txtloc_nsd.Text.Trim())) txtloc_nsd.Value = 1;
        }

        private void txtthu_nhap_tu_LostFocus(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(txtthu_nhap_tu.Text.Trim())) txtthu_nhap_tu.Value = 0;

        }

        private void txtthu_nhap_den_LostFocus(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(txtthu_nhap_den.Text.Trim())) txtthu_nhap_den.Value = 0;
        }
    }
}

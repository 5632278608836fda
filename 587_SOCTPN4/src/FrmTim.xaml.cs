// Written for 587_SOCTPN4 (FrmSOCTPN4.EditDeletePrint.cs:450 opens it) from the v3 family twin 636_INCTPXE/src/FrmTim.xaml.cs,
// with the PNF voucher's totals, browse strings and title as its twin 532_INSOCTPN4/src/frmTim.xaml.cs has them.
using Infragistics.Windows.DataPresenter.Events;
using JalroTra;
using SmErrorLib;
using SmReport;
using SmVoucherLib;
using System;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Editors;
using SysLib;
using SmDefine;
using LordeVik;

namespace SOCTPN4
{
    public partial class FrmTim : FormFilter
    {
        #region FormFilter Code Behind
        //* Dependency Property
        public static readonly DependencyProperty SysObjProperty =
            DependencyProperty.Register("SysObj", typeof(SysObject), typeof(FrmTim), 
            new UIPropertyMetadata(null));
        public SysObject SysObj
        {
            get { return (SysObject)GetValue(SysObjProperty); }
            set { SetValue(SysObjProperty, value); }
        }

        public FrmTim()
        {
            this.InitializeComponent();
        }
        public FrmTim(SysObject _SysObj, string _filterID, string _tableList)
        {
            this.InitializeComponent();

            this.SysObj = _SysObj;           
            this.BindingSysObj = _SysObj;
            this.GridSearch.filterID = _filterID;
            this.GridSearch.tableList = _tableList;

            this.GridSearch.SysObj = _SysObj;
            this.Title = LorlaNor.SysFunc.Cat_Dau(Title);
        }

        private void FrmTim_KeyUp(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Escape:
                    this.Close();
                    break;
            }
        }
        private void FrmTim_Loaded(object sender, RoutedEventArgs e)
        {
            this.txtSo_ct1.Focus();
            this.txtloc_nsd.Value = SmVoucherLib.StartUpTrans.DmctInfo["m_loc_nsd"] == DBNull.Value ? 0 : SmVoucherLib.StartUpTrans.DmctInfo["m_loc_nsd"];

            this.txtNgay_ct1.Value = (DateTime)this.SysObj.GetSysVar("M_ngay_ct1");
            this.txtNgay_ct2.Value = (DateTime)this.SysObj.GetSysVar("M_ngay_ct2");
            this.txtMaDVCS.SearchInit(); 
            if (this.txtMaDVCS.RowResult!=null)
            {
                this.lblTenDVCS.Text = SmVoucherLib.StartUpTrans.M_LAN.Equals("V") ? this.txtMaDVCS.RowResult["ten_dvcs"].ToString() : this.txtMaDVCS.RowResult["ten_dvcs2"].ToString();
            }
            this.txtSo_ct1.Focus();
        }
        #endregion FormFilter Code Behind

        #region ==============  METHODS  ==============

        /// <summary>
        /// Nếu dùng txtNgay_ct1.Value để lọc dữ liệu ở SQL sẽ bị nhầm lẫn ngày mm/dd/yyyy hay dd/mm/yyyy.
        /// Ngày / tháng nên đổi thành chuổi rồi mới lọc
        /// => Dùng hàm
        /// ConvertDataToSql(txtNgay_ct.Value, typeof(DateTime)) 
        /// hoặc
        /// txtNgay_ct.dValue.ToString("yyyyMMdd")
        /// </summary>
        /// <returns></returns>
        private string GetPhFilterExpr()
        {
            int so_ct_length = this.BindingSysObj.GetDatabaseFieldLength("so_ct");

            //* PhFilter Expression
            string strFilter = "1=1 ";
            if (!string.IsNullOrEmpty(this.txtNgay_ct1.Text))
            {
                strFilter += " and ngay_ct >= " + ConvertDataToSql(this.txtNgay_ct1.Value, typeof(DateTime));
            }
            if (!string.IsNullOrEmpty(this.txtNgay_ct2.Text))
            {
                strFilter += " and ngay_ct <= " + ConvertDataToSql(this.txtNgay_ct2.Value, typeof(DateTime));
            }
            if (!string.IsNullOrEmpty(this.txtSo_ct1.Text))
            {
                strFilter += " and so_ct >= '" + this.txtSo_ct1.Text.Trim().PadLeft(so_ct_length, ' ').Replace("'", "''") + "'";
            }
            if (!string.IsNullOrEmpty(this.txtSo_ct2.Text))
            {
                strFilter += " and so_ct <= '" + this.txtSo_ct2.Text.Trim().PadLeft(so_ct_length, ' ').Replace("'", "''") + "'";
            }
            if (Convert.ToInt16(this.txtloc_nsd.Value) == 1)
            {
                strFilter += " and [user_id] = " + SmVoucherLib.StartUpTrans.M_User_Id;
            }
            if (!string.IsNullOrEmpty(txtMaDVCS.Text))
                strFilter += " and ma_dvcs LIKE '" + this.txtMaDVCS.Text.Trim().Replace("'", "''") + "%'";
            if (!LorlaNor.SysFunc.CheckPermission(SysObj, ActionTask.View, StartupBase.Menu_Id))
            {
                strFilter += " and user_id0 = " + SysObj.UserInfo.Rows[0]["user_id"].ToString();
            }
            if (!string.IsNullOrEmpty(this.GridSearch.arrStrFilter[0]))
            {
                strFilter += " and " + this.GridSearch.arrStrFilter[0];
            }
            return strFilter;
        }
        private string GetCtFilterExpr()
        {
            //* CtFilter Expression
            string strFilter = " 1=1 ";
            if (!string.IsNullOrEmpty(this.GridSearch.arrStrFilter[1]))
            {
                strFilter += " and " + this.GridSearch.arrStrFilter[1];
            }
            return strFilter;
        }
        private string GetCtgtFilterExpr()
        {
            //* CtgtFilter Expression
            string strFilter = " 1=1 ";
            if (!string.IsNullOrEmpty(this.GridSearch.arrStrFilter[2]))
            {
                strFilter += " and " + this.GridSearch.arrStrFilter[2];
            }
            return strFilter;
        }


        /// <summary>
        /// Convert a C# value to SQL quotes expression.
        /// Example
        /// ConvertDataToSql("abc", typeof(string)) --> "'abc'"
        /// ConvertDataToSql(new DateTime(2005,12,15), typeof(DateTime)) --> "'20051215'"
        /// ConvertDataToSql(324, typeof(int)) --> "'324'"
        /// </summary>
        /// <param name="value"></param>
        /// <param name="ValueType"></param>
        /// <returns></returns>
        public string ConvertDataToSql(object value, Type ValueType)
        {
            string retVal = "";
            switch (ValueType.ToString())
            {
                case "System.String":
                    //* Sửa lỗi ' She's noted ' khi save vào dataBase
                    retVal = string.Format("'{0}'", (value as string).Replace("'", "''"));
                    break;
                case "System.DateTime":
                    retVal = string.Format("'{0}'", ((DateTime)value).ToString("yyyyMMdd"));
                    break;
                default:
                    retVal = string.Format("'{0}'", value);
                    break;
            }
            return retVal;
        }
        #endregion ==========  METHODS  ==========


        #region EventHandlers
        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            try
            {
                if (Keyboard.FocusedElement.GetType().Equals(typeof(TextBoxAutoComplete)))
                {
                    AutoCompleteTextBox txtAutoComplete = (Keyboard.FocusedElement as TextBoxAutoComplete).ParentControl;
                    if (!txtAutoComplete.CheckLostFocus()) return;
                }

                //* Kiem hop le
                if (!IsHopLe()) return;

                SysObj.SetSysvar("M_ngay_ct1", txtNgay_ct1.dValue);
                SysObj.SetSysvar("M_ngay_ct2", txtNgay_ct2.dValue);

                Boolean ok = false;
                ((DataPresenterBase)this.GridSearch.GrdSearch).ExecuteCommand(DataPresenterCommands.EndEditModeAndAcceptChanges);

                this.GridSearch._GenerateSQLString();

                StartUp.TransFilterCmd.Parameters["@PhFilter"].Value = GetPhFilterExpr();
                StartUp.TransFilterCmd.Parameters["@CtFilter"].Value = GetCtFilterExpr();
                StartUp.TransFilterCmd.Parameters["@GtFilter"].Value = "1=1";
                StartUp.TransFilterCmd.Parameters["@sl_ct"].Value = 0;

                DataSet dsTam = SmVoucherLib.DataProvider.FillCommand(JalroTra.StartupBase.SysObj, StartUp.TransFilterCmd);

                int iRow = 0;
                Decimal sumTthue = dsTam.Tables[0].AsEnumerable().Select(p => p.Field<Decimal?>("t_tt")).Sum().Value;
                String tongTthue = sumTthue.ToString(SysObj.GetOption("M_IP_TIEN").ToString());
                Decimal sumTthue_nt = dsTam.Tables[0].AsEnumerable().Select(p => p.Field<Decimal?>("t_tt_nt")).Sum().Value;
                String tongTthue_nt = sumTthue_nt.ToString(SysObj.GetOption("M_IP_TIEN_NT").ToString());

                iRow = dsTam.Tables[0].Rows.Count;
                if (iRow > 0)
                {
                    ok = true;
                    ExMessageBox.Show(1375, SmVoucherLib.StartUpTrans.SysObj, "Có [" + iRow + "] chứng từ. Tổng phát sinh  [" + tongTthue_nt + "] / [" + tongTthue + "]", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                }
                else
                {
                    ExMessageBox.Show(1380, SmVoucherLib.StartUpTrans.SysObj, "Không có chứng từ nào như vậy ! ", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                }

                //*Goi man lap tiep
                if (ok)
                {
                    String brw_layout_id = (SmVoucherLib.StartUpTrans.M_LAN.Equals("V") ? SmVoucherLib.StartUpTrans.CommandInfo["Vbrowse2"].ToString() : SmVoucherLib.StartUpTrans.CommandInfo["Ebrowse2"].ToString()).Split('|')[0];
                    String brw_rpt_id = (SmVoucherLib.StartUpTrans.M_LAN.Equals("V") ? SmVoucherLib.StartUpTrans.CommandInfo["Vbrowse2"].ToString() : SmVoucherLib.StartUpTrans.CommandInfo["Ebrowse2"].ToString()).Split('|')[1];

                    FormView frmGl = new FormView(this.SysObj, dsTam.Tables[0].DefaultView, dsTam.Tables[1].DefaultView
                                                      , brw_layout_id, brw_rpt_id
                                                      , "stt_rec");

                    frmGl.frmBrw.Title = (SmVoucherLib.StartUpTrans.M_LAN.Equals("V") ? "Phieu nhap hang ban bi tra lại. Ky: " : "Sales return. Period: ") + this.txtNgay_ct1.Text + " - " + this.txtNgay_ct2.Text;
                    frmGl.ListFieldSum = "t_tt_nt;t_tt";
                    SmVoucherLib.FreeCodeFieldLib.InitFreeCodeField(SmVoucherLib.StartUpTrans.SysObj, frmGl.frmBrw.oBrowseCt, SmVoucherLib.StartUpTrans.Ma_ct, 1);
                    frmGl.frmBrw.LanguageID = "SOCTPN4_8";
                    frmGl.ShowDialog();

                    //* Lay stt_rec ctu dang active tu voucher
                    SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView.RowFilter = "stt_rec= '" + SmVoucherLib.StartUpTrans.DsTrans.Tables[0].Rows[0]["stt_rec"] + "'";
                    SmVoucherLib.StartUpTrans.DsTrans.Tables[1].DefaultView.RowFilter = "stt_rec= '" + SmVoucherLib.StartUpTrans.DsTrans.Tables[0].Rows[0]["stt_rec"] + "'";

                    //* Xoa ctu dang active
                    int irows = SmVoucherLib.StartUpTrans.DsTrans.Tables[0].Rows.Count;
                    int ictct = SmVoucherLib.StartUpTrans.DsTrans.Tables[1].Rows.Count;
                    for (int i = irows - 1; i >= 1; i--)
                        SmVoucherLib.StartUpTrans.DsTrans.Tables[0].Rows.RemoveAt(i);
                    for (int i = 0; i < ictct; i++)
                        SmVoucherLib.StartUpTrans.DsTrans.Tables[1].Rows.RemoveAt(0);
                    //* Lay ctu moi tu dataset sang Voucher
                    int iRows = 0;
                    iRows = dsTam.Tables[0].Rows.Count;
                    for (int i = 0; i < iRows; i++)
                    {
                        SmVoucherLib.StartUpTrans.DsTrans.Tables[0].Rows.Add(dsTam.Tables[0].Rows[i].ItemArray);
                    }
                    iRows = dsTam.Tables[1].Rows.Count;
                    for (int i = 0; i < iRows; i++)
                    {
                        SmVoucherLib.StartUpTrans.DsTrans.Tables[1].Rows.Add(dsTam.Tables[1].Rows[i].ItemArray);
                    }

                    if (frmGl.DataGrid.ActiveRecord != null)
                    {
                        int idform = (frmGl.DataGrid.ActiveRecord as DataRecord).DataItemIndex;
                        if (idform == -1) idform = 0;
                        String strstt_rec = (frmGl.DataGrid.DataSource as DataView)[idform]["stt_rec"].ToString();
                        FrmSOCTPN4.iRow = idform + 1;
                        SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView.RowFilter = "stt_rec= '" + strstt_rec + "'";
                        SmVoucherLib.StartUpTrans.DsTrans.Tables[1].DefaultView.RowFilter = "stt_rec= '" + strstt_rec + "'";
                    }
                    this.Close();
                }
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }
        private void ConfirmGridView_OnCancel(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        #endregion
        #region Kiem hop le
        private bool IsHopLe()
        {
            // Kiem tra ngay nhap
            if (String.IsNullOrEmpty(this.txtNgay_ct1.Value.ToString()) || (!this.txtNgay_ct1.IsValueValid))
            {
                ExMessageBox.Show(1385, SmVoucherLib.StartUpTrans.SysObj, "Hãy nhập từ ngày !", "FK.NET", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                this.txtNgay_ct1.Focus();
                this.txtNgay_ct1.SelectAll();
                return false;
            }

            if (String.IsNullOrEmpty(this.txtNgay_ct2.Value.ToString()) || (!this.txtNgay_ct2.IsValueValid))
            {
                ExMessageBox.Show(1390, SmVoucherLib.StartUpTrans.SysObj, "Hãy nhập đến ngày !", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                this.txtNgay_ct2.Focus();
                this.txtNgay_ct2.SelectAll();
                return false;
            }
            return true;
        }
        #endregion

        private void txtMaDVCS_LostFocus(object sender, RoutedEventArgs e)
        {
            if (this.txtMaDVCS.RowResult != null)
            {
                if (SmVoucherLib.StartUpTrans.M_LAN.ToUpper().Equals("V"))
                    this.lblTenDVCS.Text = this.txtMaDVCS.RowResult["ten_dvcs"].ToString();
                else
                    this.lblTenDVCS.Text = this.txtMaDVCS.RowResult["ten_dvcs2"].ToString();
            }
            else
                this.lblTenDVCS.Text = "";
        }

        private void txtloc_nsd_LostFocus(object sender, RoutedEventArgs e)
        {
            if (this.txtloc_nsd.Text.Trim()== "")
                this.txtloc_nsd.Value = 1;
        }

        
    }
}

/*
 * Implements the voucher form's toolbar actions: moving between vouchers, creating, editing,
 * copying, deleting and cancelling, plus small helpers for invoice-type and rate fields.
 * StartUpTrans.DsTrans holds the data, with headers in Tables[0] and detail lines in Tables[1],
 * linked by stt_rec. Each action shows one voucher by setting both tables' DefaultView.RowFilter
 * to that stt_rec, and the code then reads it through DefaultView[0]. The fields iRow, iRow_old,
 * currActionTask and the DsVitual snapshot are shared across the actions: V_Moi, V_Sua and the
 * copy handler set them, and V_Huy uses them to undo the work. Most actions end with
 * LoadButtonPhatHanh so that the button state follows the current voucher.
 */
using System;using System.Windows;using System.Collections.Generic;using SmVoucherLib;using System.Data;using System.Data.SqlClient;using System.Linq;using System.Windows.Documents;using System.Windows.Controls;using System.Windows.Data;using JalroTra;using LorlaNor;using SmDefine;using SmErrorLib;using SmWeb;using LordeVik;using System.Collections;using System.IO;using System.Text;using System.Threading;using System.Diagnostics;using System.Threading.Tasks;using System.Collections.ObjectModel;namespace ARCTHD4{public partial class FrmArcthd1:FormTrans{
#region Navigator
/// <summary>
/// Moves to the next header row only when one exists; at the last row nothing changes except the
/// button refresh. Voucher_Ma_nt0.Value becomes true when the voucher's ma_nt equals the accounting
/// currency M_ma_nt0.
/// </summary>
private void V_Sau(){if (iRow<StartUpTrans.DsTrans.Tables[0].Rows.Count-1){iRow++;StartUpTrans.DsTrans.Tables[0].DefaultView.RowFilter="stt_rec= '"+StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"].ToString()+"'";StartUpTrans.DsTrans.Tables[1].DefaultView.RowFilter="stt_rec= '"+StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"].ToString()+"'";Voucher_Ma_nt0.Text=StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString();Voucher_Ma_nt0.Value=StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString().Equals(StartUpTrans.M_ma_nt0);}LoadButtonPhatHanh();}
/// <summary>
/// The first voucher is taken as index 1 whenever there are at least two header rows, so row 0 is
/// reached only when it is the only row; with a single row, iRow is 0.
/// </summary>
private void V_Dau(){if (StartUpTrans.DsTrans.Tables[0].Rows.Count>=2){iRow=1;	}else iRow=0;StartUpTrans.DsTrans.Tables[0].DefaultView.RowFilter="stt_rec= '"+StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"].ToString()+"'";StartUpTrans.DsTrans.Tables[1].DefaultView.RowFilter="stt_rec= '"+StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"].ToString()+"'";Voucher_Ma_nt0.Text=StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString();Voucher_Ma_nt0.Value=StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString().Equals(StartUpTrans.M_ma_nt0);LoadButtonPhatHanh();}
/// <summary>
/// Jumps to the last header row (Rows.Count - 1) and applies the same filters and currency flag as
/// the other navigation methods.
/// </summary>
private void V_Cuoi(){iRow=StartUpTrans.DsTrans.Tables[0].Rows.Count-1;StartUpTrans.DsTrans.Tables[0].DefaultView.RowFilter="stt_rec= '"+StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"].ToString()+"'";StartUpTrans.DsTrans.Tables[1].DefaultView.RowFilter="stt_rec= '"+StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"].ToString()+"'";Voucher_Ma_nt0.Text=StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString();Voucher_Ma_nt0.Value=StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString().Equals(StartUpTrans.M_ma_nt0);LoadButtonPhatHanh();}
#endregion Navigator

#region Actions
#region New
/// <summary>
/// Creates a draft voucher in memory: one header row and one empty detail row under a new stt_rec.
/// It then filters both views to the draft and switches to edit mode. Nothing is saved here; V_Huy
/// removes the draft through Xoa_Vc if the user cancels.
/// </summary>
private void V_Moi()
    {
try{//Tạo mã chứng từ

        // currActionTask is set to Add even when NewTrans returns an empty key, in which case
        // nothing else happens.
        string stt_rec_1 = DataProvider.NewTrans(StartupBase.SysObj,StartUpTrans.Ma_ct,StartUpTrans.Ws_Id);currActionTask=ActionTask.Add;

        if (!string.IsNullOrEmpty(stt_rec_1))
            {
                // DsVitual takes a copy of the whole dataset before the draft rows are added.
                DsVitual=StartUpTrans.DsTrans.Copy();DataRow newRow=StartUpTrans.DsTrans.Tables[0].NewRow();

//Dòng Ma_ct             
                newRow["stt_rec"]=stt_rec_1;
                newRow["ma_ct"]=StartUpTrans.Ma_ct;
//Nếu ngày khóa sổ < ngày chứng từ thì gán bằng ngày chứng từ, ngược lại gán bằng ngày hệ thống

                if (LorlaNor.SysFunc.CheckValidNgayKs(StartupBase.SysObj,txtNgay_ct.dValue)) {newRow["ngay_ct"]=txtNgay_ct.dValue.Date;}
                else {newRow["ngay_ct"]=DateTime.Now.Date;}

//Kiểm tra nếu số dòng ở ds bằng 1 thì lấy ma_nt, ma_qs ở dmctiep ngược lại lấy của row[iRow]

                if (StartUpTrans.DsTrans.Tables[0].Rows.Count==1)
                {
                // With only one header row, currency comes from the voucher-type settings
                // (DmctInfo). Otherwise the currency and series of the row at iRow, the voucher
                // shown before, are carried over.
                newRow["ma_nt"]=StartUpTrans.DmctInfo["ma_nt"];
                newRow["ma_qs"]=GetDMQS(StartupBase.SysObj,StartUpTrans.Ma_ct,Convert.ToDateTime(newRow["ngay_ct"]),StartUpTrans.M_User_Id);
                }
                else
                {
                newRow["ma_nt"]=StartUpTrans.DsTrans.Tables[0].Rows[iRow]["ma_nt"];
                newRow["ma_qs"]=GetDMQS(StartupBase.SysObj,StartUpTrans.Ma_ct,Convert.ToDateTime(newRow["ngay_ct"]),StartUpTrans.M_User_Id,StartUpTrans.DsTrans.Tables[0].Rows[iRow]["ma_qs"].ToString().Trim());
                }

//Nếu Ma_nt trùng với Ma_nt Loai tiền hạch toán thì ty_gia =1 

                if (newRow["ma_nt"].ToString().Trim().Equals(StartUpTrans.M_ma_nt0.Trim()))
                {
                    newRow["ty_gia"]=1;newRow["ty_giaf"]=1;
                }
//Ngược lại tìm Ty_gia và Ty_giaf phụ thuộc vào Ngay_ct, va Ma_nt

                else
                {
                    // ty_giaf is looked up here and ty_gia takes the same rate.
                    newRow["ty_giaf"]=StartUp.GetRates(newRow["ma_nt"].ToString().Trim(), Convert.ToDateTime(newRow["ngay_ct"]).Date);
                    newRow["ty_gia"]=newRow["ty_giaf"];
                }
                // E-invoice state starts cleared: not printed, not processed, no invoice form,
                // serial or number.
                newRow["sl_in"]=0;
                newRow["xu_ly_hddt"] = 0;
                newRow["isrecieve_mail"] = 0;
                newRow["is_show_vat"] = 0;
                newRow["sd_hddt_yn"] = 0;
                newRow["tinh_trang_hddt"] = 0;
                newRow["mau_hddt"] = DBNull.Value;
                newRow["so_seri_hddt"] = DBNull.Value;
                newRow["so_ct_hddt"] = DBNull.Value;
                newRow["is_f5"] = "0";

//Giá trị default ngược với dòng chứng từ

                newRow["status"]=StartUpTrans.DmctInfo["ma_post"];
                newRow["ma_dvcs"]=StartupBase.SysObj.M_ma_dvcs;
                newRow["so_seri"]=StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_seri"];
                newRow["so_dh"]=string.Empty;
                newRow["so_lo"]=string.Empty;
                newRow["dia_chi"]=string.Empty;
                newRow["ma_vv"]=string.Empty;
                newRow["han_tt"]=0;
                newRow["dien_giai"]=string.Empty;
                newRow["t_tien2"]=0;
                newRow["t_tien_nt2"]=0;
                newRow["sua_thue"]=0;
                newRow["sua_tkthue"]=0;
                newRow["sua_tien"]=0;

//Tạo dòng mới lưu chứng từ chi tiết

                DataRow newRow1=StartUpTrans.DsTrans.Tables[1].NewRow();
                newRow1["stt_rec"]=stt_rec_1;
                // stt_rec0 is built by formatting the number 1 with the pattern held in the
                // M_FORMAT_stt_rec0 system variable.
                newRow1["stt_rec0"]=String.Format(StartupBase.SysObj.GetSysVar("M_FORMAT_stt_rec0")+"",1);
                newRow1["ma_ct"]=StartUpTrans.Ma_ct;
                newRow1["ngay_ct"]=(txtNgay_ct.Value==null ? DateTime.Now.Date : txtNgay_ct.dValue.Date);
                newRow1["tien_nt2"]=0;
                newRow1["tien2"]=0;
                newRow1["thue_suati"]=0;
                newRow1["thue_nt"]=0;
                newRow1["thue"]=0;

//Thêm record vào tables
				
                StartUpTrans.DsTrans.Tables[0].Rows.Add(newRow);
                StartUpTrans.DsTrans.Tables[1].Rows.Add(newRow1);

                StartUpTrans.DsTrans.Tables[0].DefaultView.RowFilter="stt_rec= '"+stt_rec_1+"'";
                StartUpTrans.DsTrans.Tables[1].DefaultView.RowFilter="stt_rec= '"+stt_rec_1+"'";

                // iRow_old keeps the previous position so that V_Huy can return to it after
                // dropping the draft.
                iRow_old=iRow;
                iRow=StartUpTrans.DsTrans.Tables[0].Rows.Count-1;

                IsInEditMode.Value=true;

                // The customer name can be typed when M_ong_ba is "1" or when the voucher has no
                // doi_tac_dmkh value.
                CustomerNameFieldEditable.Value = (StartUpTrans.M_ong_ba == "1" || string.IsNullOrEmpty(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["doi_tac_dmkh"].ToString().Trim()));

                IsCanEditHTTT.Value=true; IsCanEditEldeLor.Value=true; IsCanEditNgayBK.Value=true;

//Làm sạch field show và xóa nội dung Focus vào Control Ma_kh
                txtSoDuKH.Text="";txtTen_kh.Text="";

                TabInfo.SelectedIndex=0;

                // Queued at background priority so that it runs after the filter change has
                // reached the bound controls. The series lookup then sets sd_hddt_yn from the
                // series' is_hddt flag before focus moves to the customer code.
                Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(delegate {
                    txtMa_qs.SearchInit();
                    DataRow rowResult = txtMa_qs.RowResult;
                    if (rowResult != null)
                    StartUpTrans.DsTrans.Tables[0].DefaultView[0]["sd_hddt_yn"] = GetSd_hddt_yn(rowResult["is_hddt"]);
                txtMa_kh.IsFocus=true; 
            }));
        }
    }
catch (Exception ex) {ErrorLog.CatchMessage(ex);}
LoadButtonPhatHanh();
}
#endregion New
#region Edit
/// <summary>
/// Enters edit mode on the voucher in view and keeps a copy of it in DsVitual. V_Huy writes that
/// copy back if the edit is cancelled.
/// </summary>
private void V_Sua()
    {

    // With no header rows only a message is shown, but the customer lookup and lost-focus handling
    // after the else block still run.
    if (StartUpTrans.DsTrans.Tables[0].Rows.Count==0) ExMessageBox.Show(800, "Không có dữ liệu!",MessageBoxButton.OK,MessageBoxImage.Asterisk);
    else{

//Cập nhật giá trị Edit Mode

    currActionTask=ActionTask.Edit;
//Focus vào Control Ma_kh

    DsVitual=new DataSet();
    // ToTable copies just the filtered rows. DsVitual.Tables[0] therefore holds the single header,
    // and Tables[1] holds only this voucher's detail lines.
    DsVitual.Tables.Add(StartUpTrans.DsTrans.Tables[0].DefaultView.ToTable());
    DsVitual.Tables.Add(StartUpTrans.DsTrans.Tables[1].DefaultView.ToTable());

    IsInEditMode.Value=true;

    CustomerNameFieldEditable.Value = (StartUpTrans.M_ong_ba == "1" || string.IsNullOrEmpty(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["doi_tac_dmkh"].ToString().Trim()));

    IsInEInvoice.Value=IsEInvoice;
    IsCanEditHTTT.Value=true; IsCanEditEldeLor.Value=true; IsCanEditNgayBK.Value=true;
    // For an e-invoice, payment method, so_bk and ngay_bk stay editable only while they are empty.
    // Once a value exists, that field is locked for this edit.
    if (IsEInvoice && StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ht_tt"].ToString().Trim()!="") {IsCanEditHTTT.Value=false;}
    if (IsEInvoice && StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_bk"].ToString().Trim()!="") {IsCanEditEldeLor.Value=false;}
    if (IsEInvoice && StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ngay_bk"].ToString().Trim()!="") {IsCanEditNgayBK.Value=false;}

    IsVisibilityFieldsXamDataGridBySua_Tien();

    TabInfo.SelectedIndex=0;

    Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background,new Action(delegate{ txtMa_kh.IsFocus=true;}));

    }
    txtMa_kh.SearchInit();
    txtMa_kh_PreviewLostFocus(null, null);
    LoadButtonPhatHanh();

}
#endregion Edit
#region Copy
/// <summary>
/// Does nothing when the voucher in view has no stt_rec. The copy itself happens in
/// _formcopy_Closed, which runs while the modal ShowDialog call is still blocking, before focus is
/// queued.
/// </summary>
private void V_Copy()
    {
if (string.IsNullOrEmpty(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString().Trim())) return;
        currActionTask=ActionTask.Copy;
FrmARCTHD1Copy formcopy=new FrmARCTHD1Copy();
formcopy.Closed+=_formcopy_Closed;
formcopy.ShowDialog();

Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() => {
                txtMa_kh.IsFocus = true;
            }
        ));
LoadButtonPhatHanh();
}
/// <summary>
/// Runs only when the dialog reports isCopy. It duplicates the header at iRow and the detail lines
/// of the voucher in view under a new stt_rec. It uses the dialog's ngay_ct as the new date and
/// clears every field tied to the original invoice.
/// </summary>
private void _formcopy_Closed(object sender, EventArgs e)
{
    if((sender as FrmARCTHD1Copy).isCopy)
    {
    string stt_rec_1 = DataProvider.NewTrans(StartupBase.SysObj,StartUpTrans.Ma_ct,StartUpTrans.Ws_Id);
    if (!string.IsNullOrEmpty(stt_rec_1))
            {
        DsVitual=StartUpTrans.DsTrans.Copy();DataRow newRow=StartUpTrans.DsTrans.Tables[0].NewRow();
        // ItemArray copies every column value, and the lines below then override the ones that
        // must not carry over.
        newRow.ItemArray= StartUpTrans.DsTrans.Tables[0].Rows[iRow].ItemArray;

//Dòng Ma_ct             
        if (StartupBase.SysObj.GetOption("M_SD_HDDT").ToString().Trim() != "1") newRow["sd_hddt_yn"] = 0;
        newRow["tinh_trang_hddt"] = 0;
        newRow["convert_hddt"] = 0;
        newRow["mau_hddt"] = DBNull.Value;
        newRow["so_seri_hddt"] = DBNull.Value;
        newRow["so_ct_hddt"] = DBNull.Value;
        newRow["is_f5"] = "0";
        newRow["so_ct_hddt0"]= DBNull.Value;
        newRow["so_seri_hddt0"]= DBNull.Value;
        newRow["mau_hddt0"]= DBNull.Value;
        newRow["ty_gia_hd"] = DBNull.Value;
        newRow["stt_rec"]=stt_rec_1;

        newRow["ngay_ct"] = FrmARCTHD1Copy.ngay_ct;
        newRow["status"] = (StartUpTrans.DmctInfo)["ma_post"];
        // ten_post is the name of the status whose ma_post equals the voucher type's default post
        // code. The filter uses the code unquoted, so it is compared as a number.
        newRow["ten_post"] = (StartUpTrans.tbStatus.Select("ma_post ="+(StartUpTrans.DmctInfo)["ma_post"].ToString()))[0]["ten_post"];
        // ngay_lct follows the new date only when M_Ngay_lct is "0"; otherwise the source value
        // stays.
        if ((StartUp.M_Ngay_lct.Trim().Equals("0")))
                {
                    newRow["ngay_lct"] = FrmARCTHD1Copy.ngay_ct;
                }
        newRow["sl_in"]=0;
        newRow["xu_ly_hddt"] = 0;
        newRow["gc_dc_hddt"] = string.Empty;
        newRow["isrecieve_mail"] = 0;
        newRow["is_show_vat"] = 0;
        // The series is chosen again for the new date, with the source series passed in. A new
        // so_ct is drawn only when a series is found; otherwise so_ct is left blank.
        newRow["ma_qs"] = GetDMQS(StartupBase.SysObj,StartUpTrans.Ma_ct,Convert.ToDateTime(newRow["ngay_ct"]),StartUpTrans.M_User_Id,newRow["ma_qs"].ToString().Trim());
        if (newRow["ma_qs"].ToString().Trim() != "")
        newRow["so_ct"] = GetNewSoct(StartupBase.SysObj, newRow["ma_qs"].ToString());
        else 
            newRow["so_ct"] = "";
        newRow["ten_kh_thue"] = "";
        newRow["dia_chi"] = "";
        newRow["so_cttmp"] = newRow["so_ct"];
        newRow["so_ct_tt"] = "";

        newRow["so_bk"] = "";
        newRow["ngay_bk"] = DBNull.Value;
        txtMa_qs.SearchInit();
        DataRow rowResult = txtMa_qs.RowResult;
        // When the series in txtMa_qs issues e-invoices, its form and serial are copied in.
        // so_ct_hddt is so_ct padded on the left with spaces to the so_ct field length; for
        // example, "123" with length 12 becomes nine spaces followed by "123".
        if (rowResult != null && GetSd_hddt_yn(rowResult["is_hddt"]) == 1)
        {
            newRow["mau_hddt"] = rowResult["mau_hd"].ToString();
            newRow["so_seri_hddt"] = rowResult["so_seri"].ToString();
            newRow["so_ct_hddt"] = newRow["so_ct"].ToString().Trim().PadLeft(FormTrans.SysO.GetDatabaseFieldLength("so_ct"), ' ');
        }

        StartUpTrans.DsTrans.Tables[0].Rows.Add(newRow);

            int j=1;
            if (StartUpTrans.DsTrans.Tables[1].DefaultView.Count>0)
            {
                // The view filter still points to the source voucher here, so DefaultView[0] gives
                // the source stt_rec whose lines are copied.
                DataRow[] dr3 = StartUpTrans.DsTrans.Tables[1].Select("stt_rec='" +StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString()+ "'");
                foreach (DataRow dy in dr3)
                {
                    DataRow newRow1=StartUpTrans.DsTrans.Tables[1].NewRow();
                    newRow1.ItemArray= dy.ItemArray;
                    

                    newRow1["stt_rec"]=stt_rec_1;
                    // Copied lines are renumbered from 1 in their original order, and their links
                    // to a sales invoice (so_hdb, ngay_hdb, stt_rec_hdb) are cleared.
                    newRow1["stt_rec0"] = String.Format(StartupBase.SysObj.GetSysVar("M_FORMAT_stt_rec0") + "", j++);
                    newRow1["so_hdb"]=DBNull.Value;
                    newRow1["ngay_hdb"]=DBNull.Value;
                    newRow1["stt_rec_hdb"]=DBNull.Value;

                    //Thêm record vào tables
                    StartUpTrans.DsTrans.Tables[1].Rows.Add(newRow1);

                }
                   

            }
            iRow_old=iRow;
            iRow=StartUpTrans.DsTrans.Tables[0].Rows.Count-1;
            StartUpTrans.DsTrans.Tables[0].DefaultView.RowFilter="stt_rec= '"+stt_rec_1+"'";
            StartUpTrans.DsTrans.Tables[1].DefaultView.RowFilter="stt_rec= '"+stt_rec_1+"'";
            // Passing ActionTask.Copy makes updateDmloai clear the goods-type fields on every
            // copied line.
            updateDmloai(StartUpTrans.DsTrans.Tables[1].DefaultView,ActionTask.Copy);

            IsInEditMode.Value=true;

            CustomerNameFieldEditable.Value = (StartUpTrans.M_ong_ba == "1" || string.IsNullOrEmpty(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["doi_tac_dmkh"].ToString().Trim()));

            IsCanEditHTTT.Value=true; IsCanEditEldeLor.Value=true; IsCanEditNgayBK.Value=true;

            IsVisibilityFieldsXamDataGrid(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString());
            

            // IsDataChanged is off while the customer lookup and lost-focus handling run for the
            // copied customer. It is turned back on in a second background dispatch, which runs
            // after this pass. isrecieve_mail is reset and the VAT header data is copied within
            // that window.
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(delegate { 
                txtMa_kh.SearchInit();
                txtMa_kh.IsDataChanged = false;
                txtMa_kh_PreviewLostFocus(txtMa_kh, null);
                StartUpTrans.DsTrans.Tables[0].DefaultView[0]["isrecieve_mail"] = 0;
                CopyVATInfoInPh();
                txtMa_kh.IsFocus=true;
                
                Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() => {
                    txtMa_kh.IsDataChanged = true;
                }));
            }));
            }
    }
}
#endregion Copy
#region Update DmloaiHoaDon
/// <summary>
/// Clears the goods-type and transport/consignor fields on each line whose ma_hh and mau_hd pair,
/// compared after trimming, has no match in v_dmloai3. For Copy no query is made, so every line is
/// cleared. handleFieldsByGoodsTypeTT70 then runs once for the whole view.
/// </summary>
public void updateDmloai(DataView dv,ActionTask act)
{
    DataSet dataSet = null;
    if (act != ActionTask.Copy)
    {
      SqlCommand cmSql = new SqlCommand()
      {
        CommandText = "SELECT * FROM dbo.v_dmloai3"
      };
      dataSet = Sql.ExcuteReader(cmSql);
    }
    foreach (DataRowView drv in dv)
    {
      if (dataSet == null || !dataSet.Tables[0].Rows.Cast<DataRow>().Any((r =>
            {
                if (drv["ma_hh"].ToString().Trim().Equals(r["ma_hh"].ToString().Trim()))
                    return drv["mau_hd"].ToString().Trim().Equals(r["mau_hd"].ToString().Trim());
                return false;
            })))
      {
        drv["ma_loai"] = "";
        drv["so_khung"] = "";
        drv["so_may"] = "";
        drv["bien_kiem_soat_ptvc"] = "";
        drv["ten_nguoi_gui_hang"] = "";
        drv["dc_nguoi_gui_hang"] = "";
        drv["mst_nguoi_gui_hang"] = "";
        drv["sodd_nguoi_gui_hang"] = "";
      }
    }
    handleFieldsByGoodsTypeTT70();
}
#endregion Update DmloaiHoaDon
#region Xoa
/// <summary>
/// A user delete passes 1 to DeleteVoucher's Luu_tbl_xoa argument, while V_Huy discarding a draft
/// passes 0.
/// </summary>
private void V_Xoa()
    {

   Xoa_Vc(1); 
        
    }
/// <summary>
/// Deletes the voucher in view through StartUp.DeleteVoucher and then drops its header and lines
/// from the dataset. It returns at once when the voucher has no stt_rec.
/// </summary>
private void Xoa_Vc(int Luu_tbl_xoa)
{
    if (string.IsNullOrEmpty(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString().Trim())) return;
    // Only View or Load becomes Delete. When called from V_Huy, the Add or Copy state is kept and
    // passed on to DeleteVoucher.
    if ((currActionTask == ActionTask.View)||(currActionTask == ActionTask.Load)) currActionTask=ActionTask.Delete;

     
            try
            {
                string stt_rec = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString();
                // UpdateTkSd13 is called before DeleteVoucher.
                StartUpTrans.UpdateTkSd13(1, 0);
                StartUp.DeleteVoucher(stt_rec, txtMa_qs.Text,currActionTask, this.IsNd51,Luu_tbl_xoa);
                //Xóa dòng trong ds chứng từ
                StartUpTrans.DsTrans.Tables[0].DefaultView.RowFilter="stt_rec= '"+StartUpTrans.DsTrans.Tables[0].Rows[0]["stt_rec"].ToString()+"'";
                StartUpTrans.DsTrans.Tables[1].DefaultView.RowFilter="stt_rec= '"+StartUpTrans.DsTrans.Tables[0].Rows[0]["stt_rec"].ToString()+"'";

                StartUpTrans.DsTrans.Tables[0].Rows.RemoveAt(iRow);

                //Xóa dòng trong ds chi tiết

				if(StartUpTrans.DsTrans.Tables[1].Rows.Count > 0)
                {
                    // Lines are selected by the stt_rec read before the header row was removed.
                    DataRow[] dr3 = StartUpTrans.DsTrans.Tables[1].Select("stt_rec='" + stt_rec + "'");
                    foreach (DataRow dy in dr3)
                    {
                        StartUpTrans.DsTrans.Tables[1].Rows.Remove(dy);
                    }
                }

                if (StartUpTrans.DsTrans.Tables[0].Rows.Count > 0)
                {
                    // After removal, iRow moves back one if it now points past the end. For
                    // example, with 5 rows and iRow 4, there are 4 rows left and iRow becomes 3;
                    // otherwise the same index now shows the following voucher.
                    iRow = iRow > StartUpTrans.DsTrans.Tables[0].Rows.Count-1 ? iRow - 1 : iRow;
                    StartUp.DataFilter(StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"].ToString());
                }
            }
            catch (Exception ex) {ErrorLog.CatchMessage(ex);}
            // The task returns to View even when the delete threw and the error was logged.
            currActionTask=ActionTask.View;
            
            LoadButtonPhatHanh();



}
#endregion Xoa
#region Huy
/// <summary>
/// Leaves edit mode and undoes the pending action. For Edit, the voucher is restored from DsVitual;
/// for Add or Copy, the draft is deleted and the previous voucher is shown again.
/// </summary>
private void V_Huy()
{
   IsInEditMode.Value=false;
    switch (currActionTask)
    {case ActionTask.Edit:
        String stt_rec = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString();
    //kiểm tra records của bảng 2 nếu khác 0 thì delete tất cả records có chung tham chiếu với bảng 1
    if (StartUpTrans.DsTrans.Tables[1].DefaultView.Count > 0)
    {
        // The edited lines are removed first so that Merge can add back exactly the lines saved by
        // V_Sua.
        DataRow[] dr3 = StartUpTrans.DsTrans.Tables[1].Select("stt_rec='" + stt_rec + "'");
        foreach (DataRow dy in dr3)
        {
            StartUpTrans.DsTrans.Tables[1].Rows.Remove(dy);
        }
    }
    // DsVitual.Tables[0] holds only the edited header, so its row 0 is written back over the row
    // at iRow.
    StartUpTrans.DsTrans.Tables[0].Rows[iRow].ItemArray = DsVitual.Tables[0].Rows[0].ItemArray;
    StartUpTrans.DsTrans.Tables[1].Merge(DsVitual.Tables[1]);
    IsVisibilityFieldsXamDataGrid(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString());
     break;
    case ActionTask.Add:
     case ActionTask.Copy:
      //Xóa 1 record dòng của bảng 1, nếu có bảng 2 thì xóa luôn
     Xoa_Vc(0);
     if (StartUpTrans.DsTrans.Tables[0].Rows.Count > 0)
     {
        iRow = iRow_old;
        StartUp.DataFilter(StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"].ToString());
     }
     break;
    }
   TabInfo.SelectedIndex=0;

// A failure to move focus is ignored so that the state reset and button refresh still run.
try {txtMa_kh.IsFocus=true;}catch{}
   currActionTask=ActionTask.View;
LoadButtonPhatHanh();
}
#endregion
#endregion Actions
#region Procedures

            /// <summary>
            /// Sets ty_gia_hd only for vouchers that are not e-invoices. With VND as the accounting
            /// currency, it is 1 for VND and ty_giaf otherwise.
            /// </summary>
            private void setTy_gia_hd(string ma_nt){
                if (!IsEInvoice) {
                    if (StartUpTrans.M_ma_nt0.Equals("VND")){
                        if(ma_nt.Equals("VND")) StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ty_gia_hd"]=1;
                        else StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ty_gia_hd"]=StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ty_giaf"];
                    }else{
                        // With another accounting currency, ty_gia_hd is set to 1 only for VND and
                        // only when M_RELEASED_FC is "1"; in every other case it stays unchanged.
                        if(StartUp.M_RELEASED_FC.Equals("1")){
                            if(ma_nt.Equals("VND")) StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ty_gia_hd"]=1;
                        }
                    }
                }
                
            }
#endregion Procedures
}}

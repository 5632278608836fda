/*
 * Turns the result sets of an import check into error reports for the user. Each method walks a
 * DataSet by table index, and every table at a known position that holds rows is passed to
 * ShowError with a column spec and a title, in Vietnamese when StartupBase.M_LAN is "V" and in
 * English otherwise. Checking goes on after a failure, so every failing table is reported, and the
 * method returns false if any was. Tables missing from the set count as passed. ShowError_PK4 also
 * handles table 26 in one of two ways, chosen by the ChepDe member: with "0" it is an ordinary
 * error; otherwise a frmShow dialog is opened and, if the user continues and nothing else failed,
 * the numbered procedure norsanopbck;3 runs with ChepDe before the method returns true.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using Infragistics.Windows;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Controls;
using Infragistics.Windows.Editors;

using Infragistics.Windows.Editors.Events;
using SmErrorLib;

using NorsaNo;
using LorlaNor;
using SmErrorLib;
using System.Data.Sql;


using DalnoLio;
using Microsoft.SqlServer.Server;
using System.Linq;
using System.Data.SqlTypes;

namespace NorsaNo
{
    internal partial class C_ImportVoucher
     {
        /// <summary>
        /// Returns true only when none of tables 0 to 33 has rows. The message depends on the
        /// table's position alone, so result sets must arrive in exactly this order. For example,
        /// rows in table 3 are reported as customer codes missing from the customer list, whatever
        /// their columns hold.
        /// </summary>
        private static bool ShowError_GL03(System.Data.DataSet ds)
        {
            // Starts true and is only ever set to false below. No block returns early, so with
            // rows in tables 1 and 3 both reports are raised, 1 before 3, and the method returns
            // false.
            bool kq = true;
            // The Count test comes before indexing, so a DataSet with fewer result sets skips the
            // higher checks instead of throwing. An empty DataSet returns true.
            if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
            {
                // The second argument lists the columns to show, separated by semicolons, each as
                // a column name followed by options such as H= for its heading. Here the rows are
                // entry codes duplicated in the Excel data, shown with their unit code.
                if ((StartupBase.M_LAN.Equals("V"))) ShowError(ds.Tables[0], "ma_bt:H=Mã bút toán;ma_dvcs:H=Mã ĐVCS", "Danh sách mã bút toán trùng từ dữ liệu Excel");
                else ShowError(ds.Tables[0], "ma_bt:H=Entry code;ma_dvcs:H=Unit code", "The duplicate entry code from Excel data");
            
                kq = false;
            }

            // Tables 1 and 2 cover debit and credit accounts that the message describes as absent
            // from the account list or as summary accounts. Tables 17 and 18 below carry a
            // separate not-a-detail-account message for the same two columns.
            if (ds.Tables.Count > 1 && ds.Tables[1].Rows.Count > 0)
            {
                if ((StartupBase.M_LAN.Equals("V"))) ShowError(ds.Tables[1], "tk_no:H=Tài khoản nợ;ma_dvcs:H=Mã ĐVCS", "Danh sách tài khoản nợ không có trong danh mục tài khoản hoặc là tài khoản tổng hợp");
                else ShowError(ds.Tables[1], "tk_no:H=Debit account;ma_dvcs:H=Unit code", "List of no debit account in the chart of accounts or consolidated accounts");  
            
                kq = false;
            }

            if (ds.Tables.Count > 2 && ds.Tables[2].Rows.Count > 0)
            {
                if ((StartupBase.M_LAN.Equals("V"))) ShowError(ds.Tables[2], "tk_co:H=Tài khoản có;ma_dvcs:H=Mã ĐVCS", "Danh sách tài khoản có không có trong danh mục tài khoản hoặc là tài khoản tổng hợp");
                else ShowError(ds.Tables[2], "tk_co:H=Credit account;ma_dvcs:H=Unit code", "List of no credit account in the chart of accounts or consolidated accounts");
             
                kq = false;
            }

            if (ds.Tables.Count > 3 && ds.Tables[3].Rows.Count > 0)
            {
                // Tables 3 to 10 each report one code column not found in its list: customer,
                // project, department, fee, product, manufacturing order, sales order and purchase
                // order, each shown beside ma_dvcs.
                if ((StartupBase.M_LAN.Equals("V"))) ShowError(ds.Tables[3], "ma_kh:H=Mã khách hàng;ma_dvcs:H=Mã ĐVCS", "Danh sách mã khách hàng không có trong danh mục Khách hàng");
                else ShowError(ds.Tables[3], "ma_kh:H=Customer code;ma_dvcs:H=Unit code", "Customer code not in the list of customer code");
                kq = false;
            }

            if (ds.Tables.Count > 4 && ds.Tables[4].Rows.Count > 0)
            {
                if ((StartupBase.M_LAN.Equals("V"))) ShowError(ds.Tables[4], "ma_vv:H=Mã vụ việc;ma_dvcs:H=Mã ĐVCS", "Danh sách mã vụ việc không có trong danh mục vụ việc");
                else ShowError(ds.Tables[4], "ma_vv:H=Project code;ma_dvcs:H=Unit code", "Project code not in the list of project code");
                kq = false;
            }

            if (ds.Tables.Count > 5 && ds.Tables[5].Rows.Count > 0)
            {
                if ((StartupBase.M_LAN.Equals("V"))) ShowError(ds.Tables[5], "ma_bpht:H=Mã bpht;ma_dvcs:H=Mã ĐVCS", "Danh sách mã bpht không có trong danh mục bpht");
                else ShowError(ds.Tables[5], "ma_bpht:H=Dept. code;ma_dvcs:H=Unit code", "Dept. code not in the list of dept. code");
                    
                kq = false;
            }

            if (ds.Tables.Count > 6 && ds.Tables[6].Rows.Count > 0)
            {
                if ((StartupBase.M_LAN.Equals("V"))) ShowError(ds.Tables[6], "ma_phi:H=Mã phí;ma_dvcs:H=Mã ĐVCS", "Danh sách mã phí không có trong danh mục phí");
                else ShowError(ds.Tables[6], "ma_phi:H=Fee code;ma_dvcs:H=Unit code", "Fee code not in the list of fee code");           
            
                kq = false;
            }

            if (ds.Tables.Count > 7 && ds.Tables[7].Rows.Count > 0)
            {
                if ((StartupBase.M_LAN.Equals("V"))) ShowError(ds.Tables[7], "ma_sp:H=Mã sản phẩm;ma_dvcs:H=Mã ĐVCS", "Danh sách mã sản phẩm không có trong danh mục sản phầm");
                else ShowError(ds.Tables[7], "ma_sp:H=Product code;ma_dvcs:H=Unit code", "Product code not in the list of product code");
                
                kq = false;
            }

            if (ds.Tables.Count > 8 && ds.Tables[8].Rows.Count > 0)
            {
                if ((StartupBase.M_LAN.Equals("V"))) ShowError(ds.Tables[8], "so_lsx:H=Lệnh sản xuất;ma_dvcs:H=Mã ĐVCS", "Danh sách lệnh sản xuất không có trong danh mục lệnh sản xuất");
                else ShowError(ds.Tables[8], "so_lsx:H=MO no.;ma_dvcs:H=Unit code", "MO no. not in the list of MO no.");
                kq = false;
            }

            if (ds.Tables.Count > 9 && ds.Tables[9].Rows.Count > 0)
            {
                if ((StartupBase.M_LAN.Equals("V"))) ShowError(ds.Tables[9], "ma_hd:H=Đơn hàng bán;ma_dvcs:H=Mã ĐVCS", "Danh sách đơn hàng bán không có trong danh mục đơn hàng bán");
                else ShowError(ds.Tables[9], "ma_hd:H=SO code;ma_dvcs:H=Unit code", "SO code not in the list of SO code");
               
                kq = false;
            }

            if (ds.Tables.Count > 10 && ds.Tables[10].Rows.Count > 0)
            {
                if ((StartupBase.M_LAN.Equals("V"))) ShowError(ds.Tables[10], "ma_hdm:H=Đơn hàng mua;ma_dvcs:H=Mã ĐVCS", "Danh sách đơn hàng mua không có trong danh mục đơn hàng mua");
                else ShowError(ds.Tables[10], "ma_hdm:H=PO code;ma_dvcs:H=Unit code", "PO code not in the list of PO code");  
                
                kq = false;
            }

            if (ds.Tables.Count > 11 && ds.Tables[11].Rows.Count > 0)
            {
                if ((StartupBase.M_LAN.Equals("V"))) ShowError(ds.Tables[11], "ma_dvcs:H=Mã dvcs;ma_dvcs:H=Mã ĐVCS", "Danh sách mã đvcs không có trong danh mục ĐVCS");
                else ShowError(ds.Tables[11], "ma_dvcs:H=Unit code;ma_dvcs:H=Unit code", "Unit code not in the list of unit code");
               
                kq = false;
            }

            if (ds.Tables.Count > 12 && ds.Tables[12].Rows.Count > 0)
            {
                // Table 12, and tables 24 to 31 further down, concern blank fields rather than
                // unknown codes.
                if ((StartupBase.M_LAN.Equals("V"))) ShowError(ds.Tables[12], "ten_bt:H=Tên bút toán;ma_dvcs:H=Mã ĐVCS", "Tên bút toán không được để trống!");
                else ShowError(ds.Tables[12], "ten_bt:H=Entry name;ma_dvcs:H=Unit code", "Entry name cannot be left blank!");
               
                kq = false;
            }

            if (ds.Tables.Count > 13 && ds.Tables[13].Rows.Count > 0)
            {
                // Tables 13 to 16 report a currency code and free codes 1 to 3 that are not in
                // their lists, each again paired with the unit code.
                if ((StartupBase.M_LAN.Equals("V"))) ShowError(ds.Tables[13], "ma_nt:H=Mã ngoại tệ;ma_dvcs:H=Mã ĐVCS", "Mã ngoại tệ không có trong danh mục ngoại tệ!");
                else ShowError(ds.Tables[13], "ma_nt:H=Currency code;ma_dvcs:H=Unit code", "Currency code not in the currency list!");
             
                kq = false;
            }

            if (ds.Tables.Count > 14 && ds.Tables[14].Rows.Count > 0)
            {
                if ((StartupBase.M_LAN.Equals("V"))) ShowError(ds.Tables[14], "ma_td:H=Mã tự do;ma_dvcs:H=Mã ĐVCS", "Mã tự do không có trong danh mục tự do!");
                else ShowError(ds.Tables[14], "ma_td:H=Free code;ma_dvcs:H=Unit code", "Free code not in the free list!");             
            
                kq = false;
            }

            if (ds.Tables.Count > 15 && ds.Tables[15].Rows.Count > 0)
            {
                if ((StartupBase.M_LAN.Equals("V"))) ShowError(ds.Tables[15], "ma_td2:H=Mã tự do 2;ma_dvcs:H=Mã ĐVCS", "Mã tự do 2 không có trong danh mục tự do 2!");
                else ShowError(ds.Tables[15], "ma_td2:H=Free code 2;ma_dvcs:H=Unit code", "Free code 2 not in the free list 2!");             
         
                kq = false;
            }

            if (ds.Tables.Count > 16 && ds.Tables[16].Rows.Count > 0)
            {
                if ((StartupBase.M_LAN.Equals("V"))) ShowError(ds.Tables[16], "ma_td3:H=Mã tự do 3;ma_dvcs:H=Mã ĐVCS", "Mã tự do 3 không có trong danh mục tự do 3!");
                else ShowError(ds.Tables[16], "ma_td3:H=Free code 3;ma_dvcs:H=Unit code", "Free code 3 not in the free list 3!");
               
                kq = false;
            }

            if (ds.Tables.Count > 17 && ds.Tables[17].Rows.Count > 0)
            {
                // Tables 17 and 18 are raised separately from tables 1 and 2, so an account can
                // appear in more than one report in the same run.
                if ((StartupBase.M_LAN.Equals("V"))) ShowError(ds.Tables[17], "tk_no:H=TK nợ;ma_dvcs:H=Mã ĐVCS", "Tài khoản nợ không phải là tk chi tiết!");
                else ShowError(ds.Tables[17], "tk_no:H=Debit account;ma_dvcs:H=Unit code", "Debit account is not a detailed account!");
             
                kq = false;
            }

            if (ds.Tables.Count > 18 && ds.Tables[18].Rows.Count > 0)
            {
                if ((StartupBase.M_LAN.Equals("V"))) ShowError(ds.Tables[18], "tk_co:H=TK có;ma_dvcs:H=Mã ĐVCS", "Tài khoản có không phải là tk chi tiết!");
                else ShowError(ds.Tables[18], "tk_co:H=Credit account;ma_dvcs:H=Unit code", "Credit account is not a detailed account!");
                kq = false;
            }

            if (ds.Tables.Count > 19 && ds.Tables[19].Rows.Count > 0)
            {
                // Tables 19 and 20 report a start year or start period that is not below its end
                // value. Only the start column is listed, so the end value does not appear in the
                // report.
                if ((StartupBase.M_LAN.Equals("V"))) ShowError(ds.Tables[19], "nam_bd:H=Năm bắt đầu;ma_dvcs:H=Mã ĐVCS", "Năm bắt đầu phải nhỏ hơn năm kết thúc!");
                else ShowError(ds.Tables[19], "nam_bd:H=Start year;ma_dvcs:H=Unit code", "The starting year must be less than the ending year!");

                kq = false;
            }

            if (ds.Tables.Count > 20 && ds.Tables[20].Rows.Count > 0)
            {
                if ((StartupBase.M_LAN.Equals("V"))) ShowError(ds.Tables[20], "ky_bd:H=Kỳ bắt đầu;ma_dvcs:H=Mã ĐVCS", "Kỳ bắt đầu phải nhỏ hơn kỳ kết thúc!");
                else ShowError(ds.Tables[20], "ky_bd:H=Start period;ma_dvcs:H=Unit code", "The starting period must be less than the ending period!");
              
                kq = false;
            }
            if (ds.Tables.Count > 21 && ds.Tables[21].Rows.Count > 0)
            {
                // Tables 21 and 22 report a start or end period that the message says must be a
                // month of the year.
                if ((StartupBase.M_LAN.Equals("V"))) ShowError(ds.Tables[21], "ky_bd:H=Kỳ bắt đầu;ma_dvcs:H=Mã ĐVCS", "Kỳ bắt đầu phải là 1 tháng trong năm!");
                else ShowError(ds.Tables[21], "ky_bd:H=Start period;ma_dvcs:H=Unit code", "The starting period must be 1 month in the year!");
                kq = false;
            }
            if (ds.Tables.Count > 22 && ds.Tables[22].Rows.Count > 0)
            {
                if ((StartupBase.M_LAN.Equals("V"))) ShowError(ds.Tables[22], "ky_kt:H=Kỳ kết thúc;ma_dvcs:H=Mã ĐVCS", "Kỳ kết thúc phải là 1 tháng trong năm!");
                else ShowError(ds.Tables[22], "ky_kt:H=End period;ma_dvcs:H=Unit code", "The ending period must be 1 month in the year!");
                kq = false;
            }
            if (ds.Tables.Count > 23 && ds.Tables[23].Rows.Count > 0)
            {
                // Table 23 reports an invalid number of allocation periods in so_ky_pb.
                if ((StartupBase.M_LAN.Equals("V"))) ShowError(ds.Tables[23], "so_ky_pb:H=Số kỳ pb;ma_dvcs:H=Mã ĐVCS", "Số kỳ phân bổ không hợp lệ!");
                else ShowError(ds.Tables[23], "so_ky_pb:H=Allocation periods;ma_dvcs:H=Unit code", "Invalid allocation period!");

                kq = false;
            }
            if (ds.Tables.Count > 24 && ds.Tables[24].Rows.Count > 0)
            {
                // From table 24 onward the spec lists only the one field, without the unit code,
                // so rows with a blank entry code are identified by nothing else.
                if ((StartupBase.M_LAN.Equals("V"))) ShowError(ds.Tables[24], "ma_bt:H=Mã bút toán", "Mã bút toán không được để trống!");
                else ShowError(ds.Tables[24], "ma_bt:H=Entry code", "Entry code cannot be left blank!");

                kq = false;
            }

            if (ds.Tables.Count > 25 && ds.Tables[25].Rows.Count > 0)
            {
                if ((StartupBase.M_LAN.Equals("V"))) ShowError(ds.Tables[25], "ma_nt:H=Mã ngoại tệ", "Mã ngoại tệ không được để trống!");
                else ShowError(ds.Tables[25], "ma_nt:H=Currency code", "Currency code cannot be left blank!");

                kq = false;
            }
            if (ds.Tables.Count > 26 && ds.Tables[26].Rows.Count > 0)
            {
                if ((StartupBase.M_LAN.Equals("V"))) ShowError(ds.Tables[26], "ky_bd:H=Kỳ bắt đầu", "Kỳ bắt đầu không được để trống!");
                else ShowError(ds.Tables[26], "ky_bd:H=Start period", "Start period cannot be left blank!");

                kq = false;
            }
            if (ds.Tables.Count > 27 && ds.Tables[27].Rows.Count > 0)
            {
                if ((StartupBase.M_LAN.Equals("V"))) ShowError(ds.Tables[27], "nam_bd:H=Năm bắt đầu", "Năm bắt đầu không được để trống!");
                else ShowError(ds.Tables[27], "nam_bd:H=Start year", "Start year cannot be left blank!");

                kq = false;
            }
            if (ds.Tables.Count > 28 && ds.Tables[28].Rows.Count > 0)
            {
                if ((StartupBase.M_LAN.Equals("V"))) ShowError(ds.Tables[28], "ky_kt:H=Kỳ kết thúc", "Kỳ kết thúc không được để trống!");
                else ShowError(ds.Tables[28], "ky_kt:H=End period", "End period cannot be left blank!");

                kq = false;
            }
            if (ds.Tables.Count > 29 && ds.Tables[29].Rows.Count > 0)
            {
                if ((StartupBase.M_LAN.Equals("V"))) ShowError(ds.Tables[29], "nam_kt:H=Năm kết thúc", "Năm kết thúc không được để trống!");
                else ShowError(ds.Tables[29], "nam_kt:H=End year", "End year cannot be left blank!");

                kq = false;
            }
            if (ds.Tables.Count > 30 && ds.Tables[30].Rows.Count > 0)
            {
                if ((StartupBase.M_LAN.Equals("V"))) ShowError(ds.Tables[30], "ma_nt:H=Tài khoản nợ", "Tài khoản nợ không được để trống!");
                else ShowError(ds.Tables[30], "ma_nt:H=Debit account", "Debit account cannot be left blank!");

                kq = false;
            }
            if (ds.Tables.Count > 31 && ds.Tables[31].Rows.Count > 0)
            {
                if ((StartupBase.M_LAN.Equals("V"))) ShowError(ds.Tables[31], "ma_nt:H=Tài khoản có", "Tài khoản có không được để trống!");
                else ShowError(ds.Tables[31], "ma_nt:H=Credit account", "Credit account cannot be left blank!");
              
                kq = false;
            }

            if (ds.Tables.Count > 32 && ds.Tables[32].Rows.Count > 0)
            {
                // Table 32 lists entry codes whose existing entry already has postings and
                // therefore may not be overwritten. Table 33 lists entry codes that already exist.
                // Both fail the check like any other table.
                if ((StartupBase.M_LAN.Equals("V"))) ShowError(ds.Tables[32], "ma_bt:H=Mã bút toán;ma_dvcs:H=Mã đơn vị cơ sở", "Đã có phát sinh không được chép đè bút toán!");
                else ShowError(ds.Tables[32], "ma_bt:H=Entry Code;ma_dvcs:H=Unit code", "There has been a transaction that cannot be overwritten!");
                
                kq = false;
            }
            if (ds.Tables.Count > 33 && ds.Tables[33].Rows.Count > 0)
            {
                if ((StartupBase.M_LAN.Equals("V"))) ShowError(ds.Tables[33], "ma_bt:H=Mã bút toán;ma_dvcs:H=Mã đơn vị cơ sở", "Đã tồn tại mã bút toán!");
                    else ShowError(ds.Tables[33], "ma_bt:H=Entry Code;ma_dvcs:H=Unit code", "Entry code already exists!");
                kq = false;
            }
            // Reached only after every table has been checked, so all reports have been raised
            // before the caller sees the result.
            return kq;
        }

        /// <summary>
        /// Follows the same pattern as ShowError_GL03 for a different result-set layout, checking
        /// tables 0 to 26. Table 0 is also gated on its first column name, and table 26 may end in
        /// a dialog and a database call. When ChepDe is not "0", the last block assigns kq
        /// outright: false if earlier tables failed, true only after the procedure has run.
        /// </summary>
        private static bool ShowError_PK4(System.Data.DataSet ds)
        {
            // Same accumulator as in ShowError_GL03. Only the table 26 block below can leave it
            // true after a user decision.
            bool kq = true;
            // This if has no braces, so its body is only the nested if. The check on table 1 runs
            // whatever the table count is.
            if (ds.Tables.Count > 0 )
           
                if(ds.Tables[0].Rows.Count > 0 && ds.Tables[0].Columns[0].ColumnName == "ma_vv")
                {
                    if ((StartupBase.M_LAN.Equals("V"))) ShowError(ds.Tables[0], "ma_vv:H=Mã dự án", "Danh sách mã dự án không có trong danh mục dự án");
                    else ShowError(ds.Tables[0], "ma_vv:H=Project code", "List of project code is not in the list of projects");
                
                    kq = false;
                }
                


            // Tables 1 to 13 follow the GL03 pattern but list only the code column, with no unit
            // code beside it.
            if (ds.Tables.Count > 1 && ds.Tables[1].Rows.Count > 0)
            {
                if ((StartupBase.M_LAN.Equals("V"))) ShowError(ds.Tables[1], "ma_dvcs:H=Mã ĐVCS", "Danh sách mã ĐVCS không có trong danh mục ĐVCS");
                else ShowError(ds.Tables[1], "ma_dvcs:H=Unit code", "Unit code list is not in the list of Unit code");
                
                kq = false;
            }

            if (ds.Tables.Count > 2 && ds.Tables[2].Rows.Count > 0)
            {
                if ((StartupBase.M_LAN.Equals("V"))) ShowError(ds.Tables[2], "ma_dt:H=Mã đối tượng", "Danh sách mã không hợp lệ");
                else ShowError(ds.Tables[2], "ma_dt:H=Objects", "List of invalid codes");
                
                kq = false;
            }

            if (ds.Tables.Count > 3 && ds.Tables[3].Rows.Count > 0)
            {
                // Tables 3, 4 and 5 report blank values: the stt_kcck serial number, the voucher
                // book, and the voucher number.
                if ((StartupBase.M_LAN.Equals("V"))) ShowError(ds.Tables[3], "stt_kcck:H=Stt", "Danh sách stt rỗng");
                else ShowError(ds.Tables[3], "stt_kcck:H=No.", "List of empty serial numbers");
                
                kq = false;
            }

            if (ds.Tables.Count > 4 && ds.Tables[4].Rows.Count > 0)
            {
                if ((StartupBase.M_LAN.Equals("V"))) ShowError(ds.Tables[4], "ma_qs:H=Stt", "Danh sách quyển chứng từ bị trống");
                else ShowError(ds.Tables[4], "ma_qs:H=No.", "List of empty vouchers");
                
                kq = false;
            }

            if (ds.Tables.Count > 5 && ds.Tables[5].Rows.Count > 0)
            {
                // Because the voucher number is blank here, the rows are identified by voucher
                // date and book as well. Among these specs the :D option appears only on ngay_ct
                // columns.
                if ((StartupBase.M_LAN.Equals("V"))) ShowError(ds.Tables[5], "ngay_ct:H=Ngày c.từ:D;ma_qs:H=Quyển c.từ;so_ct:H=Số chứng từ", "Danh sách số chứng từ bị trống");
                else ShowError(ds.Tables[5], "ngay_ct:H=Voucher date:D;ma_qs:H=Book no.;so_ct:H=Voucher no.", "List of blank voucher numbers");
                
                kq = false;
            }

            if (ds.Tables.Count > 6 && ds.Tables[6].Rows.Count > 0)
            {
                if ((StartupBase.M_LAN.Equals("V"))) ShowError(ds.Tables[6], "ma_sp:H=Mã sản phẩm", "Danh sách mã sản phẩm không có trong danh mục sản phẩm");
                else ShowError(ds.Tables[6], "ma_sp:H=Product code", "List product code is not in the list of products");
               
                kq = false;
            }

            if (ds.Tables.Count > 7 && ds.Tables[7].Rows.Count > 0)
            {
                if ((StartupBase.M_LAN.Equals("V"))) ShowError(ds.Tables[7], "ma_bpht:H=Mã bộ phận hạch toán", "Danh sách mã bộ phận hạch toán không có trong danh mục bộ phận hạch toán");
                else ShowError(ds.Tables[7], "ma_bpht:H=Dept ID", "List the accounting department code is not in the list of the accounting department");
                
                kq = false;
            }

            if (ds.Tables.Count > 8 && ds.Tables[8].Rows.Count > 0)
            {
                if ((StartupBase.M_LAN.Equals("V"))) ShowError(ds.Tables[8], "ma_hd:H=Số đh bán", "Danh sách số đh bán không có trong danh mục đh bán");
                else ShowError(ds.Tables[8], "ma_hd:H=SO no.", "List of SO no. doesn't exist in the list of SO");
                
                kq = false;
            }

            if (ds.Tables.Count > 9 && ds.Tables[9].Rows.Count > 0)
            {
                if ((StartupBase.M_LAN.Equals("V"))) ShowError(ds.Tables[9], "ma_hdm:H=Số đh mua", "Danh sách số đh mua không có trong danh mục đh mua");
                else ShowError(ds.Tables[9], "ma_hdm:H=PO no.", "List of PO no. doesn't exist in the list of PO");
                
                kq = false;
            }

            if (ds.Tables.Count > 10 && ds.Tables[10].Rows.Count > 0)
            {
                // Tables 10 to 13 report free codes 1 to 3 and fee codes that are missing from
                // their lists.
                if ((StartupBase.M_LAN.Equals("V"))) ShowError(ds.Tables[10], "ma_td:H=Mã tự do 1", "Danh sách mã tự do 1 không có trong danh mục tự do 1");
                else ShowError(ds.Tables[10], "ma_td:H=Free code 1", "List of free codes 1 are not included in the list of free codes 1");
                
                kq = false;
            }

            if (ds.Tables.Count > 11 && ds.Tables[11].Rows.Count > 0)
            {
                if ((StartupBase.M_LAN.Equals("V"))) ShowError(ds.Tables[11], "ma_td2:H=Mã tự do 2", "Danh sách mã tự do 2 không có trong danh mục tự do 2");
                else ShowError(ds.Tables[11], "ma_td2:H=Mã tự do 2", "Danh sách mã tự do 2 không có trong danh mục tự do 2");
               
                kq = false;
            }

            if (ds.Tables.Count > 12 && ds.Tables[12].Rows.Count > 0)
            {
                if ((StartupBase.M_LAN.Equals("V"))) ShowError(ds.Tables[12], "ma_td3:H=Mã tự do 3", "Danh sách mã tự do 3 không có trong danh mục tự do 3");
                else ShowError(ds.Tables[12], "ma_td3:H=Free code 3", "List of free codes 3 are not included in the list of free codes 3");
                
                kq = false;
            }

            if (ds.Tables.Count > 13 && ds.Tables[13].Rows.Count > 0)
            {
                if ((StartupBase.M_LAN.Equals("V"))) ShowError(ds.Tables[13], "ma_phi:H=Mã phí", "Danh sách mã phí không có trong danh mục phí");
                else ShowError(ds.Tables[13], "ma_phi:H=Fee code", "List of fee code is not in the list of fee");
                
                kq = false;
            }
            if (ds.Tables.Count > 14 && ds.Tables[14].Rows.Count > 0)
            {
                // Table 14 reports entries with a blank name.
                if ((StartupBase.M_LAN.Equals("V"))) ShowError(ds.Tables[14], "ten_bt:H=Tên bút toán", "Danh sách tên bút toán bị trống");
                else ShowError(ds.Tables[14], "ten_bt:H=Entry name", "The list of entry names is empty");
              
                kq = false;
            }
            if (ds.Tables.Count > 15 && ds.Tables[15].Rows.Count > 0)
            {
                // Tables 15 and 18 to 24 each report one column whose value failed validation:
                // collection account, debit account, collection object, calculation method,
                // factor, allocation type, status and credit account.
                if ((StartupBase.M_LAN.Equals("V"))) ShowError(ds.Tables[15], "tk_no:H=Tk tập hợp để pb", "Danh sách Tk tập hợp để pb không hợp lệ");
                else ShowError(ds.Tables[15], "tk_no:H=Account", "List of accounts set for invalid allocation");

                kq = false;
            }

            if (ds.Tables.Count > 16 && ds.Tables[16].Rows.Count > 0)
            {
                // Table 16 adds the tien_pb amount column to the voucher key, with further options
                // after its heading. Per the message, the rows are lines whose allocation is
                // entered by hand but carry no amount.
                if ((StartupBase.M_LAN.Equals("V"))) ShowError(ds.Tables[16], "ngay_ct:H=Ngày c.từ:D;ma_qs:H=Quyển c.từ;so_ct:H=Số chứng từ;tien_pb:130:h=Tiền pb:N0:I0", "Danh sách dòng có các tính tiền phân bổ tự nhập nhưng không nhập tiền phân bổ");
                else ShowError(ds.Tables[16], "ngay_ct:H=Voucher date:D;ma_qs:H=Book no.;so_ct:H=Voucher no.;tien_pb:130:h=Amount:N0:I0", "List of lines with auto-entered allocation calculations but no allocation entered");
                
                kq = false;
            }

            if (ds.Tables.Count > 17 && ds.Tables[17].Rows.Count > 0)
            {
                // Table 17 shows the debit and credit account lists and the factor-based lists for
                // each voucher, since the message covers any of them being blank.
                if ((StartupBase.M_LAN.Equals("V"))) ShowError(ds.Tables[17], "ngay_ct:H=Ngày c.từ:D;ma_qs:H=Quyển c.từ;so_ct:H=Số chứng từ;ds_tk_no:H=Ds tk nợ;ds_tk_co:H=Ds tk có;ds_tk_hs_no:H=Ds tk nợ tính hệ số;ds_tk_hs_co:H=Ds tk có tính hệ số", "Danh sách tài khoản nợ, có bị trống");
                else ShowError(ds.Tables[17], "ngay_ct:H=Voucher date:D;ma_qs:H=Book no.;so_ct:H=Voucher no.;ds_tk_no:H=Debit list;ds_tk_co:H=Credit list;ds_tk_hs_no:H=Ds tk nợ tính hệ số;ds_tk_hs_co:H=Ds tk có tính hệ số", "The list of debit and credit accounts is empty");
             
                kq = false;
            }

            if (ds.Tables.Count > 18 && ds.Tables[18].Rows.Count > 0)
            {
                if ((StartupBase.M_LAN.Equals("V"))) ShowError(ds.Tables[18], "tk_no_ct:H=Tk nợ", "Danh sách tk nợ không hợp lệ");
                else ShowError(ds.Tables[18], "tk_no_ct:H=Debit account", "List of invalid debit accounts");
                
                kq = false;
            }

            if (ds.Tables.Count > 19 && ds.Tables[19].Rows.Count > 0)
            {
                if ((StartupBase.M_LAN.Equals("V"))) ShowError(ds.Tables[19], "doi_tuong:H=Đối tượng tập hợp", "Danh sách đối tượng tập hợp không hợp lệ");
                else ShowError(ds.Tables[19], "doi_tuong:H=Objects", "List of invalid objects");

                kq = false;
            }

            if (ds.Tables.Count > 20 && ds.Tables[20].Rows.Count > 0)
            {
                if ((StartupBase.M_LAN.Equals("V"))) ShowError(ds.Tables[20], "cach_pb:H=Cách tính tiền pb", "Danh sách cách tính tiền pb không hợp lệ");
                else ShowError(ds.Tables[20], "cach_pb:H=Cal amount method", "List of invalid allocation calculation methods");

                kq = false;
            }

            if (ds.Tables.Count > 21 && ds.Tables[21].Rows.Count > 0)
            {
                if ((StartupBase.M_LAN.Equals("V"))) ShowError(ds.Tables[21], "cach_hs:H=Hệ số pb", "Danh sách hệ số pb không hợp lệ");
                else ShowError(ds.Tables[21], "cach_hs:H=Rate", "List of invalid allocation factors");

                kq = false;
            }

            if (ds.Tables.Count > 22 && ds.Tables[22].Rows.Count > 0)
            {
                if ((StartupBase.M_LAN.Equals("V"))) ShowError(ds.Tables[22], "loai_pb:H=Loại pb", "Danh sách loại pb không hợp lệ");
                else ShowError(ds.Tables[22], "loai_pb:H=Allocate type", "List of invalid allocation types");

                kq = false;
            }

            if (ds.Tables.Count > 23 && ds.Tables[23].Rows.Count > 0)
            {
                if ((StartupBase.M_LAN.Equals("V"))) ShowError(ds.Tables[23], "trang_thai:H=Trạng thái", "Danh sách trạng thái không hợp lệ");
                else ShowError(ds.Tables[23], "trang_thai:H=Status", "List of invalid status");

                kq = false;
            }

            if (ds.Tables.Count > 24 && ds.Tables[24].Rows.Count > 0)
            {
                if ((StartupBase.M_LAN.Equals("V"))) ShowError(ds.Tables[24], "tk_co:H=Tk có", "Danh sách tk có không hợp lệ");
                else ShowError(ds.Tables[24], "tk_co:H=Credit acct.", "List of invalid credit accounts");

                kq = false;
            }

            if (ds.Tables.Count > 25 && ds.Tables[25].Rows.Count > 0)
            {
                // Table 25 lists vouchers that already have postings and so may not be
                // overwritten. Unlike table 26, it is never offered for continuation.
                if ((StartupBase.M_LAN.Equals("V"))) ShowError(ds.Tables[25], "ngay_ct:H=Ngày c.từ:D;ma_qs:H=Quyển c.từ;so_ct:H=Số chứng từ", "Danh sách bút toán đã có phát sinh không được chép đè");
                else ShowError(ds.Tables[25], "ngay_ct:H=Voucher date:D;ma_qs:H=Book no.;so_ct:H=Voucher no.", "List of existing transactions that cannot be overwritten");

                kq = false;
            }
            // Table 26 holds journal entries that already exist. How it is handled depends on the
            // string member ChepDe, which is also passed to the procedure below.
            if (ds.Tables.Count > 26 && ds.Tables[26].Rows.Count > 0)
            {
                // dd receives the column spec and de the title. Both are filled for the current
                // language before use.
                string dd = "";
                string de = "";

                // Trim makes a padded " 0 " count as "0". In that case existing entries are a
                // plain error with no option to continue.
                if(ChepDe.Trim().Equals("0"))
                {
                    if (ds.Tables.Count > 26 && ds.Tables[26].Rows.Count > 0)
                    {

                        if (StartupBase.M_LAN.Equals("V"))
                        {
                            dd = "ngay_ct:H=Ngày c.từ:D;ma_qs:H=Quyển c.từ;so_ct:H=Số chứng từ";
                            de = "Danh sách bút toán đã tồn tại";
                        }
                        else
                        {
                            dd = "ngay_ct:H=Voucher date:D;ma_qs:H=Book no.;so_ct:H=Voucher no.";
                            de = "List of existing journal entries";
                        }
                        // Uses the same argument order as every other block: table, then column
                        // spec, then title.
                        ShowError(ds.Tables[26], dd, de);
                        kq = false;
                    }
                }

                else
                {
                    // Any other ChepDe value gives the user a choice.
                    if (StartupBase.M_LAN.Equals("V"))
                    {
                        // The spec adds a leading stt_new column ahead of the voucher date, book
                        // and number.
                        dd = "stt_new:45:h=Stt:N;ngay_ct:H=Ngày c.từ:D;ma_qs:H=Quyển c.từ;so_ct:H=Số chứng từ";
                        de = "Danh sách bút toán đã tồn tại";
                    }
                    else
                    {
                        dd = "stt_new:45:h=No.:N;ngay_ct:H=Voucher date:D;ma_qs:H=Book no.;so_ct:H=Voucher no.";
                        de = "List of existing journal entries";
                    }

                    // Clears Topmost on the shared waiting window so that it does not stay above
                    // the dialog opened next.
                    StartUp.waiting.Topmost = false;
       
                    // frmShow takes the title before the spec, the reverse of ShowError's order,
                    // so de and dd must stay in this order.
                    frmShow f = new frmShow(ds.Tables[26], de, dd);
                    // When isShowAllErr is true the dialog is not shown. The decision below then
                    // rests on whatever isContinute holds on a form that was never displayed.
                    if(!isShowAllErr) f.ShowDialog();

                    // Continuing runs the overwrite in the database only when tables 0 to 25 all
                    // passed, and then sets kq to true. Declining, or any earlier failure, fails
                    // the check.
                    if (kq && f.isContinute)
                    {
                        // Opens a separate connection from GetConnectionString(500000) used only
                        // for this one call.
                        SqlConnection conn_ = new SqlConnection(GetConnectionString(500000));
                        conn_.Open();
                        SqlCommand sql_ = new SqlCommand();
                        // The ;3 suffix calls procedure number 3 of the numbered procedure group
                        // norsanopbck.
                        sql_.CommandText = "EXEC [norsanopbck];3 @chep_de";
                        // ChepDe goes to the procedure as it stands, untrimmed, so any padding
                        // accepted by the Trim test above is passed along.
                        sql_.Parameters.AddWithValue("@chep_de", ChepDe);
                        sql_.Connection = conn_;
                        // SqlCommand.CommandTimeout is in seconds, so 600000 lets the procedure
                        // run for close to seven days before timing out.
                        sql_.CommandTimeout = 600000;
                        sql_.ExecuteNonQuery();
                        // Closed only after ExecuteNonQuery returns. The method reads no result
                        // from the procedure.
                        conn_.Close();

                        // Reached only with kq already true, so the method returns true once the
                        // procedure has run.
                        kq = true;
                    }
                    else kq = false;
                }

               
            }    
            // Returns the accumulated result. On the path where ChepDe is not "0" and table 26 has
            // rows, that is the outcome of the continue decision.
            return kq;
        }
    }



}

/*
 * Edits one record spread over four tables of the shared StartUpTrans.DsTrans data set: a header
 * row in table 0 bound to GrdLayout00, and detail tables 1, 2 and 3 shown in GrdHd, GrdTb and
 * GrdBp. On Loaded the form binds the tables' default views, and when the header table holds
 * exactly one row, V_Moi gets a new stt_rec from DataProvider.NewTrans, adds a linked row to each
 * table and filters all four views to it. Detail rows are added with F4, Ctrl+N or a grid's
 * add-record hook, each numbered with the next three-digit stt_rec0, and are removed with F8 after
 * a prompt. V_Nhan checks that every grid has a record and both dates are set, then writes the
 * header and each detail table through DataProvider and moves the header row to the position
 * GetiRow gives. iRow, the HoaDon choices and the language-dependent field name are static, so
 * every instance shares them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Infragistics.Documents.Excel;
using Microsoft.Win32;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Excel;
using JalroTra;
using LordeVik;
using SysLib;
using SmVoucherLib;
using SmErrorLib;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Resources;
using Infragistics.Windows.Editors;
using Infragistics.Windows.DataPresenter.Events;
using System.Windows.Markup;
using LorlaNor;

namespace SOCTQL1
{
    /// <summary>
    /// Interaction logic for FrmArcthd1.xaml
    /// </summary>
    public partial class FrmArcthd1 : FormTrans
    {
        /// <summary>
        /// Backing field for ListLoaiHD; it stays null until the first read builds the list.
        /// </summary>
        static List<HoaDon> listLoaiHD;
        public static List<HoaDon> ListLoaiHD
        {
            get
            {
                // The list is built on the first read and then kept for the life of the program,
                // so all instances share the same six entries in this order, and any change to it
                // reaches every form.
                if (listLoaiHD == null)
                {
                    listLoaiHD = new List<HoaDon>() {
                        new HoaDon("01GTKT3/001", "Hoá đơn giá trị gia tăng", "VAT invoice"),
                        new HoaDon("02GTTT3/001", "Hoá đơn bán hàng", "Sales invoice"),
                        new HoaDon("06HDXK2/001", "Hoá đơn xuất khẩu", "Export invoice"),
                        new HoaDon("07KPTQ3/001", "Hóa đơn bán hàng (dành cho tổ chức, cá nhân trong khu phi thuế quan)", "Sales invoice (non tax)"),
                        new HoaDon("03XKNB3/001", "Phiếu xuất kho kiêm vận chuyển hàng hóa nội bộ", "Shipment or good issue invoice."),
                        new HoaDon("04HGDL3/001", "Phiếu xuất kho gửi bán hàng đại lý", "issue voucher to consignment agency")
                    };
                }
                return listLoaiHD;
            }
        }

        static string field_ten_hd;
        public static string Field_ten_hd
        {
            get
            {
                // The name is fixed at the first read: an M_LAN of "V" gives "ten_hd" and any
                // other value gives "ten_hd2". A later change of M_LAN does not change the cached
                // result.
                if (field_ten_hd == null)
                    field_ten_hd = StartUpTrans.M_LAN.Equals("V") ? "ten_hd" : "ten_hd2";
                return field_ten_hd;
            }
        }

        /// <summary>
        /// Static, so the value carries over to the next instance of this form. Loaded resets it
        /// whenever the header table has rows.
        /// </summary>
        public static int iRow = 0;

        /// <summary>
        /// The data work waits for Loaded, so it runs only once the elements created by
        /// InitializeComponent are in the tree.
        /// </summary>
        public FrmArcthd1()
        {
            InitializeComponent();
            this.Loaded += new RoutedEventHandler(FrmSoctql1_Loaded);
        }
        void FrmSoctql1_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // The last header row becomes current.
                if (StartUpTrans.DsTrans.Tables[0].Rows.Count > 0)
                {
                    // For example, five header rows give iRow 4. With no rows, iRow keeps whatever
                    // static value it already had.
                    iRow = StartUpTrans.DsTrans.Tables[0].Rows.Count - 1;

                }
                GrdHd.Lan = StartUpTrans.M_LAN;
                GrdTb.Lan = StartUpTrans.M_LAN;
                GrdBp.Lan = StartUpTrans.M_LAN;

                M_LAN = StartUpTrans.M_LAN;
                // The three grids, M_LAN and this label all take the same language from
                // StartUpTrans.M_LAN. The label reads "Ghi chú" for "V" and "Notes" otherwise.
                tblGhi_chu.Text = M_LAN.Equals("V") ? "Ghi chú" : "Notes";

                //CAU TRUC CHUNG
                if (StartUpTrans.DsTrans.Tables[0].Rows.Count > 0)
                {
                    // This runs only when there is at least one header row. DataFilter gets the
                    // stt_rec of row iRow, and the views are bound after that. With an empty
                    // header table nothing is bound, and V_Moi does nothing either, because it
                    // needs exactly one row.
                    StartUp.DataFilter(StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"].ToString());
                    LoadData();
                }

                TabInfo.SelectedIndex = 0;
                // V_Moi runs after the binding, so the RowFilter it sets on each DefaultView
                // reaches grids that are already bound to those views.
                V_Moi();

                Toolbar.IsQL = true;

                txtten_cty.Focus();
            }
            catch (Exception ex)
            {
                // Any exception while loading is logged, and the form stays open in whatever state
                // it had reached.
                ErrorLog.CatchMessage(ex);
            }
        }

        /// <summary>
        /// The grids are bound to the tables' DefaultView objects, not to copies, so later row
        /// additions and RowFilter changes show without rebinding. Tables 0 to 3 must keep the same
        /// order that V_Moi, V_Nhan and the NewRowCt methods use.
        /// </summary>
        private void LoadData()
        {
            //CAU TRUC CHUNG
            GrdLayout00.DataContext = StartUpTrans.DsTrans.Tables[0].DefaultView;

            //HE THONG HOA DON
            GrdHd.DataSource = StartUpTrans.DsTrans.Tables[1].DefaultView;

            //HE THONG THIET BI
            GrdTb.DataSource = StartUpTrans.DsTrans.Tables[2].DefaultView;

            //HE THONG TRACH NHIEM BAO PHAN
            GrdBp.DataSource = StartUpTrans.DsTrans.Tables[3].DefaultView;
        }
        public void ExSetFocusToolBar()
        {
            try
            {
                // The button found under the name "btnPrint" gets the focus. BeginInvoke at
                // Background priority defers the Focus call until the dispatcher has run its
                // pending higher-priority work, such as layout. If FindName finds nothing, reading
                // Dispatcher throws and the catch logs it.
                JalroTra.ToolBarButton btnMoi = Toolbar.FindName("btnPrint") as JalroTra.ToolBarButton;
                System.Action action = () => btnMoi.Focus();
                btnMoi.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, action);
            }
            catch (Exception len)
            {
                ErrorLog.CatchMessage(len);
            }
        }
        /// <summary>
        /// When obj is null, the default's own text is parsed, so the default comes back (7 gives
        /// 7). Otherwise obj.ToString() is parsed in the current culture. TryParse writes 0 into
        /// temp when it fails, so "abc" gives 0, not the default.
        /// </summary>
        public decimal ParseDecimal(object obj, decimal defaultvalue)
        {
            decimal temp = defaultvalue;
            decimal.TryParse((obj != null ? obj.ToString() : defaultvalue.ToString()), out temp);
            return temp;
        }
        /// <summary>
        /// Returns true only when every check passes and all three detail writes report success.
        /// Any exception is logged and turns into false.
        /// </summary>
        private bool V_Nhan()
        {
            bool flag = false;
            try
            {
                SmVoucherLib.StartUpTrans.DsTrans.Tables[1].AcceptChanges();
                // Ending edit mode on each grid pushes a cell that is still being edited into its
                // row before the record counts and the row copies below read them.
                GrdHd.ExecuteCommand(DataPresenterCommands.EndEditModeAndAcceptChanges);
                GrdTb.ExecuteCommand(DataPresenterCommands.EndEditModeAndAcceptChanges);
                GrdBp.ExecuteCommand(DataPresenterCommands.EndEditModeAndAcceptChanges);

                // The three record checks run in this order, and the first that fails stops the
                // save at once. They send Alt+1, Alt+2 and Alt+3 respectively.
                if (GrdHd.Records.Count == 0)
                {
                    ExMessageBox.Show(1585, SysObj, "Chưa vào các loại hóa đơn!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    WinAPISenkey.SenKey(ModifierKeys.Alt, Key.D1);
                    return false;
                }

                if (GrdTb.Records.Count == 0)
                {
                    ExMessageBox.Show(1590, SysObj, "Chưa vào hệ thống thiết bị!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    WinAPISenkey.SenKey(ModifierKeys.Alt, Key.D2);
                    return false;
                }

                if (GrdBp.Records.Count == 0)
                {
                    ExMessageBox.Show(1595, SysObj, "Chưa vào trách nhiệm của các bộ phận có liên quan!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    WinAPISenkey.SenKey(ModifierKeys.Alt, Key.D3);
                    return false;
                }

                // Only the first missing date is reported. The flag then skips the whole write
                // section and makes the method return false.
                if (txtNgay_lct.dValue == DateTime.MinValue)
                {
                    ExMessageBox.Show(1600, SysObj, "Chưa vào ngày lập!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    txtNgay_lct.Focus();
                    flag = true;
                }
                else if (txtNgay_hl.dValue == DateTime.MinValue)
                {
                    ExMessageBox.Show(1605, SysObj, "Chưa vào ngày hiệu lực!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    txtNgay_hl.Focus();
                    flag = true;
                }

                if (!flag)
                {
                    // An empty ma_dvcs on the visible header row is filled from SysObj.M_ma_dvcs
                    // before the write.
                    if (string.IsNullOrEmpty(SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_dvcs"].ToString()))
                        SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_dvcs"] = JalroTra.StartupBase.SysObj.M_ma_dvcs.ToString();

                    //UPDATE CẤU TRÚC CHUNG
                    DataTable dt = SmVoucherLib.StartUpTrans.DsTrans.Tables[0].Clone();
                    // Only the header row seen through the filtered view is copied into an empty
                    // clone of the schema, so the write gets that one row and not the whole header
                    // table. The target table name comes from DmctInfo["m_phdbf"].
                    dt.Rows.Add(SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0].Row.ItemArray);
                    SmVoucherLib.DataProvider.UpdateDataTable(JalroTra.StartupBase.SysObj, SmVoucherLib.StartUpTrans.DmctInfo["m_phdbf"].ToString(), "stt_rec", dt, "stt_rec;row_id");

                    //UPDATE CTHD
                    dt = SmVoucherLib.StartUpTrans.DsTrans.Tables[1].Clone();
                    // Every visible row is stamped with the current Ma_ct before it is copied.
                    // m_ctdbf is split on ';', and its first, second and third names serve tables
                    // 1, 2 and 3, so it must list at least three names.
                    foreach (DataRowView dr in SmVoucherLib.StartUpTrans.DsTrans.Tables[1].DefaultView)
                    {
                        dr["ma_ct"] = SmVoucherLib.StartUpTrans.Ma_ct;
                        dt.Rows.Add(dr.Row.ItemArray);
                    }
                    // A failed write shows a message and returns false. Writes that already ran,
                    // including the header write, are not undone here.
                    if (!SmVoucherLib.DataProvider.UpdateCtTable(JalroTra.StartupBase.SysObj, SmVoucherLib.StartUpTrans.DmctInfo["m_ctdbf"].ToString().Split(';')[0], dt, SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString()))
                    {
                        ExMessageBox.Show(1610, SysObj, "Lưu không thành công, kiểm tra lại dữ liệu!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        return false;
                    }

                    //UPDATE HỆ THỐNG THIẾT BỊ
                    dt = SmVoucherLib.StartUpTrans.DsTrans.Tables[2].Clone();
                    // This follows the same copy and write as table 1, using the second name from
                    // m_ctdbf.
                    foreach (DataRowView dr in SmVoucherLib.StartUpTrans.DsTrans.Tables[2].DefaultView)
                    {
                        dr["ma_ct"] = SmVoucherLib.StartUpTrans.Ma_ct;
                        dt.Rows.Add(dr.Row.ItemArray);
                    }
                    if (!SmVoucherLib.DataProvider.UpdateCtTable(JalroTra.StartupBase.SysObj, SmVoucherLib.StartUpTrans.DmctInfo["m_ctdbf"].ToString().Split(';')[1], dt, SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString()))
                    {
                        ExMessageBox.Show(1615, SysObj, "Lưu không thành công, kiểm tra lại dữ liệu!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        return false;
                    }

                    //UPDATE HỆ THỐNG TRÁCH NHIỆM
                    dt = SmVoucherLib.StartUpTrans.DsTrans.Tables[3].Clone();
                    // This follows the same copy and write as table 1, using the third name from
                    // m_ctdbf.
                    foreach (DataRowView dr in SmVoucherLib.StartUpTrans.DsTrans.Tables[3].DefaultView)
                    {
                        dr["ma_ct"] = SmVoucherLib.StartUpTrans.Ma_ct;
                        dt.Rows.Add(dr.Row.ItemArray);
                    }
                    if (!SmVoucherLib.DataProvider.UpdateCtTable(JalroTra.StartupBase.SysObj, SmVoucherLib.StartUpTrans.DmctInfo["m_ctdbf"].ToString().Split(';')[2], dt, SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString()))
                    {
                        ExMessageBox.Show(1620, SysObj, "Lưu không thành công, kiểm tra lại dữ liệu!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        return false;
                    }

                    // nPos is what GetiRow gives for the stt_rec of the first visible row of table
                    // 1. V_Moi and the NewRowCt methods give detail rows the header's stt_rec. The
                    // GrdHd record check above makes sure this view has a row.
                    int nPos = base.GetiRow(SmVoucherLib.StartUpTrans.DsTrans.Tables[0], SmVoucherLib.StartUpTrans.DsTrans.Tables[1].DefaultView[0]["stt_rec"].ToString());
                    if (iRow != nPos)
                    {
                        // The header row is moved by copying, because a row that already belongs
                        // to the table cannot be inserted again. For example, with iRow 5 and nPos
                        // 2, the copy goes in at 2, the original shifts to 6 and is removed, and
                        // the copy stays at 2. With iRow 1 and nPos 3, the copy goes in at 4, and
                        // removing the original at 1 shifts it down to 3.
                        DataRow newdr = SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0].Row;
                        DataRow dr = SmVoucherLib.StartUpTrans.DsTrans.Tables[0].NewRow();
                        dr.ItemArray = newdr.ItemArray;
                        if (iRow > nPos)
                            SmVoucherLib.StartUpTrans.DsTrans.Tables[0].Rows.InsertAt(dr, nPos);
                        else
                            SmVoucherLib.StartUpTrans.DsTrans.Tables[0].Rows.InsertAt(dr, nPos + 1);
                        // Calling AcceptChanges after the insert and again after the removal
                        // leaves the header table with no pending row states.
                        SmVoucherLib.StartUpTrans.DsTrans.Tables[0].AcceptChanges();

                        SmVoucherLib.StartUpTrans.DsTrans.Tables[0].Rows.Remove(newdr);
                        SmVoucherLib.StartUpTrans.DsTrans.Tables[0].AcceptChanges();

                        // iRow now points at the moved row, and because it is static it carries
                        // over to the next save and the next instance.
                        iRow = nPos;
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
                flag = true;
            }
            return !flag;
        }
        /// <summary>
        /// Does nothing unless the header table holds exactly one row and NewTrans returns a
        /// non-empty stt_rec. In every other case the tables and filters stay as they were.
        /// </summary>
        private void V_Moi()
        {
            try
            {
                if (SmVoucherLib.StartUpTrans.DsTrans.Tables[0].Rows.Count == 1)
                {
                    //Gan lai gia tri cac bien toan cuc.
                    string stt_rec_new = SmVoucherLib.DataProvider.NewTrans(JalroTra.StartupBase.SysObj, SmVoucherLib.StartUpTrans.Ma_ct, SmVoucherLib.StartUpTrans.Ws_Id);

                    if (!string.IsNullOrEmpty(stt_rec_new))
                    {
                        //THEM DONG MOI VAO CUA BANG HOADON
                        DataRow dr = SmVoucherLib.StartUpTrans.DsTrans.Tables[0].NewRow();
                        dr["stt_rec"] = stt_rec_new;
                        dr["ma_ct"] = SmVoucherLib.StartUpTrans.Ma_ct;
                        // Both dates start at today's date, with no time part.
                        dr["ngay_lct"] = DateTime.Now.Date;
                        dr["ngay_hl"] = DateTime.Now.Date;
                        SmVoucherLib.StartUpTrans.DsTrans.Tables[0].Rows.Add(dr);

                        //THEM DONG MOI VAO CUA BANG CTHD
                        dr = SmVoucherLib.StartUpTrans.DsTrans.Tables[1].NewRow();
                        dr["stt_rec"] = stt_rec_new;
                        // Each detail table gets a first row numbered "001", so each grid starts
                        // with the one record that the checks in V_Nhan require.
                        dr["stt_rec0"] = "001";
                        dr["ma_ct"] = SmVoucherLib.StartUpTrans.Ma_ct;
                        SmVoucherLib.StartUpTrans.DsTrans.Tables[1].Rows.Add(dr);

                        //THEM DONG MOI VAO CUA BANG CT TB
                        dr = SmVoucherLib.StartUpTrans.DsTrans.Tables[2].NewRow();
                        dr["stt_rec"] = stt_rec_new;
                        dr["stt_rec0"] = "001";
                        dr["ma_ct"] = SmVoucherLib.StartUpTrans.Ma_ct;
                        SmVoucherLib.StartUpTrans.DsTrans.Tables[2].Rows.Add(dr);

                        //THEM DONG MOI VAO CUA BANG CT BAO PHA
                        dr = SmVoucherLib.StartUpTrans.DsTrans.Tables[3].NewRow();
                        dr["stt_rec"] = stt_rec_new;
                        dr["stt_rec0"] = "001";
                        dr["ma_ct"] = SmVoucherLib.StartUpTrans.Ma_ct;
                        SmVoucherLib.StartUpTrans.DsTrans.Tables[3].Rows.Add(dr);

                        // Filtering all four views on the new stt_rec hides the earlier row. The
                        // form and the DefaultView[0] reads in V_Nhan and the NewRowCt methods
                        // then work only on the new record. For example, one stored header plus
                        // the new one makes two rows, and each view shows one.
                        SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView.RowFilter = "stt_rec= '" + stt_rec_new + "'";
                        SmVoucherLib.StartUpTrans.DsTrans.Tables[1].DefaultView.RowFilter = "stt_rec= '" + stt_rec_new + "'";
                        SmVoucherLib.StartUpTrans.DsTrans.Tables[2].DefaultView.RowFilter = "stt_rec= '" + stt_rec_new + "'";
                        SmVoucherLib.StartUpTrans.DsTrans.Tables[3].DefaultView.RowFilter = "stt_rec= '" + stt_rec_new + "'";
                    }
                }
            }
            catch (Exception ex)
            {
                // A failure is logged, and any rows added before it stay in the tables.
                ErrorLog.CatchMessage(ex);
            }
        }
        private void V_In()
        {
            // The print form opens, as a modal dialog, only after a save that returns true.
            if (V_Nhan())
            {
                FrmIn frm = new FrmIn();
                frm.ShowDialog();
            }
        }

        #region UpdatingCtHD

        /// <summary>
        /// Copies the chosen HoaDon's ma_hd into kyhieu_hd of the active row, whatever the grid's
        /// order. A cleared selection changes nothing.
        /// </summary>
        private void OnCountrySelectionChanged(object sender, RoutedEventArgs e)
        {
            // The first cell of the active record is expected to hold a XamComboEditor whose items
            // are HoaDon objects. A selection that is not a HoaDon becomes null through the as
            // cast and returns early.
            DataRecord variant = (DataRecord)GrdHd.ActiveRecord;
            CellValuePresenter item = CellValuePresenter.FromCell(variant.Cells[0]);
            HoaDon hd = ((item.Editor as XamComboEditor).SelectedItem as HoaDon);
            if (hd == null)
                return;
            ((DataRowView)variant.DataItem)["kyhieu_hd"] = hd.ma_hd;
        }

        /// <summary>
        /// The new row is linked to the visible header row through stt_rec. Its stt_rec0 is the
        /// largest existing stt_rec0 for that stt_rec plus one, padded to three digits.
        /// </summary>
        private void NewRowCtHD()
        {
            DataRow dr = SmVoucherLib.StartUpTrans.DsTrans.Tables[1].NewRow();
            dr["stt_rec"] = SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"];

            int iMax = 0;
            int iMau_so = 0;
            if (GrdHd.Records.Count > 0)
            {
                // The query reads the whole table, not just the view, but keeps only rows with the
                // header's stt_rec. Max compares the strings, which matches number order while
                // every value has three digits. Max skips nulls and gives null when nothing
                // matches. For example, "001", "002" and "010" give "010", so the new row gets
                // "011".
                var maxValues = from DataRow a in StartUpTrans.DsTrans.Tables[1].AsEnumerable()
                                where a.Field<string>("stt_rec") == StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString()
                                select a.Field<string>("stt_rec0");

                object tmp = maxValues.Max();
                if (tmp != null)
                    Int32.TryParse(tmp.ToString(), out iMau_so);
            }

            iMax = iMau_so;
            iMax++;
            // With no records, or a maximum that does not parse as an integer, iMau_so stays 0 and
            // the row gets "001". Values below 1000 are padded, so 7 becomes "007".
            dr["stt_rec0"] = string.Format("{0:000}", iMax);
            dr["ma_ct"] = SmVoucherLib.StartUpTrans.Ma_ct;

            SmVoucherLib.StartUpTrans.DsTrans.Tables[1].Rows.Add(dr);
        }
        #endregion

        #region UpdatingTB
        /// <summary>
        /// Numbers the row the same way as NewRowCtHD, for table 2 and GrdTb.
        /// </summary>
        private void NewRowCtTB()
        {
            DataRow dr = SmVoucherLib.StartUpTrans.DsTrans.Tables[2].NewRow();
            dr["stt_rec"] = SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"];

            int iMax = 0;
            int iMau_so = 0;
            if (GrdTb.Records.Count > 0)
            {
                var maxValues = from DataRow a in StartUpTrans.DsTrans.Tables[2].AsEnumerable()
                                where a.Field<string>("stt_rec") == StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString()
                                select a.Field<string>("stt_rec0");

                object tmp = maxValues.Max();
                if (tmp != null)
                    Int32.TryParse(tmp.ToString(), out iMau_so);
            }

            iMax = iMau_so;
            iMax++;
            dr["stt_rec0"] = string.Format("{0:000}", iMax);
            dr["ma_ct"] = SmVoucherLib.StartUpTrans.Ma_ct;
 
            SmVoucherLib.StartUpTrans.DsTrans.Tables[2].Rows.Add(dr);
        }
        #endregion
        #region UpdatingBP
        /// <summary>
        /// Numbers the row the same way as NewRowCtHD, for table 3 and GrdBp.
        /// </summary>
        private void NewRowCtBP()
        {
            DataRow dr = SmVoucherLib.StartUpTrans.DsTrans.Tables[3].NewRow();
            dr["stt_rec"] = SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"];

            int iMax = 0;
            int iMau_so = 0;
            if (GrdBp.Records.Count > 0)
            {
                var maxValues = from DataRow a in StartUpTrans.DsTrans.Tables[3].AsEnumerable()
                                where a.Field<string>("stt_rec") == StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString()
                                select a.Field<string>("stt_rec0");

                object tmp = maxValues.Max();
                if (tmp != null)
                    Int32.TryParse(tmp.ToString(), out iMau_so);
            }

            iMax = iMau_so;
            iMax++;
            dr["stt_rec0"] = string.Format("{0:000}", iMax);
            dr["ma_ct"] = SmVoucherLib.StartUpTrans.Ma_ct;
            
            SmVoucherLib.StartUpTrans.DsTrans.Tables[3].Rows.Add(dr);
        }
        #endregion

        #region GrdCtHD
        /// <summary>
        /// After records leave GrdHd, the keystroke Alt+2 is sent.
        /// </summary>
        private void GrdCtHD_RecordDelete(object sender, RecordsDeletedEventArgs e)
        {
            WinAPISenkey.SenKey(ModifierKeys.Alt, Key.D2);
        }
        /// <summary>
        /// Adds one numbered row through NewRowCtHD and always returns true. The F8 branch also
        /// calls it directly with null arguments.
        /// </summary>
        private bool GrdCtHD_AddNewRecord(object sender, EditModeEndedEventArgs e)
        {
            NewRowCtHD(); return true;

        }

        private void GrdCtHD_KeyDown(object sender, KeyEventArgs e)
        {
            // Ctrl+N is read from the keyboard state rather than from e.Key, so the check holds on
            // any key-down while N and either Ctrl key are held. The new row, added last, becomes
            // the active record.
            if (Keyboard.IsKeyDown(Key.N) && (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl)))
            {
                NewRowCtHD();
                GrdHd.ActiveRecord = GrdHd.Records[GrdHd.Records.Count - 1];
            }
        }

        private void GrdCtHD_KeyUp(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.F4:
                    // F4 adds a row, makes the last record active and puts the active cell on its
                    // first field.
                    NewRowCtHD();
                    GrdHd.ActiveRecord = GrdHd.Records[GrdHd.Records.Count - 1];
                    GrdHd.ActiveCell = (GrdHd.ActiveRecord as DataRecord).Cells[0];
                    break;
                case Key.F8:
                    // The prompt defaults to No, and answering No leaves the rows as they are.
                    if (ExMessageBox.Show(1625, SysObj, "Có xóa dòng ghi hiện thời không?", "Thông báo", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No)
                    {
                        return;
                    }
                    //Xoá dòng hiện hành
                    DataRecord recnew = GrdHd.ActiveRecord as DataRecord;

                    if (recnew != null)
                    {
                        int i = 0;
                        int iindex = 0;
                        Cell cellcur = GrdHd.ActiveCell;

                        i = recnew.Index;
                        // When the only record is about to go, a new row is added first, so the
                        // grid never ends up empty. For example, deleting a lone "001" row adds
                        // "002" and then removes "001".
                        if (recnew.Index == 0)
                        {
                            if (GrdHd.Records.Count == 1)
                                GrdCtHD_AddNewRecord(null, null);
                        }
                        else if (recnew.Index == (GrdHd.Records.Count - 1))
                        {
                            i = recnew.Index - 1;
                        }

                        iindex = GrdHd.ActiveCell == null ? 0 : GrdHd.ActiveCell.Field.Index;

                        // Pending edits in the active record are discarded before its row is
                        // removed from the table.
                        GrdHd.ExecuteCommand(DataPresenterCommands.EndEditModeAndDiscardChanges);

                        if (iindex >= 0)
                        {
                            // The row is taken from the grid record's own data item, whatever the
                            // view's order. AcceptChanges keeps the table free of pending deletes.
                            SmVoucherLib.StartUpTrans.DsTrans.Tables[1].Rows.Remove((recnew.DataItem as DataRowView).Row);
                            SmVoucherLib.StartUpTrans.DsTrans.Tables[1].AcceptChanges();

                            // After the removal, the last record becomes active, whichever record
                            // was deleted.
                            if (GrdHd.Records.Count > 0)
                                GrdHd.ActiveRecord = GrdHd.Records[GrdHd.Records.Count - 1];
                        }
                    }

                    break;
            }
        }
        #endregion

        #region GrdCtTB
        /// <summary>
        /// After records leave GrdTb, the keystroke Alt+3 is sent.
        /// </summary>
        private void GrdCtTB_RecordDelete(object sender, RecordsDeletedEventArgs e)
        {
            WinAPISenkey.SenKey(ModifierKeys.Alt, Key.D3);
        }
        /// <summary>
        /// Adds one numbered row to table 2 and always returns true. The F8 branch also calls it
        /// with null arguments.
        /// </summary>
        private bool GrdCtTB_AddNewRecord(object sender, EditModeEndedEventArgs e)
        {
            NewRowCtTB(); return true;

        }

        private void GrdCtTB_KeyDown(object sender, KeyEventArgs e)
        {
            // This works like the GrdHd Ctrl+N handler, but on table 2 and GrdTb.
            if (Keyboard.IsKeyDown(Key.N) && (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl)))
            {
                NewRowCtTB();
                GrdTb.ActiveRecord = GrdTb.Records[GrdTb.Records.Count - 1];
            }
        }

        private void GrdCtTB_KeyUp(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.F4:
                    NewRowCtTB();
                    GrdTb.ActiveRecord = GrdTb.Records[GrdTb.Records.Count - 1];
                    GrdTb.ActiveCell = (GrdTb.ActiveRecord as DataRecord).Cells[0];
                    break;
                // F8 works like the GrdHd delete: it confirms, adds a replacement when only one
                // record is left, discards edits, then removes the row from table 2 and accepts
                // the change.
                case Key.F8:
                    if (ExMessageBox.Show(1630, SysObj, "Có xóa dòng ghi hiện thời không?", "Thông báo", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No)
                    {
                        return;
                    }
                    //Xoá dòng hiện hành
                    DataRecord recnew = GrdTb.ActiveRecord as DataRecord;

                    if (recnew != null)
                    {
                        int i = 0;
                        int iindex = 0;
                        Cell cellcur = GrdTb.ActiveCell;

                        i = recnew.Index;
                        if (recnew.Index == 0)
                        {
                            if (GrdTb.Records.Count == 1)
                                GrdCtTB_AddNewRecord(null, null);
                        }
                        else if (recnew.Index == (GrdTb.Records.Count - 1))
                        {
                            i = recnew.Index - 1;
                        }

                        iindex = GrdTb.ActiveCell == null ? 0 : GrdTb.ActiveCell.Field.Index;

                        GrdTb.ExecuteCommand(DataPresenterCommands.EndEditModeAndDiscardChanges);

                        if (iindex >= 0)
                        {
                            SmVoucherLib.StartUpTrans.DsTrans.Tables[2].Rows.Remove((recnew.DataItem as DataRowView).Row);
                            SmVoucherLib.StartUpTrans.DsTrans.Tables[2].AcceptChanges();

                            if (GrdTb.Records.Count > 0)
                                GrdTb.ActiveRecord = GrdTb.Records[GrdTb.Records.Count - 1];
                        }
                    }

                    break;
            }
        }
        #endregion

        #region GrdCtBP
        /// <summary>
        /// After records leave GrdBp, focus moves to the toolbar button through ExSetFocusToolBar
        /// instead of a keystroke.
        /// </summary>
        private void GrdCtBP_RecordDelete(object sender, RecordsDeletedEventArgs e)
        {
            ExSetFocusToolBar();
        }
        /// <summary>
        /// Adds one numbered row to table 3 and always returns true.
        /// </summary>
        private bool GrdCtBP_AddNewRecord(object sender, EditModeEndedEventArgs e)
        {
            NewRowCtBP(); return true;

        }

        private void GrdCtBP_KeyDown(object sender, KeyEventArgs e)
        {
            if (Keyboard.IsKeyDown(Key.N) && (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl)))
            {
                NewRowCtBP();
                GrdBp.ActiveRecord = GrdBp.Records[GrdBp.Records.Count - 1];
            }
        }

        private void GrdCtBP_KeyUp(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.F4:
                    NewRowCtBP();
                    GrdBp.ActiveRecord = GrdBp.Records[GrdBp.Records.Count - 1];
                    GrdBp.ActiveCell = (GrdBp.ActiveRecord as DataRecord).Cells[0];
                    break;
                // This follows the same delete sequence as the other grids, applied to table 3 and
                // GrdBp.
                case Key.F8:
                    if (ExMessageBox.Show(1635, SysObj, "Có xóa dòng ghi hiện thời không?", "Thông báo", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No)
                    {
                        return;
                    }
                    //Xoá dòng hiện hành
                    DataRecord recnew = GrdBp.ActiveRecord as DataRecord;

                    if (recnew != null)
                    {
                        int i = 0;
                        int iindex = 0;
                        Cell cellcur = GrdBp.ActiveCell;

                        i = recnew.Index;
                        if (recnew.Index == 0)
                        {
                            if (GrdBp.Records.Count == 1)
                                GrdCtBP_AddNewRecord(null, null);
                        }
                        else if (recnew.Index == (GrdBp.Records.Count - 1))
                        {
                            i = recnew.Index - 1;
                        }

                        iindex = GrdBp.ActiveCell == null ? 0 : GrdBp.ActiveCell.Field.Index;

                        GrdBp.ExecuteCommand(DataPresenterCommands.EndEditModeAndDiscardChanges);

                        if (iindex >= 0)
                        {
                            SmVoucherLib.StartUpTrans.DsTrans.Tables[3].Rows.Remove((recnew.DataItem as DataRowView).Row);
                            SmVoucherLib.StartUpTrans.DsTrans.Tables[3].AcceptChanges();

                            if (GrdBp.Records.Count > 0)
                                GrdBp.ActiveRecord = GrdBp.Records[GrdBp.Records.Count - 1];
                        }
                    }

                    break;
            }
        }
        #endregion

        #region Translation
        /// <summary>
        /// Every code and language lookup is passed straight to StartUp.GetLanguageString.
        /// </summary>
        public override string GetLanguageString(string code, string language)
        {
            return StartUp.GetLanguageString(code, language);            
        }
        #endregion
    }
}

/*
 * Prepares and runs the print, preview and PDF export dialog for a sales voucher. The constructor
 * copies the shared transaction DataSet into dsSource, fixes its detail lines, and adds helper
 * tables: company info, per-character tax codes and money formats. It then hands dsSource to the
 * GridSearch report picker. Single-voucher paths overlay e-invoice data with hddt, and continuous
 * paths do it with hddtLT; both renumber lines through InsertSubRow before calling a GridSearch
 * print, preview or export method. Print settings live in the PhIn table bound as DataContext and
 * are saved through StartUpTrans.SetPhIn. Bulk loops move the DefaultView filters shared by
 * dsSource and StartUpTrans.DsTrans.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Data;
using System.Linq;
using System.Data.SqlClient;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Forms;
using System.Diagnostics;

using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Events;

using LorlaNor;
using JalroTra;
using SmReport;
using SmVoucherLib;
using SmErrorLib;

using Arttpb;
using ArapLib;



using InvtLib;
using FrmLogin = INCTPXE.FrmLogin;

namespace SOCTPN4
{
    /// <summary>
    /// Interaction logic for FrmIn.xaml
    /// </summary>
    public partial class FrmIn : JalroTra.Form
    {
        /// <summary>
        /// Set once by the constructor. It picks where the report list comes from and adds the ND51
        /// report filters. Form_Loaded also reads it to decide where the default copy count comes
        /// from.
        /// </summary>
        bool IsND51;
        public FrmIn(bool isND51)
        {
            InitializeComponent();
            this.IsND51 = isND51;
            // With IsND51 the report group is the ma_file of the voucher visible in DsTrans'
            // header view, and layouts matching SOCTHDA_GTGT_XKho% are hidden. Otherwise the group
            // comes from the command's rep_file.
            if (isND51)
            {
                GridSearch.ReportGroupName = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_file"].ToString();
                GridSearch.DefaultFilter = "report not like 'SOCTHDA_GTGT_XKho%'";
                
                // For ma_file HDA10001, while M_MUTI_TAX_HDDT is not "1", the three EI003 layouts
                // are also excluded. The new condition is joined to any existing filter with AND.
                if (StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_file"].ToString().Trim() == "HDA10001" && StartUp.M_MUTI_TAX_HDDT != "1")
                {
                    if (GridSearch.DefaultFilter == "")
                    {
                        GridSearch.DefaultFilter = " not(report = 'SOCTHDA_GTGT_EI003' OR report = 'SOCTHDA_GTGT_EI003_NT_V_PRVIEW_1' OR report = 'SOCTHDA_GTGT_EI003_VND_V_PRVIEW_1')";
                    }
                    else
                    {
                        GridSearch.DefaultFilter += " AND not(report = 'SOCTHDA_GTGT_EI003' OR report = 'SOCTHDA_GTGT_EI003_NT_V_PRVIEW_1' OR report = 'SOCTHDA_GTGT_EI003_VND_V_PRVIEW_1')";
                    }
                }
            }
            else
            {
                GridSearch.ReportGroupName = StartUpTrans.CommandInfo["rep_file"].ToString();
            }


            // Activating a report row refreshes the copy count box and the continuous-preview
            // button. Double-clicking a report runs the same code as the preview button.
            GridSearch.XGReport.RecordActivated += XGReport_RecordActivated;
            GridSearch.ReportPreviewMouseDoubleClick += GridSearch_ReportPreviewMouseDoubleClick;

            // This applies whatever IsND51 is: the SOCTPN4_Nhieuts layout is hidden unless
            // M_MUTI_TAX_HDDT is "1". With IsND51 and HDA10001 the final filter therefore joins
            // three conditions with AND.
            if (StartUp.M_MUTI_TAX_HDDT != "1")
            {
                if (GridSearch.DefaultFilter == "")
                {
                    GridSearch.DefaultFilter = " report <> 'SOCTPN4_Nhieuts'";
                }
                else
                {
                    GridSearch.DefaultFilter += " AND report <> 'SOCTPN4_Nhieuts'";
                }
            }

            // DataSet.Copy duplicates schema and data, so the columns, merged lines and sign
            // changes made below stay out of StartUpTrans.DsTrans.
            dsSource = StartUpTrans.DsTrans.Copy();

            // Order matters. Empty tax codes become "KT" first, then the ma_loai 90 lines are
            // merged into one, and only then does CalTax compute tax on the result. GetDmnt adds
            // currency data last.
            UpdateEmptyTaxCode(dsSource);
            GopDong90(dsSource);
            FrmSOCTPN4.CalTax(dsSource.Tables[0], dsSource.Tables[1]);
            StartUp.GetDmnt(dsSource);
            DataColumn dtc;

            // Print-only columns. so_lien receives the copy index from the print loops, so_ct_goc
            // receives txtctu0, and ban_sao receives the copy marker. The detail table gets stt
            // for line numbers. Their defaults fill every existing row.
            dtc = new DataColumn("so_lien", typeof(int));
            dtc.DefaultValue = 1;
            dsSource.Tables[0].Columns.Add(dtc);

            dtc = new DataColumn("so_ct_goc", typeof(int));
            dtc.DefaultValue = 0;
            dsSource.Tables[0].Columns.Add(dtc);

            dtc = new DataColumn("ban_sao", typeof(string));
            dtc.DefaultValue = "";
            dsSource.Tables[0].Columns.Add(dtc);

            dtc = new DataColumn("stt", typeof(string));
            dtc.DefaultValue = "";
            dsSource.Tables[1].Columns.Add(dtc);

            // Both views are narrowed to the voucher shown in DsTrans, with detail lines sorted by
            // stt_rec0. All single-voucher code reads DefaultView[0] as the header row, so this
            // filter decides what gets printed.
            dsSource.Tables[0].DefaultView.RowFilter = "stt_rec= '" + StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString() + "'";
            dsSource.Tables[1].DefaultView.RowFilter = "stt_rec= '" + StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString() + "'";
            dsSource.Tables[1].DefaultView.Sort = "stt_rec0";
            // Tables are appended from index 2: company info, a per-character split of M_MA_THUE,
            // and a per-character split of the visible header's ma_so_thue with trailing spaces
            // removed.
            dsSource.Tables.Add(CreateTableInfo().Copy());
            dsSource.Tables.Add(CreateTableMST(StartUp.M_MA_THUE, "TableMST_NB").Copy());
            dsSource.Tables.Add(CreateTableMST(dsSource.Tables[0].DefaultView[0]["ma_so_thue"].ToString().TrimEnd(), "TableMST_NM").Copy());
            CreateFormatMoney(dsSource);

            // The renaming happens after the helper tables are built. hddt, ExportPDT_LT and the
            // table lookups in GopDong90 and UpdateEmptyTaxCode rely on these names.
            dsSource.Tables[0].TableName = "TablePH";
            dsSource.Tables[1].TableName = "TableCT";

            // The column starts empty. Only hddt fills it, and only for vouchers whose
            // tinh_trang_hddt is "2".
            dsSource.Tables["TablePH"].Columns.Add("command_dieu_chinh");

            GridSearch.DSource = dsSource;

            // The export button caption is the M_EXPORT_SIGN variable: GetSysVar when the language
            // is "V", GetSysVar2 otherwise.
            if (StartUpTrans.M_LAN.Equals("V"))
            {
                btnExport.Content = (StartupBase.SysObj.GetSysVar("M_EXPORT_SIGN")).ToString();
            }
            else
            {
                btnExport.Content = (StartupBase.SysObj.GetSysVar2("M_EXPORT_SIGN")).ToString();
            }
         

        }
        /// <summary>
        /// Working copy that every print path reads. Its DefaultView filters point at the voucher
        /// being printed and are moved by the bulk loops.
        /// </summary>
        DataSet dsSource = new DataSet();
        /// <summary>
        /// Guards hddt() so the sign flip under adjustment mode 2 happens at most once on dsSource,
        /// although print, preview and export each call hddt().
        /// </summary>
        bool amountsNegated;

        /// <summary>
        /// Used on continuous datasets. Each table1 row gets discounted totals equal to t_tien_nt2
        /// and t_tien2, the same copy InsertSubRow makes for one voucher. CalTax2 then recomputes
        /// tax on the whole table.
        /// </summary>
        private void UpdateDataXemLT(DataSet ds)
        {
            DataTable dt = ds.Tables["table1"];
            foreach (DataRow dr in dt.Rows)
            {
                dr["t_tien_sau_ck_nt"] = dr["t_tien_nt2"];
                dr["t_tien_sau_ck"] = dr["t_tien2"];
                dr["so_seri"] = dr["so_seri"];
            }

            FrmSOCTPN4.CalTax2(dt);
        }
        /// <summary>
        /// Builds a one-row table with column mK holding character K of the code, padded with empty
        /// columns up to m14. For example, "123" gives m1 "1", m2 "2", m3 "3" and m4 to m14 "". A
        /// code longer than 14 characters gets one column per character and no padding. The row
        /// values come from the DefaultValues, because NewRow applies column defaults.
        /// </summary>
        public static DataTable CreateTableMST(string ma_so_thue, string tablename)
        {
            DataTable dt = new DataTable();
            dt.TableName = tablename;
            int kt = ma_so_thue.Length;
            int i = -1;
            DataColumn dtc = null;
            for (i = 0; i < kt; i++)
            {
                dtc = new DataColumn("m" + (i + 1).ToString(), typeof(string));
                dtc.DefaultValue = ma_so_thue.Substring(i, 1);
                dt.Columns.Add(dtc);
            }

            for (; i < 14; i++)
            {
                dtc = new DataColumn("m" + (i + 1).ToString(), typeof(string));
                dtc.DefaultValue = "";
                dt.Columns.Add(dtc);
            }

            DataRow dr = dt.NewRow();

            dt.Rows.Add(dr);
            return dt;
        }


        /// <summary>
        /// One-row table with the company name from system variables and StartUp.M_PHONE. As in
        /// CreateTableMST, the added row takes its values from the column defaults.
        /// </summary>
        private DataTable CreateTableInfo()
        {
            DataTable dt = new DataTable();
            dt.TableName = "TableInfo";

            DataColumn dtc = new DataColumn("M_Ten_CTY", typeof(string));
            dtc.DefaultValue = (StartupBase.SysObj.GetSysVar("M_Ten_CTY")).ToString();
            dt.Columns.Add(dtc);

            dtc = new DataColumn("M_PHONE", typeof(string));
            dtc.DefaultValue = StartUp.M_PHONE;
            dt.Columns.Add(dtc);

            DataRow dr = dt.NewRow();

            dt.Rows.Add(dr);
            return dt;
        }
        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            // The ht_tt box is hidden but still filled from FrmSOCTPN4.hinhthuc_tt. Its text is
            // written into the header and saved on every print and preview.
            tblHt_tt.Visibility = Visibility.Collapsed;
            txtHt_tt.Visibility = Visibility.Collapsed;
            txtHt_tt.Text = FrmSOCTPN4.hinhthuc_tt;
            String M_VIEW_LT = (StartupBase.SysObj.GetOption("M_VIEW_LT")).ToString().Trim();
            // When M_VIEW_LT is "0", the continuous-preview button's grid column is set to zero
            // width. The window is narrowed by the button width plus 12, and the button leaves the
            // tab order.
            if (M_VIEW_LT.Equals("0"))
            {
                this.Width = this.Width - BtnXemLT.Width - 12;
                Grid grid = BtnXemLT.Parent as Grid;
                int column = Grid.GetColumn(BtnXemLT);
                grid.ColumnDefinitions[column].Width = new GridLength(0);
                BtnXemLT.IsTabStop = false;
            }



            // PhIn holds stored print settings for this voucher. When there is none, a row is
            // created with so01 0, so02 taken from DmctInfo so_lien (or 1 when that is null), and
            // the current ht_tt.
            DataTable dt = StartUpTrans.GetPhIn();
            if (dt.Rows.Count == 0)
            {
                DataRow newrow = dt.NewRow();
                newrow["ma_ct"] = StartUpTrans.Ma_ct;
                newrow["stt_rec"] = dsSource.Tables[0].DefaultView[0]["stt_rec"].ToString().Trim();
                newrow["so01"] = 0;
                newrow["so02"] = StartUpTrans.DmctInfo["so_lien"] == DBNull.Value ? 1 : StartUpTrans.DmctInfo["so_lien"];
                newrow["ht_tt"] = FrmSOCTPN4.hinhthuc_tt;
                dt.Rows.Add(newrow);
            }
            // A single row, whether new or loaded, always has so02 reset here. It takes the
            // voucher's so_lien_hd when IsND51 is set and qsResult from_dmqs is not "1", and
            // DmctInfo so_lien otherwise. More than one row is left untouched.
            if (dt.Rows.Count == 1)
            {
                DataRow row = dt.Rows[0];
                if (IsND51 && !StartUp.qsResult["from_dmqs"].ToString().Equals("1"))
                {
                    row["so02"] = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_lien_hd"].ToString().Trim();
                }
                else
                {
                    row["so02"] = StartUpTrans.DmctInfo["so_lien"];
                }
                row["ht_tt"] = FrmSOCTPN4.hinhthuc_tt;
            }

            // The form fields bind to this table. BtnIn, BtnInLT, BtnXem and LoadDsSourceInLT
            // later pass the same table to SetPhIn to store the edited values.
            this.DataContext = dt;
            txtctu0.Focus();
        }

        private void XGReport_RecordActivated(object sender, RecordActivatedEventArgs e)
        {
            // Group and other non-data records carry no report row, so the controls keep their
            // state.
            if (GridSearch.XGReport.ActiveRecord == null || GridSearch.XGReport.ActiveRecord.RecordType != RecordType.DataRecord)
            {
                return;
            }

            DataRowView drv = ((GridSearch.XGReport.ActiveRecord as DataRecord).DataItem as DataRowView);
            string nd51 = drv["nd51"].ToString();

            // is_rptlt must parse to 1 to enable continuous preview. Any other value or unparsable
            // text gives 0 and disables it.
            BtnXemLT.IsEnabled = ToInt(drv["is_rptlt"], 0) == 1 ? true : false;

            // For nd51 layouts, unless from_dmqs is "1", the copy count is locked to the voucher's
            // so_lien_hd. Other layouts take the editable default from DmctInfo so_lien.
            if (nd51 == "1" && !StartUp.qsResult["from_dmqs"].ToString().Equals("1"))
            {
                txtlien.IsReadOnly = true;
                txtlien.Text = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_lien_hd"].ToString().Trim();
            }
            else
            {
                txtlien.IsReadOnly = false;
                txtlien.Text = StartUpTrans.DmctInfo["so_lien"].ToString().Trim();
            }
        }


        /// <summary>
        /// TryParse writes 0 to its out argument on failure, so unparsable text yields 0. The only
        /// caller passes 0 as the default.
        /// </summary>
        private int ToInt(object value, int defaultvalue)
        {
            int rate = defaultvalue;
            int.TryParse(value.ToString().Trim(), out rate);
            return rate;
        }
        private void BtnIn_Click(object sender, RoutedEventArgs e)
        {
            if (GridSearch.XGReport.ActiveRecord == null)
            {
                return;
            }
            string sttlist = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString();
            // For a continuous layout, all detail lines of this voucher are printed in a single
            // V_In call with no copy loop, and the window closes.
            if (GridSearch.IsSelectedInlt)
            {
                if (IsPhieuht())
                {
                    GridSearch.DSource = StartUp.GetDsSourceHTLT(StartUpTrans.DsTrans, sttlist);
                }
                else
                {
                    LoadDsSourceInLT(sttlist);
                }
                GridSearch.V_In();
                this.Close();
                return;
            }
            // Layouts whose nhom_bc is "VcIn" get their data from GetPhieuht and print once,
            // skipping e-invoice handling and the copy loop.
            if (IsPhieuht())
            {
                GridSearch.DSource = StartUp.GetPhieuht(sttlist);
                GridSearch.V_In();
                this.Close();
                return;
            }
            // hddt must run before the loop so the e-invoice numbers, sign flips and caption are
            // already in dsSource for every copy.
            hddt();

            DataRowView drv = ((GridSearch.XGReport.ActiveRecord as DataRecord).DataItem as DataRowView);
            string nd51 = drv["nd51"].ToString();
            string mau_tu_in = drv["mau_tu_in"].ToString();

            // If the copy count box is empty nothing is printed, but the window still closes
            // below.
            if (txtlien.Value != null)
            {
                // Reprinting a self-printed (mau_tu_in "1") nd51 layout of a voucher with a
                // non-zero stored print count requires a successful login. Otherwise the method
                // returns and the window stays open.
                if (mau_tu_in == "1" && nd51 == "1" && !StartUpTrans.GetSl_in(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString()).ToString().Equals("0"))
                {
                    FrmLogin frmLogin = new FrmLogin();
                    frmLogin.ShowDialog();
                    if (!frmLogin.IsLogined)
                    {
                        return;
                    }
                }


                dsSource.Tables[0].DefaultView[0]["so_ct_goc"] = txtctu0.Text;
                dsSource.Tables[0].DefaultView[0]["so_lien"] = Convert.ToInt16(txtlien.Text);
                dsSource.Tables[0].DefaultView[0]["ht_tt"] = txtHt_tt.Text;
                int so_ct = 1;

                int so_lien = 0, so_lien_hd = 0;

                int sl_in = 0;
                // so_lien comes from GetSo_lien for this layout and voucher, and so_lien_hd from
                // the header. sl_in is DmctInfo so_lien_xac_minh. The two TryParse reads leave 0
                // on unparsable text.
                so_lien = Convert.ToInt32(StartUpTrans.GetSo_lien(GridSearch.XGReport.ActiveRecord as DataRecord, StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString()));
                int.TryParse(dsSource.Tables[0].DefaultView[0]["so_lien_hd"].ToString(), out so_lien_hd);
                int.TryParse(StartUpTrans.DmctInfo["so_lien_xac_minh"].ToString(), out sl_in);
                // These two checks mark the header before the loop. When so_lien exceeds
                // so_lien_hd, the loop below never clears the marker.
                if (so_lien > so_lien_hd)
                {
                    dsSource.Tables[0].DefaultView[0]["ban_sao"] = "BẢN SAO";
                }

                int sl_da_in = Convert.ToInt16(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["sl_in"]);
                if (sl_da_in >= 1)
                {
                    dsSource.Tables[0].DefaultView[0]["ban_sao"] = "BẢN SAO";
                }


                // Number of print passes, rounded up: a count of 3 with a layout so_lien of 1
                // gives 3 passes, and a count of 3 with a layout so_lien of 2 gives ceil(1.5) = 2
                // passes.
                int count = Convert.ToInt16(Math.Ceiling(Convert.ToDouble(txtlien.Text) / Convert.ToDouble((GridSearch.XGReport.ActiveRecord as DataRecord).Cells["so_lien"].Value)));

                // For non-nd51 layouts so_lien_hd is replaced by the pass count, so the modulo
                // below numbers passes 1 to count.
                if (((GridSearch.XGReport.ActiveRecord as DataRecord).DataItem as DataRowView)["nd51"].ToString() != "1")
                {
                    so_lien_hd = Convert.ToInt32(count);
                }
                while (so_ct <= count)
                {
                    // Example with so_lien 1, so_lien_hd 3 and no earlier print: pass 1 is marked
                    // because 1 <= so_lien, while passes 2 and 3 are cleared. A stored print count
                    // of 1 or more marks every pass.
                    if (so_lien <= so_lien_hd)
                    {
                        if (so_ct <= so_lien || so_ct > so_lien_hd || sl_da_in >= 1)
                        {
                            dsSource.Tables[0].DefaultView[0]["ban_sao"] = "BẢN SAO";
                        }
                        else
                        {
                            dsSource.Tables[0].DefaultView[0]["ban_sao"] = "";
                        }
                    }
                    // The copy index is the pass number modulo so_lien_hd, with remainder 0 mapped
                    // to so_lien_hd. With so_lien_hd 2, passes 1, 2, 3 get 1, 2, 1. With
                    // so_lien_hd 0 the index is 0.
                    dsSource.Tables[0].DefaultView[0]["so_lien"] = so_lien_hd != 0 ? ((so_ct % so_lien_hd > 0) ? (so_ct % so_lien_hd) : so_lien_hd) : so_lien_hd;

                    dsSource.Tables[0].DefaultView[0]["so_ct_goc"] = txtctu0.Text;
                    dsSource.Tables[0].DefaultView[0]["ht_tt"] = txtHt_tt.Text;
                    InsertSubRow();

                    // One V_In per pass. The flag is true only while the pass number is within
                    // so_lien_xac_minh and the copy is unmarked. For example, with sl_in 2 and
                    // three unmarked passes it is true, true, false.
                    GridSearch.V_In(Convert.ToInt16(1), sl_in >= so_ct && string.IsNullOrEmpty(dsSource.Tables[0].DefaultView[0]["ban_sao"].ToString()));
                    so_ct++;
                }

                // After all passes, an nd51 layout that GridSearch reports as printed stores the
                // count for this voucher and layout. It then reloads sl_in into DsTrans, so later
                // clicks such as preview see the voucher as already printed.
                if (((GridSearch.XGReport.ActiveRecord as DataRecord).DataItem as DataRowView)["nd51"].ToString() == "1")
                {
                    if (GridSearch.PrintSuccess)
                    {
                        StartUpTrans.UpdateSl_in(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString(), (drv["id"]).ToString(), txtlien.Text);
                        StartUpTrans.DsTrans.Tables[0].DefaultView[0]["sl_in"] = StartUpTrans.GetSl_in(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString()).ToString();
                    }
                }
                StartUpTrans.SetPhIn(this.DataContext as DataTable);

            }
            this.Close();
        }

        private void InsertSubRow()
        {
            // Discounted totals are set to the pre-discount totals before the grid adds its sub
            // rows.
            dsSource.Tables[0].DefaultView[0]["t_tien_sau_ck_nt"] = dsSource.Tables[0].DefaultView[0]["t_tien_nt2"];
            dsSource.Tables[0].DefaultView[0]["t_tien_sau_ck"] = dsSource.Tables[0].DefaultView[0]["t_tien2"];
            dsSource.Tables[0].DefaultView[0]["so_seri"] = dsSource.Tables[0].DefaultView[0]["so_seri"];
            int stt = 1;
            // Lines are auto-numbered only for nd51 layouts, and only when no detail row of this
            // voucher has a non-empty stt yet. The count is taken on a ToTable copy of the
            // filtered view.
            if (dsSource.Tables[1].DefaultView.ToTable().Select("stt <> ''").Count() == 0 && ((GridSearch.XGReport.ActiveRecord as DataRecord).DataItem as DataRowView)["nd51"].ToString() == "1")
            {
                stt = 1;
                foreach (DataRowView drct in dsSource.Tables[1].DefaultView)
                {
                    drct["stt"] = stt;
                    stt++;
                }
            }

            GridSearch.InsertSubRow(StartUpTrans.Ma_ct, 1);
            stt = 1;
            foreach (DataRowView drcthdb in dsSource.Tables[1].DefaultView)
            {
                if (drcthdb["stt_rec0"].ToString() == "999")
                {
                    drcthdb["stt"] = DBNull.Value;
                }
                else
                {
                    drcthdb["stt"] = stt;
                }
                stt++;
            }
        }

        private void BtnInLT_Click(object sender, RoutedEventArgs e)
        {
            if (GridSearch.XGReport.ActiveRecord == null)
            {
                return;
            }

            DataRowView drv = ((GridSearch.XGReport.ActiveRecord as DataRecord).DataItem as DataRowView);
            string nd51 = drv["nd51"].ToString();
            string mau_tu_in = drv["mau_tu_in"].ToString();

            bool isstatus3 = false;
            // Rows from index 1 onward are checked. Any voucher whose tinh_trang_hddt is not "0"
            // stops continuous printing with a message.
            for (int i = 1; i < dsSource.Tables[0].Rows.Count; i++)
            {
                if (!dsSource.Tables[0].Rows[i]["tinh_trang_hddt"].ToString().Equals("0"))
                {
                    isstatus3 = true;
                    break;
                }
            }
            if (isstatus3)
            {
                ExMessageBox.Show(396, "Có chứng từ thuộc hóa đơn điện tử, không in liên tục được!", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            // With invoice management on, self-printed layouts cannot be printed continuously.
            if (StartUp.IsQLHD && mau_tu_in == "1")
            {
                ExMessageBox.Show(470, "Có chứng từ thuộc mẫu hóa đơn tự in, không in liên tục được!", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }


            // Asks for confirmation only when M_IN_HOI_CK is 1. The default button is No.
            if (StartUp.M_IN_HOI_CK == 1)
            {
                if (ExMessageBox.Show(940, "Có chắc chắn in tất cả các chứng từ đã được lọc?", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No)
                {
                    return;
                }
            }

            // A continuous layout prints every voucher in GetSttList as one dataset in a single
            // V_In call.
            if (GridSearch.IsSelectedInlt)
            {
                if (IsPhieuht())
                {
                    GridSearch.DSource = StartUp.GetDsSourceHTLT(StartUpTrans.DsTrans, StartUp.GetSttList(StartUpTrans.DsTrans));

                }
                else
                {
                    LoadDsSourceInLT(StartUp.GetSttList(StartUpTrans.DsTrans));

                }
                GridSearch.V_In();
                this.Close();
                return;
            }

            if (txtlien.Value != null)
            {
                // Same reprint login gate as in BtnIn_Click, checked against the voucher visible
                // in DsTrans.
                if (mau_tu_in == "1" && ((GridSearch.XGReport.ActiveRecord as DataRecord).DataItem as DataRowView)["nd51"].ToString() == "1" && !StartUpTrans.GetSl_in(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString()).ToString().Equals("0"))
                {
                    FrmLogin frmLogin = new FrmLogin();
                    frmLogin.ShowDialog();
                    if (!frmLogin.IsLogined)
                    {
                        return;
                    }
                    dsSource.Tables[0].DefaultView[0]["ban_sao"] = "Báº¢N SAO";
                }


                // Remembers the current voucher row so the filters can be pointed back at it after
                // the loops move them.
                int i_row = FrmSOCTPN4.iRow;
                List<int> lst_so_lien = new List<int>();
                List<int> lst_sl_in = new List<int>();

                int sl_in = 0;
                int.TryParse(StartUpTrans.DmctInfo["so_lien_xac_minh"].ToString(), out sl_in);
                // Pass count computed as in BtnIn_Click, from the copy count box and the layout's
                // so_lien.
                int count = Convert.ToInt16(Math.Ceiling(Convert.ToDouble(txtlien.Text) / Convert.ToDouble(((GridSearch.XGReport.ActiveRecord as DataRecord).Cells["so_lien"].Value))));
                // Passes are the outer loop and vouchers the inner loop. With vouchers A and B and
                // two passes, the output order is A1, B1, A2, B2.
                for (int x = 1; x <= count; x++)
                {
                    // j indexes dsSource rows by the same position as DsTrans rows, relying on
                    // dsSource being a row-for-row copy. Row 0 is not visited.
                    for (int j = 1; j < StartUpTrans.DsTrans.Tables[0].Rows.Count; j++)
                    {
                        string sttrec = dsSource.Tables[0].Rows[j]["stt_rec"].ToString();
                        // Moving both views to voucher j makes DefaultView[0], InsertSubRow and
                        // V_In work on that voucher.
                        dsSource.Tables[0].DefaultView.RowFilter = "stt_rec = '" + sttrec + "'";
                        dsSource.Tables[1].DefaultView.RowFilter = "stt_rec = '" + sttrec + "'";
                        dsSource.Tables[1].DefaultView.Sort = "stt_rec0";

                        // On the first pass the per-voucher copy number and stored print count are
                        // cached. Slot j-1 belongs to row j, and status "3" rows get slots too, so
                        // the indexes stay aligned on later passes.
                        if (x == 1)
                        {
                            lst_so_lien.Add(Convert.ToInt32(StartUpTrans.GetSo_lien(GridSearch.XGReport.ActiveRecord as DataRecord, dsSource.Tables[0].DefaultView[0]["stt_rec"].ToString())));
                            lst_sl_in.Add(Convert.ToInt16(StartUpTrans.DsTrans.Tables[0].Rows[j]["sl_in"]));
                        }

                        // Vouchers with status "3" are skipped on every pass.
                        if (dsSource.Tables[0].DefaultView[0]["status"].ToString() != "3")
                        {
                            int so_lien = lst_so_lien[j - 1];
                            int so_lien_hd = 0; int.TryParse(dsSource.Tables[0].DefaultView[0]["so_lien_hd"].ToString(), out so_lien_hd);

                            if (((GridSearch.XGReport.ActiveRecord as DataRecord).DataItem as DataRowView)["nd51"].ToString() != "1")
                            {
                                so_lien_hd = Convert.ToInt32(count);
                            }


                            // This uses the print count cached on the first pass, so the counts
                            // stored during pass 1 below do not change marking on later passes.
                            int sl_inlt = lst_sl_in[j - 1];
                            if (sl_inlt >= 1)
                            {
                                dsSource.Tables[0].DefaultView[0]["ban_sao"] = "BẢN SAO";
                            }


                            // Example with so_lien 2, so_lien_hd 3 and no earlier print: passes 1
                            // and 2 are marked and pass 3 is cleared. When so_lien exceeds
                            // so_lien_hd, every pass is marked.
                            if (so_lien > so_lien_hd)
                            {
                                dsSource.Tables[0].DefaultView[0]["ban_sao"] = "BẢN SAO";

                            }
                            else if (x <= so_lien || x > so_lien_hd || sl_inlt >= 1)
                            {
                                dsSource.Tables[0].DefaultView[0]["ban_sao"] = "BẢN SAO";
                            }
                            else
                            {
                                dsSource.Tables[0].DefaultView[0]["ban_sao"] = "";
                            }

                            dsSource.Tables[0].DefaultView[0]["so_ct_goc"] = txtctu0.Text;
                            // Copy index as in BtnIn_Click: the pass number modulo so_lien_hd,
                            // with remainder 0 mapped to so_lien_hd.
                            dsSource.Tables[0].DefaultView[0]["so_lien"] = so_lien_hd != 0 ? ((x % so_lien_hd > 0) ? (x % so_lien_hd) : so_lien_hd) : so_lien_hd;
                            dsSource.Tables[0].DefaultView[0]["ht_tt"] = txtHt_tt.Text;
                            InsertSubRow();


                            GridSearch.V_In(Convert.ToInt16(1), sl_in >= x && string.IsNullOrEmpty(dsSource.Tables[0].DefaultView[0]["ban_sao"].ToString()));

                            // For self-printed layouts, and mau_tu_in "2" nd51 layouts of vouchers
                            // using e-invoices, the print count is stored after the first pass
                            // only, so each voucher is counted once.
                            if (mau_tu_in == "1" || (mau_tu_in == "2" && nd51 == "1" && dsSource.Tables[0].Rows[j]["sd_hddt_yn"].ToString().Trim().Equals("1")))
                            {
                                if (x == 1 && GridSearch.PrintSuccess)
                                {
                                    StartUpTrans.UpdateSl_in(dsSource.Tables[0].Rows[j]["stt_rec"].ToString(), (drv["id"]).ToString(), txtlien.Text);
                                    StartUpTrans.DsTrans.Tables[0].Rows[j]["sl_in"] = StartUpTrans.GetSl_in(dsSource.Tables[0].Rows[j]["stt_rec"].ToString()).ToString();
                                }
                            }



                        }

                    }
                }
                // The print settings are saved once after all passes.
                StartUpTrans.SetPhIn(this.DataContext as DataTable);

                // Both datasets' views are pointed back at the voucher at FrmSOCTPN4.iRow, since
                // the loop left them on the last voucher visited.
                StartUpTrans.DsTrans.Tables[0].DefaultView.RowFilter = "stt_rec= '" + StartUpTrans.DsTrans.Tables[0].Rows[i_row]["stt_rec"].ToString() + "'";
                StartUpTrans.DsTrans.Tables[1].DefaultView.RowFilter = "stt_rec= '" + StartUpTrans.DsTrans.Tables[0].Rows[i_row]["stt_rec"].ToString() + "'";

                StartUpTrans.DsTrans.Tables[1].DefaultView.Sort = "stt_rec0";
                dsSource.Tables[0].DefaultView.RowFilter = "stt_rec= '" + StartUpTrans.DsTrans.Tables[0].Rows[i_row]["stt_rec"].ToString() + "'";
                dsSource.Tables[1].DefaultView.RowFilter = "stt_rec= '" + StartUpTrans.DsTrans.Tables[0].Rows[i_row]["stt_rec"].ToString() + "'";

            }
        }



        private void GridSearch_ReportPreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Double-clicking a report row previews it as if the preview button were pressed.
            this.BtnXem_Click(sender, e);
        }
        private void BtnXem_Click(object sender, RoutedEventArgs e)
        {
            if (GridSearch.XGReport.ActiveRecord == null)
            {
                return;
            }

            string sttlist = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString();
            // VcIn layouts preview through the continuous data source or GetPhieuht and skip
            // e-invoice handling and settings storage.
            if (IsPhieuht())
            {
                if (GridSearch.IsSelectedInlt)
                {
                    GridSearch.DSource = StartUp.GetDsSourceHTLT(StartUpTrans.DsTrans, sttlist);

                }
                else
                {
                    GridSearch.DSource = StartUp.GetPhieuht(sttlist);
                }
                GridSearch.V_Xem();
                return;
            }

            // A continuous non-VcIn layout previews all lines of this voucher through V_XemLT.
            if (GridSearch.IsSelectedInlt)
            {
                LoadDsSourceInLT(sttlist);
                GridSearch.V_XemLT(StartUpTrans.Ma_ct);
                return;
            }
            hddt();
            // When the voucher already has a stored print count, the preview is marked with the
            // copy marker and DsTrans sl_in is refreshed from that count.
            string sl_in = StartUpTrans.GetSl_in(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString()).ToString();
            if (!sl_in.Equals("0"))
            {

                dsSource.Tables[0].DefaultView[0]["ban_sao"] = "BẢN SAO";
                StartUpTrans.DsTrans.Tables[0].DefaultView[0]["sl_in"] = sl_in;
            }
            dsSource.Tables[0].DefaultView[0]["so_ct_goc"] = txtctu0.Text;
            dsSource.Tables[0].DefaultView[0]["ht_tt"] = txtHt_tt.Text;
            InsertSubRow();
            GridSearch.V_Xem();
            // Saves the print settings, then writes the payment text to the phin table through
            // ht_tt().
            StartUpTrans.SetPhIn(this.DataContext as DataTable);
            ht_tt();
        }


        private void txtctu0_LostFocus(object sender, RoutedEventArgs e)
        {
            // An emptied box is set back to 0 once focus has left it and its children.
            if (!txtctu0.IsFocusWithin && Convert.ToString(txtctu0.Value) == "")
            {
                txtctu0.Value = 0;
            }
        }
        private void txtlien_LostFocus(object sender, RoutedEventArgs e)
        {
            if (!txtlien.IsFocusWithin && Convert.ToString(txtlien.Value) == "")
            {
                txtlien.Value = 0;
            }
        }
        private void btnExport_Click(object sender, RoutedEventArgs e)
        {
            // Export runs only when exactly one header row is visible in dsSource's view.
            // Otherwise the click does nothing.
            if (dsSource.Tables[0].DefaultView.Count == 1)
            {
                string filename = StartUpTrans.GetFileNameExportWithSignature(dsSource.Tables[0].DefaultView[0]);

                // The window handle is passed to V_XuatPdf so the export can be tied to this
                // window.
                IntPtr mainWindowPtr = new WindowInteropHelper(this).Handle;

                string sttrec0 = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString();
                // For a continuous layout the grid source is replaced first. hddt and InsertSubRow
                // still run afterwards on dsSource.
                if (GridSearch.IsSelectedInlt)
                {
                    if (IsPhieuht())
                    {
                        GridSearch.DSource = StartUp.GetDsSourceHTLT(StartUpTrans.DsTrans, sttrec0);

                    }
                    else
                    {
                        LoadDsSourceInLT(sttrec0);
                    }
                }
                hddt();
                InsertSubRow();
                GridSearch.V_XuatPdf(filename, mainWindowPtr);

            }
        }

        private void txtHt_tt_PreviewLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Moves the caret to the start of the text before keyboard focus leaves the box.
            txtHt_tt.SelectionStart = 0;
        }

        private void txtHt_tt_LostFocus(object sender, RoutedEventArgs e)
        {
            // Keeps the header's ht_tt in step with the edited text, outside the print paths.
            dsSource.Tables[0].DefaultView[0]["ht_tt"] = txtHt_tt.Text;
        }

        private void hddt()
        {

            DataRowView drv = ((GridSearch.XGReport.ActiveRecord as DataRecord).DataItem as DataRowView);
            // E-invoice handling runs only when the layout is not marked is_hddt "1", the
            // M_SD_HDDT option is not "0", and the voucher's sd_hddt_yn is not "0".
            if (!drv["is_hddt"].ToString().Equals("1") && !JalroTra.Sys.Option.M_SD_HDDT.Trim().Equals("0") && !dsSource.Tables["TablePH"].DefaultView[0]["sd_hddt_yn"].ToString().Trim().Equals("0"))
            {
                // Each printed serial, number and template is replaced by its e-invoice
                // counterpart only when that counterpart is non-empty.
                if (dsSource.Tables["TablePH"].DefaultView[0]["so_seri_hddt"].ToString().Trim() != string.Empty)
                {
                    dsSource.Tables["TablePH"].DefaultView[0]["so_seri"] = dsSource.Tables["TablePH"].DefaultView[0]["so_seri_hddt"].ToString();
                }

                if (dsSource.Tables["TablePH"].DefaultView[0]["so_ct_hddt"].ToString().Trim() != string.Empty)
                {
                    dsSource.Tables["TablePH"].DefaultView[0]["so_ct"] = dsSource.Tables["TablePH"].DefaultView[0]["so_ct_hddt"].ToString();
                }

                if (dsSource.Tables["TablePH"].DefaultView[0]["mau_hddt"].ToString().Trim() != string.Empty)
                {
                    dsSource.Tables["TablePH"].DefaultView[0]["mau_hd"] = dsSource.Tables["TablePH"].DefaultView[0]["mau_hddt"].ToString();
                }

                // The first detail line carrying stt_rec_hdb supplies the key for the original
                // invoice lookup. If no line has one, the key stays empty.
                string sttRecHdGoc = "";
                for (int j = 0; j < dsSource.Tables["TableCT"].DefaultView.Count; j++)
                {
                    if (!string.IsNullOrEmpty(dsSource.Tables["TableCT"].DefaultView[j]["stt_rec_hdb"].ToString().Trim()))
                    {
                        sttRecHdGoc = dsSource.Tables["TableCT"].DefaultView[j]["stt_rec_hdb"].ToString().Trim();
                        break;
                    }
                }





                // The flag is set before flipping, so later print or preview clicks on the same
                // window do not flip dsSource back. On the detail lines, quantity, amounts and tax
                // in both currencies are negated, and unparsable values become 0.
                if (StartUp.M_TT_AD_HDDT.Equals(2) && !amountsNegated)
                {
                    amountsNegated = true;



                    string[] lst = new string[]{"t_tien2", "t_tien_nt2", "t_thue", "t_thue_nt", "t_tt", "t_tt_nt", "t_thuefree", "t_thue0", "t_thue5",
                        "t_thue8", "t_thue10", "t_tien_sau_ck_nt", "t_tien_sau_ck","t_tien_hangfree",
            "t_tien_hang0",
            "t_tien_hang5",
            "t_tien_hang8",
            "t_tien_hang10",
            "t_thanh_toanfree",
            "t_thanh_toan0",
            "t_thanh_toan5",
            "t_thanh_toan8",
            "t_thanh_toan10", "t_thuefree_nt", "t_thue0_nt", "t_thue5_nt",
                     "t_thue8_nt", "t_thue10_nt","t_tien_hangfree_nt",
            "t_tien_hang0_nt",
            "t_tien_hang5_nt",
            "t_tien_hang8_nt",
            "t_tien_hang10_nt",
            "t_thanh_toanfree_nt",
            "t_thanh_toan0_nt",
            "t_thanh_toan5_nt",
            "t_thanh_toan8_nt",
            "t_thanh_toan10_nt"
                    };
                    // Under adjustment mode 2 every header total, in both currencies and for each
                    // tax rate group, is printed with its sign flipped, once per window.
                    foreach (string s in lst)
                    {
                        dsSource.Tables[0].DefaultView[0][s] = -ParseDecimal(dsSource.Tables[0].DefaultView[0][s], 0);
                    }

                    foreach (DataRowView drv_ in dsSource.Tables["TableCT"].DefaultView)
                    {
                        Decimal soluong = 0;
                        Decimal.TryParse(drv_["so_luong"].ToString().Trim(), out soluong);
                        drv_["so_luong"] = -soluong;

                        Decimal tien_sck = 0;
                        Decimal.TryParse(drv_["tien2"].ToString().Trim(), out tien_sck);
                        drv_["tien2"] = -tien_sck;

                        Decimal tien_nt_sck = 0;
                        Decimal.TryParse(drv_["tien_nt2"].ToString().Trim(), out tien_nt_sck);
                        drv_["tien_nt2"] = -tien_nt_sck;

                        Decimal thue = 0;
                        Decimal.TryParse(drv_["thue"].ToString().Trim(), out thue);
                        drv_["thue"] = -thue;

                        Decimal thue_nt = 0;
                        Decimal.TryParse(drv_["thue_nt"].ToString().Trim(), out thue_nt);
                        drv_["thue_nt"] = -thue_nt;
                    }
                }
                // When the original invoice is found, the caption is built from its number,
                // template, serial and date (two-digit day and month, four-digit year) and
                // upper-cased. It is stored only when sd_hddt_yn is not "0" and tinh_trang_hddt is
                // "2".
                DataTable dtIfoHddt = StartUp.getInforHddt(sttRecHdGoc);
                if (dtIfoHddt.Rows.Count > 0)
                {
                    string ma_hddt = dtIfoHddt.DefaultView[0]["so_ct_hddt"].ToString().Trim();
                    string mau_hddt = dtIfoHddt.DefaultView[0]["mau_hddt"].ToString().Trim();
                    string seri_hddt = dtIfoHddt.DefaultView[0]["so_seri_hddt"].ToString().Trim();
                    DateTime ngay_ct1 = DateTime.Parse(dtIfoHddt.DefaultView[0]["ngay_ct"].ToString());
                    string command_dieu_chinh = "Điều chỉnh giảm cho hóa đơn số " + ma_hddt + ", Mẫu " + mau_hddt + ", Ký hiệu: " + seri_hddt + ", Ngày " + ngay_ct1.Day.ToString("00") + " Tháng " + ngay_ct1.Month.ToString("00") + " Năm " + ngay_ct1.Year.ToString("0000");
                    if (!dsSource.Tables["TablePH"].DefaultView[0]["sd_hddt_yn"].ToString().Trim().Equals("0") && dsSource.Tables["TablePH"].DefaultView[0]["tinh_trang_hddt"].ToString().Trim().Equals("2"))
                    {

                        dsSource.Tables["TablePH"].DefaultView[0]["command_dieu_chinh"] = command_dieu_chinh.ToUpper();
                    }
                }


                // AcceptChanges commits the edited header rows, so they no longer report pending
                // changes.
                dsSource.Tables["TablePH"].AcceptChanges();

            }
        }

        /// <summary>
        /// Same steps as hddt() but on the given dataset and with no amountsNegated guard, so every
        /// call flips the signs again. ExportPDT_LT calls it once on each freshly built per-voucher
        /// dataset.
        /// </summary>
        private void hddt(DataSet ds)
        {

            // The layout flags still come from the report row active in GridSearch, not from the
            // dataset passed in.
            DataRowView drv = ((GridSearch.XGReport.ActiveRecord as DataRecord).DataItem as DataRowView);
            if (!drv["is_hddt"].ToString().Equals("1") && !JalroTra.Sys.Option.M_SD_HDDT.Trim().Equals("0") && !ds.Tables["TablePH"].DefaultView[0]["sd_hddt_yn"].ToString().Trim().Equals("0"))
            {
                if (ds.Tables["TablePH"].DefaultView[0]["so_seri_hddt"].ToString().Trim() != string.Empty)
                {
                    ds.Tables["TablePH"].DefaultView[0]["so_seri"] = ds.Tables["TablePH"].DefaultView[0]["so_seri_hddt"].ToString();
                }

                if (ds.Tables["TablePH"].DefaultView[0]["so_ct_hddt"].ToString().Trim() != string.Empty)
                {
                    ds.Tables["TablePH"].DefaultView[0]["so_ct"] = ds.Tables["TablePH"].DefaultView[0]["so_ct_hddt"].ToString();
                }

                if (ds.Tables["TablePH"].DefaultView[0]["mau_hddt"].ToString().Trim() != string.Empty)
                {
                    ds.Tables["TablePH"].DefaultView[0]["mau_hd"] = ds.Tables["TablePH"].DefaultView[0]["mau_hddt"].ToString();
                }

                string sttRecHdGoc = "";
                for (int j = 0; j < ds.Tables["TableCT"].DefaultView.Count; j++)
                {
                    if (!string.IsNullOrEmpty(ds.Tables["TableCT"].DefaultView[j]["stt_rec_hdb"].ToString().Trim()))
                    {
                        sttRecHdGoc = ds.Tables["TableCT"].DefaultView[j]["stt_rec_hdb"].ToString().Trim();
                        break;
                    }
                }





                // Without a guard, calling this twice on the same dataset would restore the
                // original signs.
                if (StartUp.M_TT_AD_HDDT.Equals(2))
                {



                    string[] lst = new string[]{"t_tien2", "t_tien_nt2", "t_thue", "t_thue_nt", "t_tt", "t_tt_nt", "t_thuefree", "t_thue0", "t_thue5",
                        "t_thue8", "t_thue10", "t_tien_sau_ck_nt", "t_tien_sau_ck","t_tien_hangfree",
            "t_tien_hang0",
            "t_tien_hang5",
            "t_tien_hang8",
            "t_tien_hang10",
            "t_thanh_toanfree",
            "t_thanh_toan0",
            "t_thanh_toan5",
            "t_thanh_toan8",
            "t_thanh_toan10", "t_thuefree_nt", "t_thue0_nt", "t_thue5_nt",
                     "t_thue8_nt", "t_thue10_nt","t_tien_hangfree_nt",
            "t_tien_hang0_nt",
            "t_tien_hang5_nt",
            "t_tien_hang8_nt",
            "t_tien_hang10_nt",
            "t_thanh_toanfree_nt",
            "t_thanh_toan0_nt",
            "t_thanh_toan5_nt",
            "t_thanh_toan8_nt",
            "t_thanh_toan10_nt"
                    };
                    foreach (string s in lst)
                    {
                        ds.Tables[0].DefaultView[0][s] = -ParseDecimal(ds.Tables[0].DefaultView[0][s], 0);
                    }

                    foreach (DataRowView drv_ in ds.Tables["TableCT"].DefaultView)
                    {
                        Decimal soluong = 0;
                        Decimal.TryParse(drv_["so_luong"].ToString().Trim(), out soluong);
                        drv_["so_luong"] = -soluong;

                        Decimal tien_sck = 0;
                        Decimal.TryParse(drv_["tien2"].ToString().Trim(), out tien_sck);
                        drv_["tien2"] = -tien_sck;

                        Decimal tien_nt_sck = 0;
                        Decimal.TryParse(drv_["tien_nt2"].ToString().Trim(), out tien_nt_sck);
                        drv_["tien_nt2"] = -tien_nt_sck;

                        Decimal thue = 0;
                        Decimal.TryParse(drv_["thue"].ToString().Trim(), out thue);
                        drv_["thue"] = -thue;

                        Decimal thue_nt = 0;
                        Decimal.TryParse(drv_["thue_nt"].ToString().Trim(), out thue_nt);
                        drv_["thue_nt"] = -thue_nt;
                    }
                }
                DataTable dtIfoHddt = StartUp.getInforHddt(sttRecHdGoc);
                if (dtIfoHddt.Rows.Count > 0)
                {
                    string ma_hddt = dtIfoHddt.DefaultView[0]["so_ct_hddt"].ToString().Trim();
                    string mau_hddt = dtIfoHddt.DefaultView[0]["mau_hddt"].ToString().Trim();
                    string seri_hddt = dtIfoHddt.DefaultView[0]["so_seri_hddt"].ToString().Trim();
                    DateTime ngay_ct1 = DateTime.Parse(dtIfoHddt.DefaultView[0]["ngay_ct"].ToString());
                    string command_dieu_chinh = "Điều chỉnh giảm cho hóa đơn số " + ma_hddt + ", Mẫu " + mau_hddt + ", Ký hiệu: " + seri_hddt + ", Ngày " + ngay_ct1.Day.ToString("00") + " Tháng " + ngay_ct1.Month.ToString("00") + " Năm " + ngay_ct1.Year.ToString("0000");
                    if (!ds.Tables["TablePH"].DefaultView[0]["sd_hddt_yn"].ToString().Trim().Equals("0") && ds.Tables["TablePH"].DefaultView[0]["tinh_trang_hddt"].ToString().Trim().Equals("2"))
                    {

                        ds.Tables["TablePH"].DefaultView[0]["command_dieu_chinh"] = command_dieu_chinh.ToUpper();
                    }
                }


                ds.Tables["TablePH"].AcceptChanges();

            }
        }

        /// <summary>
        /// Works row by row on one table whose rows carry header totals and line fields together,
        /// such as table1 from GetDsSourceLT. Every row of every voucher in the table is handled.
        /// </summary>
        private void hddtLT(DataSet ds, string table_name)
        {

            DataRowView drv = ((GridSearch.XGReport.ActiveRecord as DataRecord).DataItem as DataRowView);
            // Only the layout flag and the M_SD_HDDT option are checked here. Each row's own
            // sd_hddt_yn is tested inside the loop.
            if (!drv["is_hddt"].ToString().Equals("1") && !JalroTra.Sys.Option.M_SD_HDDT.Trim().Equals("0"))
            {
                // The caption column is added when the continuous dataset lacks it, so the writes
                // below can set it.
                if (!ds.Tables[table_name].Columns.Contains("command_dieu_chinh"))
                {
                    ds.Tables[table_name].Columns.Add("command_dieu_chinh");
                }
                for (int i = 0; i < ds.Tables[table_name].Rows.Count; i++)
                {
                    DataRow dr = ds.Tables[table_name].Rows[i];
                    string stt_rec = dr["stt_rec"].ToString().Trim();

                    if (!dr["sd_hddt_yn"].ToString().Trim().Equals("0"))
                    {
                        if (dr["so_seri_hddt"].ToString().Trim() != string.Empty)
                        {
                            dr["so_seri"] = dr["so_seri_hddt"].ToString();
                        }

                        if (dr["so_ct_hddt"].ToString().Trim() != string.Empty)
                        {
                            dr["so_ct"] = dr["so_ct_hddt"].ToString();
                        }

                        if (dr["mau_hddt"].ToString().Trim() != string.Empty)
                        {
                            dr["mau_hd"] = dr["mau_hddt"].ToString();
                        }

                        string sttRecHdGoc = "";
                        // The original invoice key is taken from the first row of the same voucher
                        // that has stt_rec_hdb. Without one the key stays empty.
                        EnumerableRowCollection<DataRow> query = from x in ds.Tables[table_name].AsEnumerable()
                                                                 where x["stt_rec"].ToString().Trim() == stt_rec && !string.IsNullOrEmpty(x["stt_rec_hdb"].ToString().Trim())
                                                                 select x;
                        if (query.Count() != 0)
                        {
                            sttRecHdGoc = query.ToList()[0]["stt_rec_hdb"].ToString().Trim();
                        }

                        // Columns listed in lst_vuot are negated only when not null, while other
                        // listed columns are always negated. A null total therefore becomes 0,
                        // because ParseDecimal of "" yields 0, whereas a null tien2 stays null.
                        if (StartUp.M_TT_AD_HDDT.Equals(2))
                        {
                            string[] lst = new string[]{"t_tien2", "t_tien_nt2", "t_thue", "t_thue_nt", "t_tt", "t_tt_nt", "t_thuefree", "t_thue0", "t_thue5",
                        "t_thue8", "t_thue10", "t_tien_sau_ck_nt", "t_tien_sau_ck","t_tien_hangfree",
            "t_tien_hang0",
            "t_tien_hang5",
            "t_tien_hang8",
            "t_tien_hang10",
            "t_thanh_toanfree",
            "t_thanh_toan0",
            "t_thanh_toan5",
            "t_thanh_toan8",
            "t_thanh_toan10", "t_thuefree_nt", "t_thue0_nt", "t_thue5_nt",
                     "t_thue8_nt", "t_thue10_nt","t_tien_hangfree_nt",
            "t_tien_hang0_nt",
            "t_tien_hang5_nt",
            "t_tien_hang8_nt",
            "t_tien_hang10_nt",
            "t_thanh_toanfree_nt",
            "t_thanh_toan0_nt",
            "t_thanh_toan5_nt",
            "t_thanh_toan8_nt",
            "t_thanh_toan10_nt",
            "so_luong","tien2","tien_nt2","thue","thue_nt"
                    };
                            string[] lst_vuot = new string[]{
                    "gia2","gia_nt2","tien2","tien_nt2","thue","thue_nt"};
                            foreach (string s in lst)
                            {
                                if (lst_vuot.Any(x => x == s) == false || dr[s] != DBNull.Value)
                                    dr[s] = -ParseDecimal(dr[s], 0);
                            }



                        }
                        // Original invoice lookup and caption rule as in hddt(), applied per row.
                        DataTable dtIfoHddt = StartUp.getInforHddt(sttRecHdGoc);

                        if (dtIfoHddt.Rows.Count > 0)
                        {
                            string ma_hddt = dtIfoHddt.DefaultView[0]["so_ct_hddt"].ToString().Trim();
                            string mau_hddt = dtIfoHddt.DefaultView[0]["mau_hddt"].ToString().Trim();
                            string seri_hddt = dtIfoHddt.DefaultView[0]["so_seri_hddt"].ToString().Trim();
                            DateTime ngay_ct1 = DateTime.Parse(dtIfoHddt.DefaultView[0]["ngay_ct"].ToString());
                            string command_dieu_chinh = "Điều chỉnh giảm cho hóa đơn số " + ma_hddt + ", Mẫu " + mau_hddt + ", Ký hiệu: " + seri_hddt + ", Ngày " + ngay_ct1.Day.ToString("00") + " Tháng " + ngay_ct1.Month.ToString("00") + " Năm " + ngay_ct1.Year.ToString("0000");
                            if (!dr["sd_hddt_yn"].ToString().Trim().Equals("0") && dr["tinh_trang_hddt"].ToString().Trim().Equals("2"))
                            {

                                dr["command_dieu_chinh"] = command_dieu_chinh.ToUpper();
                            }
                        }
                    }
                }


                // Commits all row edits in the table at once after the loop.
                ds.Tables[table_name].AcceptChanges();

            }
        }

        private static decimal ParseDecimal(object value, decimal defaultvalue)
        {
            decimal rate = defaultvalue;
            // TryParse leaves 0 on failure. Every caller here also passes 0 as the default, so
            // unparsable or null values read as 0.
            decimal.TryParse(value.ToString().Trim(), out rate);
            return rate;
        }
        private void ht_tt()
        {
            // Parameterized update of the phin row for the voucher visible in DsTrans, storing the
            // payment text from txtHt_tt.
            SqlCommand cmd = new SqlCommand("update phin set ht_tt= @ht_tt where stt_rec=@stt_rec");
            cmd.Parameters.Add("@ht_tt", SqlDbType.NVarChar).Value = txtHt_tt.Text;
            cmd.Parameters.Add("@stt_rec", SqlDbType.NVarChar).Value = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString();
            Sql.ExcuteNonQuery(cmd);
        }

        private void btnPDF_lt_Click(object sender, RoutedEventArgs e)
        {
            ExportPDT_LT();
        }

        public string GetFilePDFName(DataRow dr)
        {
            string filename = "";

            // The name is the voucher date as yyyyMMdd, then ma_qs, then so_ct, joined by
            // underscores. DeleteSpecialCharacter then cleans it for use as a file name.
            filename = string.Format("{0}_{1}_{2}",Convert.ToDateTime(dr["ngay_ct"]).ToString("yyyyMMdd"), dr["ma_qs"].ToString().Trim(), dr["so_ct"].ToString().Trim());

            return SysFunc.DeleteSpecialCharacter(StartupBase.SysObj, filename);
        }
        public void ExportPDT_LT()
        {
            bool exportSuccess = false;
            string folder = "";

            if (GridSearch.XGReport.ActiveRecord == null)
            {
                return;
            }

            DataRowView drv = ((GridSearch.XGReport.ActiveRecord as DataRecord).DataItem as DataRowView);
            string mau_tu_in = drv["mau_tu_in"].ToString();
            bool isstatus3 = false;
            // Unlike BtnInLT_Click, a voucher with tinh_trang_hddt other than "0" does not stop
            // the export. It only requires a login for self-printed nd51 layouts, and cancelling
            // the login ends the method without closing the window.
            for (int i = 1; i < dsSource.Tables[0].Rows.Count; i++)
            {
                if (!dsSource.Tables[0].Rows[i]["tinh_trang_hddt"].ToString().Equals("0"))
                {
                    isstatus3 = true;
                    break;
                }
            }
            if (isstatus3)
            {
                string nd51 = drv["nd51"].ToString();
                if (mau_tu_in == "1" && nd51 == "1")
                {
                    FrmLogin frmLogin = new FrmLogin();
                    frmLogin.ShowDialog();
                    if (!frmLogin.IsLogined)
                    {
                        return;
                    }
                }
            }

            // Self-printed layouts under invoice management cannot be exported in bulk.
            if (StartUp.IsQLHD && mau_tu_in == "1")
            {
                ExMessageBox.Show(3952, "Có chứng từ thuộc mẫu hóa đơn tự in, không xuất PDF liên tục được!", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            IntPtr mainWindowPtr = new WindowInteropHelper(this).Handle;
                   


            // The question is asked only when the M_IN_HOI_CK option is "1". Answering No skips
            // the export, but the window still closes below.
            bool hoi_ck = (StartupBase.SysObj.GetOption("M_IN_HOI_CK")).ToString() == "1";
            {
                if (!hoi_ck || ExMessageBox.Show(4002, "Có chắc chắn xuất PDF tất cả các chứng từ đã được lọc?", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.Yes)
                {
                    // Cancelling the folder dialog leaves exportSuccess false, so the window
                    // closes without offering to open a folder.
                    using (FolderBrowserDialog folderDialog = new FolderBrowserDialog())
                    {
                        DialogResult result = folderDialog.ShowDialog();

                        if (result == System.Windows.Forms.DialogResult.OK)
                        {
                            folder = folderDialog.SelectedPath;

                            for (int i = 1; i < StartUpTrans.DsTrans.Tables[0].Rows.Count; i++)
                            {

                                // Status "3" vouchers are skipped. Row 0 is not visited, the same
                                // as in BtnInLT_Click.
                                if (dsSource.Tables[0].Rows[i]["status"].ToString() != "3")
                                {
                                    // A voucher is exported when it does not use e-invoices
                                    // (sd_hddt_yn "0") or when its ma_dvcs matches the first row
                                    // of DmdvcsInfo.
                                    if (dsSource.Tables[0].Rows[i]["sd_hddt_yn"].ToString().Equals("0") || StartupBase.SysObj.DmdvcsInfo.Rows[0]["ma_dvcs"].ToString().Trim().Equals(dsSource.Tables[0].Rows[i]["ma_dvcs"].ToString().Trim()))
                                    {
                                        string sttrec0 = dsSource.Tables[0].Rows[i]["stt_rec"].ToString();
                                        string namepdf = GetFilePDFName(dsSource.Tables[0].Rows[i]);
                                        // A continuous layout rebuilds the grid source for this
                                        // voucher and exports it directly.
                                        if (GridSearch.IsSelectedInlt)
                                        {

                                            if (IsPhieuht())
                                            {
                                                GridSearch.DSource = StartUp.GetDsSourceHTLT(StartUpTrans.DsTrans, sttrec0);

                                            }
                                            else
                                            {
                                                LoadDsSourceInLT(sttrec0);
                                            }

                                            GridSearch.V_XuatPdf_LT(folder, namepdf, mainWindowPtr);
                                        }
                                        else
                                        {
                                            // Builds a one-voucher dataset. The header schema is
                                            // cloned and row i's values are copied, so later edits
                                            // to dsok leave dsSource rows unchanged.
                                            DataSet dsok = new DataSet();

                                            DataTable dt = dsSource.Tables[0].Clone();
                                            DataRow drow = dsSource.Tables[0].Rows[i];
                                            dt.Rows.Add(drow.ItemArray);
                                            dt.TableName = "TablePH";


                                            // dv1 is dsSource's own detail view, so its RowFilter
                                            // stays on this voucher after the loop. ToTable
                                            // returns an independent table in the view's sort
                                            // order.
                                            DataView dv1 = dsSource.Tables[1].DefaultView;
                                            dv1.RowFilter = "stt_rec= '" + sttrec0 + "'";
                                            DataTable dt1 = dv1.ToTable();
                                            DataTable dt2 = dt1;
                                            dt2.TableName = "TableCT";

                                            dt.DefaultView.RowFilter = "stt_rec= '" + sttrec0 + "'";
                                            dt2.DefaultView.RowFilter = "stt_rec= '" + sttrec0 + "'";
                                            dt2.DefaultView.Sort = "stt_rec0";

                                            dsok.Tables.Add(dt);
                                            // Lines are numbered 1..n in stt_rec0 order when the
                                            // stt column exists.
                                            for (int j = 0; j < dt2.Rows.Count; j++)
                                            {

                                                if (dt2.Columns.Contains("stt"))
                                                    dt2.Rows[j]["stt"] = j + 1;
                                            }
                                            dt2.AcceptChanges();
                                            dsok.Tables.Add(dt2);
                                            // These are the constructor's preparation steps, but
                                            // here lines are merged before empty tax codes are
                                            // filled. The tables are already named TablePH and
                                            // TableCT, so the helpers fall back to those names.
                                            StartUp.GetDmnt(dsok);
                                            dsok.Tables.Add(CreateTableInfo().Copy());
                                            dsok.Tables.Add(CreateTableMST(StartUp.M_MA_THUE, "TableMST_NB").Copy());
                                            dsok.Tables.Add(CreateTableMST(dsok.Tables["TablePH"].Rows[0]["ma_so_thue"].ToString().TrimEnd(), "TableMST_NM").Copy());
                                            GopDong90(dsok);
                                            CreateFormatMoney(dsok);
                                            UpdateEmptyTaxCode(dsok);
                                            FrmSOCTPN4.CalTax(dsok.Tables[0], dsok.Tables[1]); 
                                            // Flips signs and sets the caption on this copy only,
                                            // leaving dsSource as it was.
                                            hddt(dsok);
                                            GridSearch.DSource = dsok;
                                            InsertSubRow();


                                            GridSearch.V_XuatPdf_LT(folder, namepdf, mainWindowPtr);
                                        }
                                    }
                                }
                            }
                            // Set once a folder is chosen, even if no voucher passed the filters.
                            exportSuccess = true;
                        }
                    }
                

                }
            }
            if (exportSuccess)
            {
                if (ExMessageBox.Show(3901, "Chương trình đã thực hiện xong, có muốn mở thư mục chứa tệp PDF?", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.Yes)
                {
                    // Opens the chosen folder through the shell.
                    Process.Start(folder);
                }
            }
            this.Close();

         
        }

        private void BtnXemLT_Click(object sender, RoutedEventArgs e)
        {
            if (GridSearch.XGReport.ActiveRecord == null)
            {
                return;
            }

            if (IsPhieuht())
            {
                // Continuous preview covers every voucher in GetSttList(dsSource). VcIn layouts
                // use the HTLT source.
                GridSearch.DSource = StartUp.GetDsSourceHTLT(StartUpTrans.DsTrans, StartUp.GetSttList(dsSource));
                GridSearch.V_XemLT(StartUpTrans.Ma_ct);
            }
            else
            {

                LoadDsSourceInLT(StartUp.GetSttList(dsSource));

                GridSearch.V_XemLT(StartUpTrans.Ma_ct);

            }
        }
        private void LoadDsSourceInLT(string sttlist)
        {
            string tablename = "";
            // The table name is chosen from the grid's current source before that source is
            // replaced two lines below.
            if (GridSearch.DSource.Tables.Contains("Table"))
            {
                tablename = "Table";
            }
            else
            {
                tablename = "TablePH";
            }

            // GetDsSourceLT builds the continuous dataset from dsSource for the given stt_rec
            // list. Its table1 then gets discounted totals and recomputed tax.
            GridSearch.DSource = StartUp.GetDsSourceLT(dsSource, sttlist);
            UpdateDataXemLT(GridSearch.DSource);

            // The header row filter is carried over from dsSource, so DefaultView[0] below is the
            // same voucher that dsSource shows.
            GridSearch.DSource.Tables[tablename].DefaultView.RowFilter = dsSource.Tables[tablename].DefaultView.RowFilter;
            GridSearch.DSource.Tables[tablename].DefaultView[0]["so_ct_goc"] = txtctu0.Value;
            // The last table index is passed to InsertSubRowLT. hddtLT then overlays e-invoice
            // data on table1 after the sub rows are in place.
            GridSearch.InsertSubRowLT(StartUpTrans.Ma_ct, GridSearch.DSource.Tables.Count - 1);
            hddtLT(GridSearch.DSource, "table1");
            StartUpTrans.SetPhIn(this.DataContext as DataTable);


        }
        private bool IsPhieuht()
        {
            // Callers check that an active record exists before calling. The cast assumes it is a
            // data record.
            DataRecord dr = (DataRecord)GridSearch.XGReport.ActiveRecord;
            DataRowView drv = (DataRowView)dr.DataItem;
            string Nhom_bc = drv["nhom_bc"].ToString().Trim();
            return Nhom_bc == "VcIn";
        }

        private void BtnThoat_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        public static void GopDong90(DataSet ds)
        {
            string name_table = "table";
            string name_table_ct = "table1";
            // Works on either table naming, "table"/"table1" or "TablePH"/"TableCT".
            if (!ds.Tables.Contains(name_table))
            {
                name_table = "TablePH";
            }
            if (!ds.Tables.Contains(name_table_ct))
            {
                name_table_ct = "TableCT";
            }
            
            foreach (object item in ds.Tables[name_table].Rows)
            {
                string stt_rec = ((item as DataRow)["stt_rec"]).ToString().Trim();
                if (!string.IsNullOrEmpty(stt_rec))
                {
                    EnumerableRowCollection<DataRow> query = from x in ds.Tables[name_table_ct].AsEnumerable()
                                                             where x["ma_loai"].ToString().Trim() == "90"
                                                             && x["stt_rec"].ToString().Trim() == stt_rec
                                                             select x;
                    // Vouchers without ma_loai 90 lines are left unchanged. The new line copies
                    // only stt_rec, stt_rec0, ma_loai and the two summed amounts, so its other
                    // columns keep their defaults.
                    if (query.Count() != 0)
                    {
                        DataRow nrw2 = ds.Tables[name_table_ct].NewRow();

                        nrw2["stt_rec"] = stt_rec;
                        nrw2["stt_rec0"] = (from x in ds.Tables[name_table_ct].AsEnumerable()
                                            where x["stt_rec"].ToString().Trim() == stt_rec
                                            select x["stt_rec0"].ToString()).Max() + "1";
                        nrw2["ma_loai"] = "90";
                        nrw2["tien2"] = query.Sum(x => ParseDecimal(x["tien2"], 0));
                        nrw2["tien_nt2"] = query.Sum(x => ParseDecimal(x["tien_nt2"], 0));
                        int count = query.Count();
                        // The query is re-run on each ElementAt(0), so every removal exposes the
                        // next matching line. The loop count is fixed before removal starts.
                        for (int i = 0; i < count; i++)
                        {
                            ds.Tables[name_table_ct].Rows.Remove(query.ElementAt(0));
                        }
                        ds.Tables[name_table_ct].Rows.Add(nrw2);
                    }
                }
            }
            // Commits the removals and additions, so the removed rows disappear from later change
            // tracking.
            ds.Tables[name_table_ct].AcceptChanges();
        }

        public void CreateFormatMoney( DataSet ds)
        {
            // Returns at once when FormatsTable already exists, so repeated calls on one dataset
            // add only one format row.
            if (ds.Tables.Contains("FormatsTable"))
            {
                return;
            }
            ds.Tables.Add(new DataTable("FormatsTable"));
            ds.Tables["FormatsTable"].Columns.Add(new DataColumn("M_IP_TIEN"));
            ds.Tables["FormatsTable"].Columns.Add(new DataColumn("M_IP_TIEN_NT"));
            DataRow dr = ds.Tables["FormatsTable"].NewRow();
            // One row carrying the local and foreign-currency money formats from StartUp.
            dr["M_IP_TIEN"] = StartUp.M_IP_TIEN;
            dr["M_IP_TIEN_NT"] = StartUp.M_IP_TIEN_NT;
            ds.Tables["FormatsTable"].Rows.Add(dr);
        }

        public static void UpdateEmptyTaxCode(DataSet ds)
        {
            // Uses table1 when present, otherwise TableCT.
            string name_table_ct = "table1";
            if (!ds.Tables.Contains(name_table_ct))
            {
                name_table_ct = "TableCT";
            }
            DataRowCollection rows = ds.Tables[name_table_ct].Rows;
            for (int i = 0; i < rows.Count; i++)
            {
                // ma_loai 90 lines keep an empty tax code. Every other line with a blank ma_thue_i
                // is given "KT".
                if (rows[i]["ma_loai"].ToString().Trim() == "90")
                {
                    continue;
                }
                if (string.IsNullOrEmpty(rows[i]["ma_thue_i"].ToString().Trim()))
                {
                    rows[i]["ma_thue_i"] = "KT";
                }
            }
        }
    }
}

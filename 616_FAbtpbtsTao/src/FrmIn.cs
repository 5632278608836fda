/*
 * Prints vouchers for rows handed in by the caller, who sets Rows and then shows this dialog. OK
 * runs the FAbtpbts_Tao_PRINT procedure once for each row whose isctrow column is "1". Each result
 * with more than two tables fills xtraReport1 through SubSystem.InPhieu and appears in a modal
 * FrmPrintPopup2, so vouchers are handled one after another. Series, voucher type, currency and
 * account come from this form and are the same for every row; year, period, date, voucher code and
 * number come from each row. FormClosed tells the caller when the window has closed, and SetLang
 * switches the captions between two languages.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Windows;
using System.Windows.Controls;
using JalroTra;
using LorlaNor;

namespace FAbtpbts_Tao
{
    public partial class FrmIn
    {
        #region "Varirable"
        public Window MainWindow { get; set; }
        /// <summary>
        /// Raised from the Closed handler with that handler's sender and arguments; nothing happens
        /// when nobody has subscribed.
        /// </summary>
        public event EventHandler FormClosed;

        /// <summary>
        /// Set by the caller before the dialog opens. It is empty by default, and then OK prints
        /// nothing and just closes the form.
        /// </summary>
        public DataRowView[] Rows = new DataRowView[] { };

        DateTime dtendOfPeriod, dtstartOfPeriod;

        #endregion

        public FrmIn()
        {
            InitializeComponent();
        }
        private void FrmLocateRptDetail_Load(object sender, RoutedEventArgs e)
        {

        }

        #region "Set ngôn ng"

        /// <summary>
        /// Swaps the title and the label captions; a false argument selects the English texts.
        /// </summary>
        public void SetLang(bool isVietnamese)
        {
            if (isVietnamese)
            {
                Title = "Chn bút toán";
                lblTabGridName.Text = "Chung";
                lblDate.Text = "Ngày chng t";
                lblMa_qs.Text = "Quyn s";
                lblVoucherNo.Text = "S chng t";
                lblDescription.Text = "Din gii";
                lblSty.Text = "Loi tin";
            }
            else
            {
                Title = "Select voucher";
                lblTabGridName.Text = "General";
                lblDate.Text = "Voucher date";
                lblMa_qs.Text = "Series";
                lblVoucherNo.Text = "Voucher No";
                lblDescription.Text = "Description";
                lblSty.Text = "Currency type";
            }
        }
        #endregion

        private void FrmLocateRptDetail_Closed(object sender, EventArgs e)
        {
            if (FormClosed != null)
                FormClosed(sender, e);
        }

        #region "Events"

        /// <summary>
        /// Does nothing unless ValidData passes, and then the form stays open. Any exception from
        /// the queries or from printing is shown in a message box and also leaves the form open.
        /// </summary>
        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (ValidData())
                {
                    // True until the first printable voucher is reached, so FrmPrintPopup2's print
                    // and Excel mode is set only once; because those are static members, later
                    // popups keep that setting.
                    Boolean flag = true;
                    string cauhinhBCTQ = StartUp.cmd.GetValueOption("M_IN_NGAY_GIONO", StartUp.SysObj);
                    var cmd = new SqlCommand();
                    cmd.CommandText = "SELECT top 1 tk FROM dmtk WHERE action=0 and (tk_dd=1 OR tk_ng=1)";
                    var dt = StartUp.SysObj.ExcuteReader(cmd).Tables[0];
                    // Takes the first matching account from dmtk, or "11" when the query returns
                    // no rows; the @tk_ung_quy parameter also turns a blank account into "11".
                    var tk_dd = dt.Rows.Count == 0 ? "11" : dt.Rows[0]["tk"].ToString();

                    // The command and its parameters are built once and reused. The loop only
                    // overwrites values, so @MA_QS, @loai_phieu, @loai_tien and @tk_ung_quy stay
                    // the same for all rows, and each processed row replaces the first year and
                    // period values.
                    var command = new SqlCommand();
                    command.CommandText =
                        "Exec [dbo].[FAbtpbts_Tao_PRINT] @Nam, @ky, @ngay_ct, @Ma_ct, @MA_QS, @so_ct, @loai_phieu, @loai_tien, @tk_ung_quy, @print";
                    command.Parameters.Add("@Nam", SqlDbType.Decimal).Value = StartUp.nam;
                    command.Parameters.Add("@ky", SqlDbType.Decimal).Value = StartUp.ky;
                    command.Parameters.Add("@ngay_ct", SqlDbType.SmallDateTime).Value = DBNull.Value;
                    command.Parameters.Add("@Ma_ct", SqlDbType.VarChar).Value = "PK5";
                    command.Parameters.Add("@MA_QS", SqlDbType.VarChar).Value = ddmMa_qs.Text;
                    command.Parameters.Add("@so_ct", SqlDbType.VarChar).Value = "";
                    command.Parameters.Add("@loai_phieu", SqlDbType.VarChar).Value = ddmLoaiPhieu.Text;
                    command.Parameters.Add("@loai_tien", SqlDbType.Char).Value = cmbLoai_tien.Text;
                    command.Parameters.Add("@tk_ung_quy", SqlDbType.Char).Value = tk_dd == "" ? "11" : tk_dd;
                    command.Parameters.Add("@print", SqlDbType.Bit).Value = false;

                    foreach (var r in Rows)
                    {
                        // Only rows whose isctrow column trims to "1" are printed; the loop skips
                        // all others.
                        var soctRow = r["isctrow"].ToString().Trim() == "1";
                        if (!soctRow)
                        {
                            continue;
                        }
                        command.Parameters["@Nam"].Value = r["nam"].ToString().Trim();
                        command.Parameters["@ky"].Value = r["ky"].ToString().Trim();
                        command.Parameters["@ngay_ct"].Value = r["ngay_ct"];
                        command.Parameters["@Ma_ct"].Value = r["ma_ct"].ToString().Trim();
                        command.Parameters["@MA_QS"].Value = ddmMa_qs.Text;
                        command.Parameters["@so_ct"].Value = r["so_ct"].ToString().Trim();

                        // @print becomes true only when CalcStar returns "**" for the row's
                        // voucher code.
                        if (CalcStar(r["ma_ct"].ToString().Trim()) == "**")
                            command.Parameters["@print"].Value = true;
                        else
                            command.Parameters["@print"].Value = false;

                        ds = new DataSet();
                        ds = StartUp.SysObj.ExcuteReader(command);
                        // Two or fewer result tables means this row has nothing to print, and the
                        // loop moves on without a popup.
                        if (ds.Tables.Count > 2)
                        {
                            // Every printed voucher overwrites Stt_rec and Ma_ct with the first
                            // row of pnlMaster.
                            Stt_rec = pnlMaster.Rows[0]["stt_rec"].ToString();
                            Ma_ct = pnlMaster.Rows[0]["ma_ct"].ToString();
                            // The first row of table 0 serves as master data and the first row of
                            // table 2 as detail data; the ma_dvcs value from table 0 selects the
                            // unit information passed to the report.
                            DataRow drM = ds.Tables[0].Rows[0];
                            DataRow drCt = ds.Tables[2].Rows[0];
                            DataTable dt1 = SubSystem.GetDmdvcsInfo(drM["ma_dvcs"].ToString(), StartUp.SysObj);
                            DataRow drDvcs = dt1.Rows[0];

                            SubSystem.InPhieu(xtraReport1, drM, drCt, drDvcs);

                            xtraReport1.CreateDocument();

                            // Prints every page in black and white as one uncollated copy;
                            // StandardPrintController prints without the .NET print-progress
                            // dialog.
                            xtraReport1.PrintDocument.PrinterSettings.PrintRange = System.Drawing.Printing.PrintRange.AllPages;
                            xtraReport1.PrintDocument.PrinterSettings.DefaultPageSettings.Color = false;
                            xtraReport1.PrintDocument.PrinterSettings.Copies = 1;
                            xtraReport1.PrintDocument.PrintController = new System.Drawing.Printing.StandardPrintController();
                            xtraReport1.PrintDocument.PrinterSettings.Collate = false;

                            FrmPrintPopup2.Report = xtraReport1;
                            FrmPrintPopup2.btnOK1IsEnabled = true;

                            if (flag == true)
                            {
                                FrmPrintPopup2.isPrint = true;
                                FrmPrintPopup2.isExcel = false;
                                flag = false;
                            }

                            // ShowDialog blocks, so the next row is not printed until this popup
                            // closes.
                            var frmPrint = new FrmPrintPopup2();
                            frmPrint.ShowDialog();
                        }
                    }

                    // Reached only after every row has been processed without an exception.
                    Close();
                }
            }
            catch (Exception ex)
            {
                ExMessageBox.Show(0, StartUp.SysObj, ex.Message);
            }
        }

        private void btnExit_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
        #endregion
    }
}

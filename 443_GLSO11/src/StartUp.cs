/*
 * Runs a report for one account, tk. Run reads the currency setting, the dates and number formats,
 * and the menu's command row, then shows FrmGLSO11 modally. CallReport executes the command row's
 * stored procedure. It puts the two result tables in the shared dsglso1 and shows them in a
 * FormBrowse with three summary rows for opening, period and closing amounts. In the browse,
 * Ctrl+L reopens the filter form, Ctrl+R refreshes the same browse with the form's values, and F7
 * previews dsglso1 through ReportManager. All state is static, so CallReport with isFirstLoad true
 * must run before the handlers or the refresh path, which use oBrowse and _Form.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using LorlaNor;
using SmReport;
using System.Data;
using LorlaNor.SM;
using LorlaNor.SM.FormBrowse;
using JalroTra;
using System.Windows.Controls;
using System.Windows.Ink;

namespace GLSO11
{
    public class StartUp : StartupBase
    {
        /// <summary>
        /// The menu's command row. It supplies store_proc, rep_file, title, title2 and the four
        /// browse view names, and every later step reads it.
        /// </summary>
        public static DataRow CommandInfo;

        /// <summary>
        /// Empty when the M_NGAY_MS system variable is null or equals default(DateTime). Otherwise
        /// it holds that date as a short date string in the current culture.
        /// </summary>
        public static string
            m_ngay_ms = string.Empty;
        public static DateTime M_ngay_ct0;
        public static string M_IP_TIEN;
        public static string M_IP_TIEN_NT;
        public static string M_ma_nt0;
        /// <summary>
        /// Holds the report tables named tbMain and tabledk_tk_ck. Each refresh replaces these two
        /// by name, and F7 passes the whole set to the report preview.
        /// </summary>
        public static DataSet dsglso1 = new DataSet();
        private static FrmGLSO11 _Form;
        /// <summary>
        /// False while the browse may still be open. The Closing handlers added by Ctrl+L read it
        /// to choose between hiding the filter form and letting it close.
        /// </summary>
        private static bool browseClosed;

        public static string TableList = "v_GLSO11";
        public static string Title = "";

        private static FormBrowse oBrowse;
        /// <summary>
        /// The mau_bc given on first load, which F7 passes to ReportManager. The refresh branch
        /// leaves it unchanged.
        /// </summary>
        static int KindStyleReport = -1;
        static System.Data.SqlClient.SqlCommand cmd;

        public override void Run()
        {
           
            Namespace = "GLSO11";

            M_ma_nt0 = SysObj.GetOption("M_MA_NT0").ToString();
            M_ngay_ct0 = (DateTime) SysObj.GetSysVar("M_NGAY_KY1");
            // The system variable is fetched up to three times: null gives "", the default date
            // gives "", and any other value gives its date part as a string.
            m_ngay_ms = (SysObj.GetSysVar("M_NGAY_MS") != null)? ((DateTime)SysObj.GetSysVar("M_NGAY_MS") == new DateTime()) ? "" : ((DateTime) SysObj.GetSysVar("M_NGAY_MS")).Date.ToShortDateString() : "";

            M_IP_TIEN = SysObj.GetOption("M_IP_TIEN").ToString();
            M_IP_TIEN_NT = SysObj.GetOption("M_IP_TIEN_NT").ToString();

            CommandInfo = SysFunc.GetCommandInfo(SysObj, Menu_Id);

            Title = SysFunc.Cat_Dau(CommandInfo["title"].ToString());

            // Any language other than "V" takes the title2 column instead of title, after the same
            // Cat_Dau call.
            if(M_LAN != "V") Title = SysFunc.Cat_Dau(CommandInfo["title2"].ToString());


            if (CommandInfo != null)
            {
                _Form = new FrmGLSO11();
                // Resets the flag for the new form, so the hide-on-close handlers apply again
                // while its browse is open.
                browseClosed = false;
                SysFunc.LoadIcon(_Form);
                _Form.Title = Title;
                _Form.ShowDialog();
            }
        }

        /// <summary>
        /// tu_ngay and den_ngay must not be null, since ToString is called on them. An empty string
        /// passes "", and other values are formatted as eight-digit yyyyMMdd. ma_dvcs gets "%"
        /// appended, so "A" becomes "A%" and an empty code becomes "%". mau_bc 0 or 1 chooses the
        /// browse view.
        /// </summary>
        public static void CallReport(bool isFirstLoad, String tk, String ten_tk, object tu_ngay, object den_ngay,
         int mau_bc,  object gop_tk, string ma_dvcs)
        {
            if (isFirstLoad)
            {


                string store = CommandInfo["store_proc"].ToString();
                string viewname = GetTableShow(mau_bc);
                // Recorded only here, so F7 keeps using the first load's value after any refresh.
                KindStyleReport = mau_bc;


                cmd = new System.Data.SqlClient.SqlCommand("EXEC @store @tk, @ngay_ct1, @ngay_ct2, @gop_tk, @ma_dvcs");

                cmd.Parameters.Add("@store", SqlDbType.VarChar).Value = store;
                cmd.Parameters.Add("@tk", SqlDbType.VarChar).Value = tk;
                cmd.Parameters.Add("@ngay_ct1", SqlDbType.VarChar).Value = string.IsNullOrEmpty(tu_ngay.ToString()) ? "" : string.Format("{0:yyyyMMdd}", tu_ngay);
                cmd.Parameters.Add("@ngay_ct2",SqlDbType.VarChar).Value = string.IsNullOrEmpty(den_ngay.ToString()) ? "" : string.Format("{0:yyyyMMdd}", den_ngay);
                cmd.Parameters.Add("@gop_tk",SqlDbType.Int).Value = gop_tk;
                cmd.Parameters.Add("@ma_dvcs", SqlDbType.VarChar).Value = ma_dvcs + "%";

                // Each ExcuteReader call executes cmd. Table 0 of the first result becomes the
                // grid rows, and table 1 of the second becomes tabledk_tk_ck.
                DataTable dtt = SysObj.ExcuteReader(cmd).Tables[0];
                DataTable dtSum = SysObj.ExcuteReader(cmd).Tables[1];

                dtt.TableName = "tbMain";
                dtSum.TableName = "tabledk_tk_ck";
                // The dataset stores copies, while the browse binds to dtt's own view.
                dsglso1.Tables.Add(dtt.Copy());
                dsglso1.Tables.Add(dtSum.Copy());

                oBrowse = new FormBrowse(SysObj, dtt.DefaultView, viewname);
                // Handlers are attached once, on first load. Refreshes reuse this same oBrowse, so
                // they are not attached again.
                oBrowse.F7 += oBrowse_F7;
                oBrowse.CTRL_R += oBrowse_CTRL_R;
                oBrowse.CTRL_L += oBrowse_CTRL_L;

                oBrowse.frmBrw.oBrowse.FieldSettings.AllowEdit = false;
                oBrowse.frmBrw.Title = Title + (M_LAN.Equals("V") ? ": Tk " : ": Account ") + tk;
            }
            else
            {
                string store = CommandInfo["store_proc"].ToString();
                string viewname = GetTableShow(mau_bc);
                cmd = new System.Data.SqlClient.SqlCommand("EXEC @store @tk, @ngay_ct1, @ngay_ct2, @gop_tk, @ma_dvcs");

                cmd.Parameters.Add("@store", SqlDbType.VarChar).Value = store;
                cmd.Parameters.Add("@tk", SqlDbType.VarChar).Value = tk;
                cmd.Parameters.Add("@ngay_ct1", SqlDbType.VarChar).Value = string.IsNullOrEmpty(tu_ngay.ToString()) ? "" : string.Format("{0:yyyyMMdd}", tu_ngay);
                cmd.Parameters.Add("@ngay_ct2", SqlDbType.VarChar).Value = string.IsNullOrEmpty(den_ngay.ToString()) ? "" : string.Format("{0:yyyyMMdd}", den_ngay);
                cmd.Parameters.Add("@gop_tk", SqlDbType.Int).Value = gop_tk;
                cmd.Parameters.Add("@ma_dvcs", SqlDbType.VarChar).Value = ma_dvcs + "%";

                // The old tables are removed first because a DataSet rejects a second table with
                // the same name.
                if (dsglso1.Tables.Contains("tbMain"))
                    dsglso1.Tables.Remove("tbMain");
                if (dsglso1.Tables.Contains("tabledk_tk_ck"))
                    dsglso1.Tables.Remove("tabledk_tk_ck");

                DataTable dt = SysObj.ExcuteReader(cmd).Tables[0].Copy();
                DataTable dtSum = SysObj.ExcuteReader(cmd).Tables[1].Copy();
                dt.TableName = "tbMain";
                dtSum.TableName = "tabledk_tk_ck";
                // The grid gets its own copy, separate from the table stored in dsglso1.
                oBrowse.frmBrw.oBrowse.DataSource = dt.Copy().DefaultView;
                dsglso1.Tables.Add(dt);
                dsglso1.Tables.Add(dtSum);

                oBrowse.frmBrw.Title = Title + (M_LAN.Equals("V") ? ": Tk " : ": Account ") + tk;
                // Clears the grid's existing summary definitions and rebuilds the summary fields
                // before the three summary rows are added again below.
                oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();
                oBrowse.UpdateSumaryFields();
                oBrowse.SetActiveRecord();
            }

            // These neutral labels stay in place when the summary row below is missing.
            string sodudk = M_LAN == "V" ? "Số dư đầu kỳ:" : "Opening balance:";
            string phatsinh = M_LAN == "V" ? "Tổng phát sinh trong kỳ:" : "Total arising amount:";
            string soducuoi = M_LAN == "V" ? "Số dư cuối kỳ:" : "Closing balance:";

            // The amounts come from the first row of the dataset's third table, read by index, not
            // by name.
            if (dsglso1.Tables[2].Rows.Count > 0)
            {
                decimal no_dk = DecimalTryParse(dsglso1.Tables[2].Rows[0]["no_dk"]),
                    co_dk = DecimalTryParse(dsglso1.Tables[2].Rows[0]["co_dk"]),
                    no_dk_nt = DecimalTryParse(dsglso1.Tables[2].Rows[0]["no_dk_nt"]),
                    co_dk_nt = DecimalTryParse(dsglso1.Tables[2].Rows[0]["co_dk_nt"]);

                // Debit is checked first: no_dk 0 and co_dk 500 give the credit label, both
                // positive give the debit label, and both zero keep the neutral label.
                if (no_dk > 0)
                {
                    sodudk = M_LAN == "V" ? "Số dư nợ đầu kỳ:" : "Opening debit balance:";
                }
                else if (co_dk > 0)
                {
                    sodudk = M_LAN == "V" ? "Số dư có đầu kỳ:" : "Opening credit balance:";
                }
                else
                {
                    sodudk = M_LAN == "V" ? "Số dư đầu kỳ:" : "Opening balance:";
                }

                decimal no_ck = DecimalTryParse(dsglso1.Tables[2].Rows[0]["no_ck"]),
                    co_ck = DecimalTryParse(dsglso1.Tables[2].Rows[0]["co_ck"]),
                    no_ck_nt = DecimalTryParse(dsglso1.Tables[2].Rows[0]["no_ck_nt"]),
                    co_ck_nt = DecimalTryParse(dsglso1.Tables[2].Rows[0]["co_ck_nt"]);

                // Same choice for the closing label, using no_ck and co_ck.
                if (no_ck > 0)
                {
                    soducuoi = M_LAN == "V" ? "Số dư nợ cuối kỳ:" : "Closing debit balance:";
                }
                else if (co_ck > 0)
                {
                    soducuoi = M_LAN == "V" ? "Số dư có cuối kỳ:" : "Closing credit balance:";
                }
                else
                {
                    soducuoi = M_LAN == "V" ? "Số dư cuối kỳ:" : "Closing balance:";
                }

                decimal ps_no = DecimalTryParse(dsglso1.Tables[2].Rows[0]["ps_no"]),
                    ps_co = DecimalTryParse(dsglso1.Tables[2].Rows[0]["ps_co"]),
                    ps_no_nt = DecimalTryParse(dsglso1.Tables[2].Rows[0]["ps_no_nt"]),
                    ps_co_nt = DecimalTryParse(dsglso1.Tables[2].Rows[0]["ps_co_nt"]);


                // Each summary row puts the label under dien_giai and the four amounts under the
                // ps_ columns. Base-currency amounts use the M_IP_TIEN format and foreign-currency
                // amounts use M_IP_TIEN_NT. The opening and closing rows reuse the ps_ columns as
                // well.
                oBrowse.AddValueSummary(new[]
                    {
                        "dien_giai",
                        "ps_no",
                        "ps_co",
                        "ps_no_nt",
                        "ps_co_nt"
                },
                    new[]
                    {
                        sodudk,
                        no_dk.ToString(M_IP_TIEN),
                        co_dk.ToString(M_IP_TIEN),
                        no_dk_nt.ToString(M_IP_TIEN_NT),
                        co_dk_nt.ToString(M_IP_TIEN_NT)
                });

                oBrowse.AddValueSummary(new[]
                    {
                    "dien_giai",
                    "ps_no",
                    "ps_co",
                    "ps_no_nt",
                    "ps_co_nt"
                },
                    new[]
                    {
                    phatsinh,
                    ps_no.ToString(M_IP_TIEN),
                    ps_co.ToString(M_IP_TIEN),
                    ps_no_nt.ToString(M_IP_TIEN_NT),
                    ps_co_nt.ToString(M_IP_TIEN_NT)
                });

                oBrowse.AddValueSummary(new[]
                    {
                    "dien_giai",
                    "ps_no",
                    "ps_co",
                    "ps_no_nt",
                    "ps_co_nt"
                },
                    new[]
                    {
                       soducuoi,
                        no_ck.ToString(M_IP_TIEN),
                        co_ck.ToString(M_IP_TIEN),
                        no_ck_nt.ToString(M_IP_TIEN_NT),
                        co_ck_nt.ToString(M_IP_TIEN_NT)
                });
            }
            else
            {
                // With no row, the three summary rows carry only their neutral labels and no
                // amounts.
                oBrowse.AddValueSummary(new[]
                 {
                    "dien_giai",
                },
                    new[]
                    {
                        sodudk,
                });

                oBrowse.AddValueSummary(new[]
                    {
                    "dien_giai",
                },
                    new[]
                    {
                        phatsinh,
                });

                oBrowse.AddValueSummary(new[]
                    {
                    "dien_giai",
                },
                    new[]
                    {
                       soducuoi,

                });
            }
           
            // Only the first load shows the window. ShowDialog blocks until the browse closes,
            // then the filter form is closed.
            if (isFirstLoad)
            {
                oBrowse.frmBrw.LanguageID = "GLSO11Browse";
                oBrowse.ShowDialog();
                // Set before Close so that every Closing handler added by Ctrl+L returns early and
                // the form really closes.
                browseClosed = true;
                _Form.Close();
            }

        }

        static void oBrowse_CTRL_L(object sender, EventArgs e)
        {
            _Form.isFirstLoad = false;
            _Form.Visibility = System.Windows.Visibility.Visible;
            // Focus on the account field is queued at Background priority so it runs after the
            // form has become visible.
            _Form.Dispatcher.BeginInvoke(new Action(() => _Form.txttk.IsFocus = true), System.Windows.Threading.DispatcherPriority.Background);

            // While the browse is open, closing is cancelled and the form is hidden instead, so its
            // filter values survive for Ctrl+R. Each Ctrl+L adds another copy of this handler.
            _Form.Closing += (ss, ee) =>
            {
                if (browseClosed) return;
                ee.Cancel = true;
                _Form.Visibility = System.Windows.Visibility.Hidden;
            }; 
        }

        static void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            int kieu_bc = 0;

            // Only the value "1" selects report type 1; any other value gives 0.
            if (_Form.cbmau_bc.Value.ToString().Equals("1"))
            {
                kieu_bc = 1;
            }


            // Reuses the filter form's current field values and refreshes the open browse in
            // place.
            CallReport(false, _Form.txttk.Text, _Form.tblten_tk.Text, _Form.txtngay_ct1.Value, _Form.txtngay_ct2.Value, kieu_bc,
                _Form.txtLoaibc.Value, _Form.txtMaDVCS.Text);
        }
        

        static void oBrowse_Esc(object sender, EventArgs e)
        {
        }


        //F7 Event--------------------------------------------//
        static void oBrowse_F7(object sender, EventArgs e)
        {
            // Builds the preview from the command row's rep_file and the report type recorded on
            // first load.
            ReportManager pview = new ReportManager(SysObj, CommandInfo["rep_file"].ToString(), KindStyleReport);
            // The integer pageIndex column is added only when missing. Each refresh creates a new
            // tbMain, so it is added again after one.
            if (!dsglso1.Tables["tbMain"].Columns.Contains("pageIndex"))
                dsglso1.Tables["tbMain"].Columns.Add("pageIndex", typeof(int));
            pview.Preview(dsglso1);
        }
        /// <summary>
        /// "V" picks the Vbrowse1 or Vbrowse2 column, and any other language picks Ebrowse1 or
        /// Ebrowse2. A mau_bc other than 0 or 1 returns an empty string.
        /// </summary>
        private static string GetTableShow(int mau_bc)
        {
            string viewname = string.Empty;
            switch (M_LAN)
            {
                case "V":
                    switch (mau_bc)
                    {
                        case 0:
                            viewname = CommandInfo["Vbrowse1"].ToString();
                            break;
                        case 1:
                            viewname = CommandInfo["Vbrowse2"].ToString();
                            break;
                    }
                    break;
                default:
                    switch (mau_bc)
                    {
                        case 0:
                            viewname = CommandInfo["Ebrowse1"].ToString();
                            break;
                        case 1:
                            viewname = CommandInfo["Ebrowse2"].ToString();
                            break;
                    }
                    break;
            } 
            return viewname;
        }

        /// <summary>
        /// Returns 0 for null and for text that does not parse, including the empty text of a
        /// database null. Parsing follows the current culture's number format.
        /// </summary>
        private static decimal DecimalTryParse(object value)
        {
            decimal num = 0;
            if (value != null)
                decimal.TryParse(value.ToString(), out num);
            return num;
        }
    }
}

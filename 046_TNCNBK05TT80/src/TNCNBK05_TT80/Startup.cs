/*
 * Runs a tax report screen. Run reads system options and the menu's command row, then shows the
 * filter form FrmLoc modally. CallGridReport runs the menu's stored procedure with the filter
 * values and the first four semicolon-separated menu parameters. It names the returned tables and
 * adds period info and a per-character tax code table. It then either opens a FormBrowse grid on
 * first load or refreshes the existing one. Browse shortcuts reopen the filter (CTRL_L), refresh
 * (CTRL_R), preview (F7) or open the XML export form (F4), all sharing state through static fields
 * that Run must fill first.
 */
using SmErrorLib;
using System;
using System.Data;
using System.Data.SqlClient;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using JalroTra;
using LorlaNor.SM.FormBrowse;
using static LorlaNor.SysFunc;
using static SmErrorLib.ErrorLog;

namespace TNCNBK05_TT80;

class StartUp : StartupBase
{
    /// <summary>
    /// Holds the stored procedure result plus the added info and tax code tables; it is replaced on
    /// each grid load and handed to the report preview.
    /// </summary>
    public static DataSet dsReport = new DataSet();
    public static FormBrowse oBrowse;
    public static FrmLoc _frmLoc;
    /// <summary>
    /// Stays false while the browse dialog is open, so the filter form's Closing handler cancels
    /// the close and only hides the form.
    /// </summary>
    private static bool browseClosed;
    public new static string M_VERSION_HTKK = "";
    /// <summary>
    /// Menu row from GetCommandInfo; its columns supply the title, procedure name, report file,
    /// parameter string and field lists.
    /// </summary>
    public static DataRow commandInfo;
    public new static string tableList = "ctcn30";
    /// <summary>
    /// One command reused across loads: the first load sets its text and type, and refreshes clear
    /// and re-add only the parameters.
    /// </summary>
    static SqlCommand cmd = new SqlCommand();

    /// <summary>
    /// Copy of the detail result table, bound to the browse grid.
    /// </summary>
    public static DataTable tbDetail;
    /// <summary>
    /// Single-row table of year, from period, to period and supplement count as text;
    /// CallGridReport empties and refills it on every load and adds a copy to dsReport.
    /// </summary>
    public static DataTable tbInfo = new DataTable();
    public static DataTable tbMaSoThue = new DataTable();
    /// <summary>
    /// Set to 1 or 2 from the report-style flag on first load, and -1 until then; fieldShow uses it
    /// to pick the field list.
    /// </summary>
    public static int kindStyleReport = -1;
    public static int nLanbosung = 0;
    public static string M_IP_TIEN;
    public static string M_ma_nt0;

    public static string parameter = "";
    public static string rep_file = "";
    /// <summary>
    /// Menu parameter string split on ';'. CallGridReport reads entries 0 to 3, and entries 2 and 3
    /// must parse as integers.
    /// </summary>
    public static string[] ListParameter;
    public static string Title = "";
    public static string K_XML = "";
    public static DateTime tungay, denngay;
    /// <summary>
    /// Dates of the last grid load; the CTRL_R refresh reuses them.
    /// </summary>
    public static DateTime g_ngay1, g_ngay2;
    public override void Run()
    {
        Namespace = "TNCNBK05_TT80";
        try
        {
            M_ma_nt0 = SysObj.GetOption("M_MA_NT0").ToString();
            M_IP_TIEN = SysObj.GetOption("M_IP_TIEN").ToString();
            M_VERSION_HTKK = (string)SysObj.GetOption("M_VER_HTKK_NEW");

            K_XML = SysObj.GetOption("K_XML").ToString();

            // Columns are added once per Run; CallGridReport only replaces the rows.
            tbInfo.TableName = "tbInfo";
            tbInfo.Columns.Add("Nam");
            tbInfo.Columns.Add("TuKy");
            tbInfo.Columns.Add("DenKy");
            tbInfo.Columns.Add("bosunglan");

            // With no command row for the menu id, no form is shown and Run returns.
            commandInfo = GetCommandInfo(SysObj, Menu_Id);
            if (commandInfo != null)
            {
                // Language V takes column bar, any other takes bar2; Cat_Dau is applied to the
                // chosen text.
                Title = Cat_Dau(M_LAN.Equals("V") ? commandInfo["bar"].ToString() : commandInfo["bar2"].ToString());
                parameter = commandInfo["parameter"].ToString().Trim();
                rep_file = commandInfo["rep_file"].ToString().Trim();

                ListParameter = parameter.Split(';');
                _frmLoc = new FrmLoc();
                browseClosed = false;
                _frmLoc.Title = Title;
                _frmLoc.ShowDialog();
            }

        }
        catch (Exception ex)
        {

            // A failure while reading options, looking up the command or showing the form is
            // reported through ErrorLog, and Run then returns normally.
            ErrorLog.CatchMessage(ex);
        }
    }

    /// <summary>
    /// Loads report data for one period and filter set. The first load configures the shared
    /// command, builds the tax code table and the browse form, shows the browse modally, and closes
    /// the filter form when it returns. Later calls rerun the same procedure and rebind the
    /// existing grid, using kindStyleReport as set on the first load.
    /// </summary>
    public static void CallGridReport(bool isFirstLoad, int nam,
        int tu_thang, int den_thang, DateTime ngay1, DateTime ngay2, string ma_ns, string ma_bpns, string ma_dvcs, bool kindReport)
    {
        tbInfo.Rows.Clear();
        tbInfo.Rows.Add(new object[] { nam, tu_thang, den_thang, nLanbosung.ToString() });
        g_ngay1 = ngay1; g_ngay2 = ngay2;

        if (isFirstLoad)
        {
            cmd.CommandText = commandInfo["store_proc"].ToString();
            cmd.CommandType = CommandType.StoredProcedure;
            // Parameters are added without clearing because this branch runs only on the first
            // call; the refresh branch clears them first.
            cmd.Parameters.Add("@ma_tn", SqlDbType.VarChar).Value = ListParameter[0];
            cmd.Parameters.Add("@thue_suatTP", SqlDbType.VarChar).Value = ListParameter[1];
            cmd.Parameters.Add("@hdld_ck", SqlDbType.Int).Value = int.Parse(ListParameter[2]);
            cmd.Parameters.Add("@total_ck", SqlDbType.Int).Value = int.Parse(ListParameter[3]);
            cmd.Parameters.Add("@ngay_ct1", SqlDbType.SmallDateTime).Value = ngay1;
            cmd.Parameters.Add("@ngay_ct2", SqlDbType.SmallDateTime).Value = ngay2;
            cmd.Parameters.Add("@ma_ns", SqlDbType.VarChar).Value = ma_ns;
            cmd.Parameters.Add("@ma_bpns", SqlDbType.VarChar).Value = ma_bpns;
            cmd.Parameters.Add("@ma_dvcs", SqlDbType.VarChar).Value = ma_dvcs;


            dsReport = SysObj.ExcuteReader(cmd);
            // The first result set is named tbTongDorsarel. The detail set is the second result
            // for other menu ids and the third for menu 60.04.13.
            dsReport.Tables[0].TableName = "tbTongDorsarel";
            if (StartupBase.Menu_Id != "60.04.13")
            {
                // The grid gets a copy, while the original stays in dsReport under the name
                // tbDetail for the printed report.
                tbDetail = dsReport.Tables[1].Copy();
                dsReport.Tables[1].TableName = "tbDetail";
            }
            else
            {
                tbDetail = dsReport.Tables[2].Copy();
                dsReport.Tables[2].TableName = "tbDetail";
            }
            tbDetail.TableName = "tbDetail";

            // A copy is added so tbInfo can be refilled on the next load.
            dsReport.Tables.Add(tbInfo.Copy());

            //----------MaSoThue----------------

            var masothue = SysObj.GetOption("M_MA_THUE").ToString();
            // Dashes and spaces are stripped, and each remaining character gets its own column:
            // "12-34 5" becomes "12345", giving one row with columns So0 to So4 holding 1, 2, 3,
            // 4, 5.
            masothue = masothue.Replace("-", "");
            masothue = masothue.Replace(" ", "");
            tbMaSoThue.TableName = "masothue";
            var row = new string[masothue.Length];
            for (int i = 0; i < masothue.Length; i++)
            {
                tbMaSoThue.Columns.Add("So" + i.ToString(), typeof(char));
                row[i] = masothue[i].ToString();
            }
            tbMaSoThue.Rows.Add(row);
            // The table itself is added here, unlike tbInfo; refreshes add a copy of it instead.
            dsReport.Tables.Add(tbMaSoThue);
            //--------------------------------------


            kindStyleReport = kindReport ? 1 : 2;
            oBrowse = new FormBrowse(StartupBase.SysObj, tbDetail.DefaultView, fieldShow(kindStyleReport, 0));
            oBrowse.F4 += oBrowse_F4;
            oBrowse.F7 += oBrowse_F7;
            oBrowse.CTRL_R += oBrowse_CTRL_R;
            oBrowse.CTRL_L += oBrowse_CTRL_L;
            // The XML export button is added only when the browse toolbar has an element named
            // tbReport.
            object testObj = oBrowse.frmBrw.ToolBar.FindName("tbReport");
            if (testObj != null)
            {
                ToolBar tbReport = testObj as ToolBar;
                var btnAddNew = new ToolBarButton();
                btnAddNew.BorderBrush = Brushes.Transparent;
                btnAddNew.Name = "btnF4";
                btnAddNew.Text = "Xuất XML";
                btnAddNew.ToolTip = "F4";
                btnAddNew.ImagePath = "Images\\AddNew.png";
                btnAddNew.Click += exportXml_Click;
                // Inserting at index 2 shifts the former items 2 and 3 to positions 3 and 4, and
                // those two are then hidden.
                tbReport.Items.Insert(2, btnAddNew);
                ((ToolBarButton)tbReport.Items[3]).Visibility = Visibility.Hidden;
                ((ToolBarButton)tbReport.Items[4]).Visibility = Visibility.Hidden;
            }
            oBrowse.frmBrw.oBrowse.FieldSettings.AllowEdit = false;
            oBrowse.frmBrw.Title = Cat_Dau(commandInfo[M_LAN.Equals("V") ? "bar" : "bar2"].ToString());
            oBrowse.SetRowColorByTag("ftag", "0");
        }
        else
        {
            // Only the parameters are reset; CommandText and CommandType remain from the first
            // load.
            cmd.Parameters.Clear();
            cmd.Parameters.Add("@ma_tn", SqlDbType.VarChar).Value = ListParameter[0];
            cmd.Parameters.Add("@thue_suatTP", SqlDbType.VarChar).Value = ListParameter[1];
            cmd.Parameters.Add("@hdld_ck", SqlDbType.Int).Value = int.Parse(ListParameter[2]);
            cmd.Parameters.Add("@total_ck", SqlDbType.Int).Value = int.Parse(ListParameter[3]);
            cmd.Parameters.Add("@ngay_ct1", SqlDbType.SmallDateTime).Value = ngay1;
            cmd.Parameters.Add("@ngay_ct2", SqlDbType.SmallDateTime).Value = ngay2;
            cmd.Parameters.Add("@ma_ns", SqlDbType.VarChar).Value = ma_ns;
            cmd.Parameters.Add("@ma_bpns", SqlDbType.VarChar).Value = ma_bpns;
            cmd.Parameters.Add("@ma_dvcs", SqlDbType.VarChar).Value = ma_dvcs;


            dsReport = StartupBase.SysObj.ExcuteReader(cmd);
            dsReport.Tables[0].TableName = "tbTongDorsarel";
            if (StartupBase.Menu_Id != "60.04.13")
            {
                tbDetail = dsReport.Tables[1].Copy();
                dsReport.Tables[1].TableName = "tbDetail";
            }
            else
            {
                tbDetail = dsReport.Tables[2].Copy();
                dsReport.Tables[2].TableName = "tbDetail";
            }

            // Fresh copies of the info and tax code tables are appended to the new result set.
            dsReport.Tables.Add(tbInfo.Copy());
            dsReport.Tables.Add(tbMaSoThue.Copy());

            string field = fieldShow(kindStyleReport, 0);
            // Layout, sum fields and data source are rebuilt from the field list so the grid shows
            // the new tbDetail copy; summaries are then cleared and recomputed.
            oBrowse.DataGrid.FieldLayouts.Clear();
            var fl = CreateFieldLayout(SysObj, oBrowse.DataGrid as BasicGridView, field, tbDetail);
            oBrowse.DataGrid.FieldLayouts.Add(fl);
            CreateSumFieldList(SysObj, oBrowse.DataGrid as BasicGridView, field);
            oBrowse.DataGrid.DataSource = tbDetail.DefaultView;
            oBrowse.DataGrid.FieldLayouts[0].SummaryDefinitions.Clear();
            oBrowse.UpdateSumaryFields();
            oBrowse.SetActiveRecord();
        }

        if (isFirstLoad)
        {
            // The browse is modal. browseClosed is set only after it returns, so the Closing
            // handler stops cancelling and _frmLoc.Close really closes the filter form.
            oBrowse.frmBrw.LanguageID = "TNCNBK05_TT12_1";
            oBrowse.ShowDialog();
            browseClosed = true;
            _frmLoc.Close();
        }
    }
    /// <summary>
    /// Reopens the filter form over the browse for a refresh. The focus call is posted at
    /// Background priority so it runs after the form has become visible, and the Closing handler
    /// turns a close into a hide while the browse is still open.
    /// </summary>
    private static void oBrowse_CTRL_L(object sender, EventArgs e)
    {
        _frmLoc.isFirstLoad = false;
        _frmLoc.Visibility = Visibility.Visible;
        _frmLoc.Dispatcher.BeginInvoke(new System.Action(() => { _frmLoc.txtNam.Focus(); }),
                System.Windows.Threading.DispatcherPriority.Background);

        _frmLoc.Closing += (ss, ee) => { if (browseClosed) return; ee.Cancel = true; _frmLoc.Visibility = Visibility.Hidden; };
    }
    /// <summary>
    /// Returns 0 for null or for text that does not parse as a decimal.
    /// </summary>
    private static decimal DecimalTryParse(object value)
    {
        decimal result = 0;
        if (value != null)
            decimal.TryParse(value.ToString(), out result);
        return result;
    }

    #region ==========  Event ==========
    /// <summary>
    /// Sends the toolbar button to the same handler as the F4 key.
    /// </summary>
    public static void exportXml_Click(object sender, RoutedEventArgs e)
    {
        oBrowse_F4(null, null);
    }
    /// <summary>
    /// Opens Glthuetk1nAF4 modally, titled from column Bar or Bar2 depending on the language.
    /// </summary>
    public static void oBrowse_F4(object sender, EventArgs e)
    {
        Glthuetk1nAF4 EditForm = new Glthuetk1nAF4();
        if (StartupBase.M_LAN == "V")
            EditForm.Title = Cat_Dau(commandInfo["Bar"].ToString().Trim());
        else
            EditForm.Title = Cat_Dau(commandInfo["Bar2"].ToString().Trim());
        EditForm.ShowDialog();
    }
    public static void oBrowse_F7(object sender, EventArgs e)
    {
        // Previews the report file named in the menu row, using dsReport.
        SmReport.ReportManager rpManager = new SmReport.ReportManager(StartupBase.SysObj, (string)commandInfo["rep_file"]);

        // The browse grid and dsReport are passed by ref, so the preview uses whatever dataset
        // this helper leaves in place.
        DSCopyWithFilter(oBrowse.frmBrw.oBrowse, ref dsReport, "tbDetail");

        if (StartupBase.Menu_Id != "60.04.13")
        {
            // Except for menu 60.04.13, only detail rows with ftag = 1 reach the preview.
            dsReport.Tables["tbDetail"].DefaultView.RowFilter = "ftag = 1";
        }

        rpManager.Preview(dsReport);
        // After the preview, the filter is set back to the always-true expression and ResetFilter
        // is applied to the same table.
        dsReport.Tables["tbDetail"].DefaultView.RowFilter = "1 = 1";
        ResetFilter(ref dsReport, "tbDetail");
    }
    /// <summary>
    /// Refreshes the grid from the filter form's year, period and code boxes. The style flag is
    /// true unless cbMau_bc parses as false, and int.Parse throws if a numeric box does not hold a
    /// whole number. The dates come from the previous load, not from the form.
    /// </summary>
    public static void oBrowse_CTRL_R(object sender, EventArgs e)
    {
        bool u = true;
        if ((bool.Parse(_frmLoc.cbMau_bc.Value.ToString())) == false)
        {
            u = false;
        }
        CallGridReport(false, int.Parse(_frmLoc.txtNam.Text.Trim()), int.Parse(_frmLoc.txtTuKy.Text.Trim()),
            int.Parse(_frmLoc.txtDenKy.Text.Trim()), g_ngay1, g_ngay2, _frmLoc.txtMa_ns.Text.Trim(), _frmLoc.txtMa_bpns.Text.Trim(), _frmLoc.txtMaDVCS.Text.Trim(), u);
    }
    #endregion

    #region ==========  Common ==========
    /// <summary>
    /// Returns the menu row's field list. Option M_LAN, upper-cased, equal to V picks Vbrowse1 or
    /// Vbrowse2, any other language picks Ebrowse1 or Ebrowse2, chosen by kindReport 1 or 2. Any
    /// other kindReport gives an empty string.
    /// </summary>
    public static string fieldShow(int kindReport, int isDetail)
    {
        string field = string.Empty;
        var M_LAN = StartupBase.SysObj.GetOption("M_LAN").ToString().ToUpper();
        switch (M_LAN)
        {
            case "V":
                switch (kindReport)
                {
                    case 1:
                        field = commandInfo["Vbrowse1"].ToString();
                        break;
                    case 2:
                        field = commandInfo["Vbrowse2"].ToString();
                        break;
                }
                break;
            default:
                switch (kindReport)
                {
                    case 1:
                        field = commandInfo["Ebrowse1"].ToString();
                        break;
                    case 2:
                        field = commandInfo["Ebrowse2"].ToString();
                        break;
                }
                break;
        }

        return field;
    }
    #endregion
}

/*
 * Runs a report screen: Run loads the base currency option and the command row for the current
 * menu, then shows the filter form modally and ends the process once that dialog returns.
 * CallGridReport stores the filter values in static fields and runs the stored procedure named in
 * the command row. It builds a column spec from the first result table, then either opens a
 * FormBrowse grid over the second table or rebinds the existing grid. Grid key handlers work from
 * that shared static state: F7 previews a printed report from dsReport, Ctrl+R reruns
 * CallGridReport with the saved filters, and Ctrl+L shows the filter form again. Run must set
 * commandInfo before CallGridReport, and the first CallGridReport call must pass isFirstLoad true
 * so that oBrowse exists before any refresh.
 */
using System;
using System.Data;
using System.Windows;
using JalroTra;
using Infragistics.Windows.DataPresenter;
using System.Data.SqlClient;
using LorlaNor;
using System.Windows.Threading;
using SmErrorLib;
using System.Resources;
using System.Windows.Documents;
using System.Windows.Controls;
using System.ComponentModel;
using Infragistics.Windows.DataPresenter.Events;
using SmReport;
using System.Data.OleDb;
using Infragistics.Windows.Editors;
using Infragistics.Windows.Editors.Events;

namespace COdynamicTH1_TG
{
    class StartUp : StartupBase
    {
        /// <summary>
        /// Created only on the first load and reused afterwards; the refresh branch of
        /// CallGridReport and the key handlers dereference it, so they need a prior first-load
        /// call.
        /// </summary>
        public static LorlaNor.SM.FormBrowse.FormBrowse oBrowse;

        public static FrmLoc _frmLoc;
        /// <summary>
        /// Command row for the current menu; columns read here are bar, bar2, store_proc, rep_file,
        /// Vbrowse1, Vbrowse2, Ebrowse1 and Ebrowse2.
        /// </summary>
        public static DataRow commandInfo;
         public static string M_ma_nt0;
         public static DateTime g_ngay_ct;
         /// <summary>
         /// Grouping list from the last call, reused by Ctrl+R so a refresh keeps the same
         /// grouping.
         /// </summary>
         private static string g_group = string.Empty;

        public override void Run()
        {
            StartupBase.Namespace = "COTKTH2_TG";
            try
            {
                M_ma_nt0 = SysObj.GetOption("M_MA_NT0").ToString();

                commandInfo = SysFunc.GetCommandInfo(SysObj, Menu_Id);
                // With no command row nothing is shown and Run returns without calling
                // Environment.Exit.
                if (commandInfo != null)
                {
                    _frmLoc = new FrmLoc();
                    _frmLoc.Title = SysFunc.Cat_Dau(M_LAN.Equals("V") ? commandInfo["bar"].ToString() : commandInfo["bar2"].ToString());
                    _frmLoc.ShowDialog();

                    // ShowDialog blocks until the filter form closes, so the process exit happens
                    // only after the whole report session.
                    Environment.Exit(0);
                }
            }
            catch (Exception ex)
            {
                // Any exception from option lookup, form creation or the report session is logged,
                // and Run returns normally.
                ErrorLog.CatchMessage(ex);
            }
        }


        public static string tableList = "ct00";
        /// <summary>
        /// Replaced by a new command on every CallGridReport call, so parameters never pile up
        /// across refreshes.
        /// </summary>
        static SqlCommand cmd = new SqlCommand();
        public static DataSet dsReport = new DataSet();
        public static int kindStyleReport = -1;
        public static string Ten_tk = "";
        public static int NoCo = 0;
        public static string title_ky1 = "";
        public static string title_ky2 = "";

        //Biến lưu trữ dữ liệu trên form lọc
        public static string g_kieu_bc = string.Empty; 
        public static string g_tk = string.Empty;
        public static string g_tk_gt = string.Empty;
        public static string g_key = string.Empty;
        public static string g_key_gt = string.Empty;
        public static int g_so_ky_bc = 0; // So ky bc 
        public static void CallGridReport(bool isFirstLoad, object ngay_ct, string kieu_bc, int so_ky_bc, string tk, Object tinhgt, string tk_gt, string key, string key_gt, string group, string Kieu_bc, bool kindReport)
        {
            g_ngay_ct = (DateTime)ngay_ct;
            g_kieu_bc = kieu_bc;
            g_tk = tk;
            g_tk_gt = tk_gt;
            g_key = key;
            g_key_gt = key_gt;
            g_so_ky_bc = so_ky_bc;
            g_group = group;

            cmd = new SqlCommand();
            // store_proc may hold several names separated by '|'; only the first is executed.
            // Parameters bind by name, but the order in this text must match the procedure's own
            // parameter order.
            cmd.CommandText = "Exec " + commandInfo["store_proc"].ToString().Split('|')[0] + " @ngay_ct, @kieu_bc, @so_ky_bc, @tk,@tinhgt, @tk_gt, @key, @key_gt, @no_co,@inGroup,@ma,@ten,@ten2";
            // A DateTime never prints as empty, so in practice the date is always sent as an
            // eight-digit year-month-day string.
            cmd.Parameters.Add("@ngay_Ct", SqlDbType.VarChar).Value = String.IsNullOrEmpty(ngay_ct.ToString()) ? "" : String.Format("{0:yyyyMMdd}", ngay_ct);
            cmd.Parameters.Add("@kieu_bc", SqlDbType.VarChar, 4000).Value = kieu_bc;
            cmd.Parameters.Add("@so_ky_bc", SqlDbType.Int).Value = so_ky_bc;
            cmd.Parameters.Add("@tk", SqlDbType.VarChar, 4000).Value = tk;  
            cmd.Parameters.Add("@tinhgt", SqlDbType.Int).Value = tinhgt;  
            cmd.Parameters.Add("@tk_gt", SqlDbType.VarChar, 4000).Value = tk_gt;
            cmd.Parameters.Add("@key", SqlDbType.VarChar, 4000).Value = key;
            cmd.Parameters.Add("@key_gt", SqlDbType.VarChar, 4000).Value = key_gt;
            cmd.Parameters.Add("@no_co", SqlDbType.VarChar, 4000).Value = NoCo; // 0; No ; 1: Co
            cmd.Parameters.Add("@inGroup", SqlDbType.VarChar, 4000).Value = group; // Nhom dien giai

            //Don vi
            string ma = "";
            string ten = "";
            string ten2 = "";
            // Kieu_bc "0" to "4" choose the column names sent as @ma, @ten and @ten2. Any other
            // value leaves all three empty.
            switch (Kieu_bc)
            {
                   case "0":
                    ma = "ma_td";
                    ten = "ten_td";
                    ten2 = "ten_td2";
                    break;
               case "1":
                    ma = "ma_td2";
                    ten = "ten_td_2";
                    ten2 = "ten_td_22";
                    break;
                   case "2":
                    ma = "ma_td3";
                    ten = "ten_td_3";
                    ten2 = "ten_td_32";
                    break;
                   case "3":
                    ma = "ma_bpht";
                    ten = "ten_bpht";
                    ten2 = "ten_bpht2";
                    break;
                   case "4":
                    ma = "ma_bp";
                    ten = "ten_bp";
                    ten2 = "ten_bp2";
                    break;
                   default:
                    break;
            }
          
            cmd.Parameters.Add("@ma", SqlDbType.VarChar).Value = ma;
            cmd.Parameters.Add("@ten", SqlDbType.VarChar).Value = ten;
            cmd.Parameters.Add("@ten2", SqlDbType.VarChar).Value = ten2;

            // Old tables are cleared before ExcuteReader assigns a new DataSet. Tables[0] must
            // then hold the browse specs in row 0, and Tables[1] the detail rows.
            dsReport.Tables.Clear();
            dsReport = Sql.ExcuteReader(cmd);

            string vBrowses = "";

            // Needs at least one row in the first table, otherwise the Rows[0] access below
            // throws.
            DataTable dt = dsReport.Tables[0].Copy();

            // Language and kindReport together pick one of four spec columns: vbrowse or vbrowse2
            // for "V", ebrowse or ebrowse2 otherwise.
            if (StartupBase.M_LAN == "V")
            {
                if (kindReport)
                    vBrowses = dt.Rows[0]["vbrowse"].ToString();
                else vBrowses = dt.Rows[0]["vbrowse2"].ToString();
            }
            else
            {
                if (kindReport)
                    vBrowses = dt.Rows[0]["ebrowse"].ToString();
                else vBrowses = dt.Rows[0]["ebrowse2"].ToString();
            }

            // Adds a lookup list to the "ma" column spec to match the unit chosen by Kieu_bc;
            // unknown values get the same dmbpht list as "3".
            switch (Kieu_bc)
            {
                case "0":
                    vBrowses = vBrowses.Replace("ma:fl:100:h", "ma:dm=dmtd:fl:100:h");
                    break;
                case "1":
                    vBrowses = vBrowses.Replace("ma:fl:100:h", "ma:dm=dmtd2:fl:100:h");
                    break;
                case "2":
                    vBrowses = vBrowses.Replace("ma:fl:100:h", "ma:dm=dmtd3:fl:100:h");
                    break;
                case "3":
                    vBrowses = vBrowses.Replace("ma:fl:100:h", "ma:dm=dmbpht:fl:100:h");
                    break;
                case "4":
                    vBrowses = vBrowses.Replace("ma:fl:100:h", "ma:dm=dmbp:fl:100:h");
                    break;
                default:
                    vBrowses = vBrowses.Replace("ma:fl:100:h", "ma:dm=dmbpht:fl:100:h");
                    break;
            }

            // The spec is a ';' list of fields, each a ':' list whose first item is the field
            // name.
            string[] fields = vBrowses.Split(';');
            string[] fieldGroup = group.Split(',');
            for (int i = 0; i < fields.Length; i++)
            {
                string[] sss = fields[i].Split(':');

                // ma_dvcs and tk columns stay only if their name occurs in group. This is a
                // substring test, so group "ma_dvcs,tk" keeps both and an empty group drops both.
                if ((fields[i].StartsWith("ma_dvcs") || fields[i].StartsWith("tk")) && !group.Contains(sss[0]))
                {
                    // "aaa" marks a field for removal when the list is joined again below.
                    fields[i] = "aaa";
                }

                // Keeps only the grouping columns for the chosen level: "0" keeps nh_td1 to
                // nh_td3, "1" keeps nh_td_21 to nh_td_23, "2" keeps nh_td_31 to nh_td_33, and any
                // other value hides all nine.
                switch (Kieu_bc)
                {
                    case "0":
                        if (fields[i].StartsWith("nh_td_21")
                            || fields[i].StartsWith("nh_td_22")
                            || fields[i].StartsWith("nh_td_23")
                            || fields[i].StartsWith("nh_td_31")
                            || fields[i].StartsWith("nh_td_32")
                            || fields[i].StartsWith("nh_td_33")
                            )
                            fields[i] = "aaa";
                        break;
                    case "1":
                         if (fields[i].StartsWith("nh_td1")
                                || fields[i].StartsWith("nh_td2")
                                || fields[i].StartsWith("nh_td3")
                                || fields[i].StartsWith("nh_td_31")
                                || fields[i].StartsWith("nh_td_32")
                                || fields[i].StartsWith("nh_td_33")
                            )
                             fields[i] = "aaa";
                        break;
                    case "2":
                         if (fields[i].StartsWith("nh_td_21")
                                || fields[i].StartsWith("nh_td_22")
                                || fields[i].StartsWith("nh_td_23")
                                || fields[i].StartsWith("nh_td1")
                                || fields[i].StartsWith("nh_td2")
                                || fields[i].StartsWith("nh_td3")
                            )
                             fields[i] = "aaa";
                        break;
                    default:
                        if (fields[i].StartsWith("nh_td_21")
                           || fields[i].StartsWith("nh_td_22")
                           || fields[i].StartsWith("nh_td_23")
                           || fields[i].StartsWith("nh_td1")
                           || fields[i].StartsWith("nh_td2")
                           || fields[i].StartsWith("nh_td3")
                           || fields[i].StartsWith("nh_td_31")
                           || fields[i].StartsWith("nh_td_32")
                           || fields[i].StartsWith("nh_td_33")
                           )
                            fields[i] = "aaa";
                        break;
                }
            }

            // Inner markers drop with their separator, so "a;aaa;b" becomes "a;b". A leading
            // marker has no ';' before it and is cut by Substring(4). For example "aaa;b" becomes
            // "b", and a lone "aaa" becomes "".
            vBrowses = string.Join(";", fields).Replace(";aaa", "");
            if (fields.Length > 0 && fields[0] == "aaa")
                vBrowses = vBrowses.Length > 3 ? vBrowses.Substring(4) : "";

            // Named tables let the printed report bound to dsReport find "tbDetail" and
            // "dien_giai"; the grid is bound to a separate copy of the detail table.
            dsReport.Tables[1].TableName = "tbDetail";
            DataTable table = dsReport.Tables[1].Copy();
            dsReport.Tables[1].TableName = "tbDetail";

            dsReport.Tables[0].TableName = "dien_giai";

            table.TableName = "tbDetail";

            // The first load builds the grid window and wires F7, Ctrl+R and Ctrl+L. Ctrl+L reuses
            // the Ctrl+R delegate type.
            if (isFirstLoad)
            {
                oBrowse = new LorlaNor.SM.FormBrowse.FormBrowse(SysObj,
                table.DefaultView, vBrowses);

                oBrowse.F7 += new LorlaNor.SM.FormBrowse.FormBrowse.GridKeyUp_F7(oBrowse_F7);
                oBrowse.CTRL_R += new LorlaNor.SM.FormBrowse.FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_R);
                oBrowse.CTRL_L += new LorlaNor.SM.FormBrowse.FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_L);
                oBrowse.frmBrw.oBrowse.FieldSettings.AllowEdit = false;

                oBrowse.frmBrw.Title = SysFunc.Cat_Dau(M_LAN.Equals("V") ? commandInfo["bar"].ToString() : commandInfo["bar2"].ToString());
            }
            else
            {
                
                // On a refresh the layout is rebuilt from the new spec before rebinding. Summaries
                // are cleared and then recomputed so they match the new columns.
                oBrowse.frmBrw.oBrowse.FieldLayouts.Clear();

                FieldLayout flds = SysFunc.CreateFieldLayout(SysObj, oBrowse.frmBrw.oBrowse, vBrowses, table);

                oBrowse.frmBrw.oBrowse.FieldLayouts.Add(flds);
                oBrowse.frmBrw.oBrowse.DataSource = table.DefaultView;
                oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();
                oBrowse.UpdateSumaryFields();
                oBrowse.SetActiveRecord();
            }
            // The grid dialog blocks here until the user closes it, and only then is the filter
            // form asked to close.
            if (isFirstLoad)
            {
                oBrowse.frmBrw.LanguageID = "COdynamicTH1_TG_1";
                oBrowse.ShowDialog();

                _frmLoc.Close(); //Form Loc
            }
            
        }

        /// <summary>
        /// Ctrl+L shows the filter form again in non-first-load mode and records which groups are
        /// checked. Its Closing handler cancels the close, calls SetControl and hides the form
        /// instead, so the same form instance stays alive for reuse.
        /// </summary>
        static void oBrowse_CTRL_L(object sender, EventArgs e)
        {
            _frmLoc.isFirstLoad = false;
            _frmLoc.Visibility = Visibility.Visible;
            SysFunc.GetControl(_frmLoc);

            // Captured now so that closing the form puts the group checkboxes back as they were
            // when it opened.
            string _ltIndex = _frmLoc.txtNhom.GetListIndex();
            // Queued at Background priority so the focus call runs after the now-visible form has
            // been processed.
            _frmLoc.Dispatcher.BeginInvoke(
                new Action(
                delegate()
                {
                    _frmLoc.txtKieu_Bc.Focus();
                }), DispatcherPriority.Background);

            _frmLoc.Closing += delegate(object ss, CancelEventArgs ee)
            {
                ee.Cancel = true;
                SysFunc.SetControl(_frmLoc);
                SetListIndex(_ltIndex);
                _frmLoc.Visibility = Visibility.Hidden;
            };
        }

        /// <summary>
        /// First unchecks every item, then checks each index in the comma list. For example, "0,2"
        /// checks items 0 and 2, and an empty or blank string leaves all items unchecked. A
        /// non-numeric entry or an index past the item count throws.
        /// </summary>
        static void SetListIndex(string ltIndex)
        {
            for (int i = 0; i < _frmLoc.txtNhom.Items.Count; i++)
            {
                (_frmLoc.txtNhom.Items[i] as ExComboBoxDataItem).IsChecked = false;
            }
            if (ltIndex.Trim() != string.Empty)
            {
                string[] arr_ltIndex = ltIndex.Split(',');
                foreach (var item in arr_ltIndex)
                {
                    int indexLt = short.Parse(item);
                    (_frmLoc.txtNhom.Items[indexLt] as ExComboBoxDataItem).IsChecked = true;
                }
            }
        }

        public static void oBrowse_F7(object sender, EventArgs e)
        {
            // Previews the whole dsReport, including the tables renamed in CallGridReport, using
            // the report file from the command row.
            ReportManager frm = new ReportManager(SysObj, commandInfo["rep_file"].ToString(), 1);
            frm.Preview(dsReport);
        }

        public static void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            bool reportKind = true;
            // cbMau_bc must hold a value that parses as a bool; false selects the second spec
            // column (vbrowse2 or ebrowse2).
            if (!bool.Parse(_frmLoc.cbMau_bc.Value.ToString()))
            {
                reportKind = false;
            }

            // Reruns with the stored filters, but takes tinhgt, Kieu_bc and the report kind from
            // the current form values. isFirstLoad is false, so the existing grid is refreshed.
            CallGridReport(false, g_ngay_ct, g_kieu_bc, g_so_ky_bc, g_tk, _frmLoc.cbTinhGT.Value, g_tk_gt, g_key, g_key_gt, g_group, _frmLoc.txtKieu_Bc.Value.ToString(), reportKind);
        }

        /**
         * @param kindReport (report 1, 2, ...)
         * @param isDetail show Detail report (>3 cot, <=3 cot) 
         */
        public static string fieldShow(int kindReport, int isDetail)
        {
            // Picks one '|' segment of the spec column: isDetail 0 returns the third segment, 1
            // the first, and 2 the second. Any other kindReport or isDetail value returns an empty
            // string. isDetail 0 needs at least three segments.
            string fields = string.Empty;
            string[] vbrowse = new string[2];

            // Reads M_LAN from the options rather than StartupBase.M_LAN; any value other than
            // "V", in either case, uses the English columns.
            switch (SysObj.GetOption("M_LAN").ToString().ToUpper())
            {
                case "V":
                    switch (kindReport)
                    {
                        case 1:
                            vbrowse = commandInfo["Vbrowse1"].ToString().Split('|');
                            if (isDetail == 0)
                            {
                                fields = vbrowse[2];
                            }
                            if (isDetail == 1)
                            {
                                fields = vbrowse[0];
                            }
                            if (isDetail == 2)
                            {
                                fields = vbrowse[1];
                            }
                            break;
                        case 2:
                            vbrowse = commandInfo["Vbrowse2"].ToString().Split('|');
                            if (isDetail == 0)
                            {
                                fields = vbrowse[2];
                            }
                            if (isDetail == 1)
                            {
                                fields = vbrowse[0];
                            }
                            if (isDetail == 2)
                            {
                                fields = vbrowse[1];
                            }
                            break;
                    }
                    break;

                default:
                    switch (kindReport)
                    {
                        case 1:
                            vbrowse = commandInfo["Ebrowse1"].ToString().Split('|');
                            if (isDetail == 0)
                            {
                                fields = vbrowse[2];
                            }
                            if (isDetail == 1)
                            {
                                fields = vbrowse[0];
                            }
                            if (isDetail == 2)
                            {
                                fields = vbrowse[1];
                            }
                            break;
                        case 2:
                            vbrowse = commandInfo["Ebrowse2"].ToString().Split('|');
                            if (isDetail == 0)
                            {
                                fields = vbrowse[2];
                            }
                            if (isDetail == 1)
                            {
                                fields = vbrowse[0];
                            }
                            if (isDetail == 2)
                            {
                                fields = vbrowse[1];
                            }
                            break;
                    }
                    break;
            }
            return fields;
        }


        /// <summary>
        /// Returns a one-row table named "tableInfo" whose three string columns carry the two
        /// period titles and the account title. As a side effect it sets the static title_ky1 and
        /// title_ky2.
        /// </summary>
        public static DataTable CreateTableInfo(object ngay11, object ngay12, object ngay21, object ngay22)
        {
            DataTable tableInfo = new DataTable();
            tableInfo.TableName = "tableInfo";

            // An argument whose text is empty, such as DBNull, leaves that side blank, giving for
            // example " - " when both are empty. In a custom format '/' is the culture date
            // separator, so the Replace turns any '-' separator back into '/'.
            title_ky1 = (String.IsNullOrEmpty(ngay11.ToString()) ? "" : String.Format("{0:dd/MM/yyyy}", (DateTime)ngay11).Replace("-", "/")) + " - " +
                            (String.IsNullOrEmpty(ngay12.ToString()) ? "" : String.Format("{0:dd/MM/yyyy}", (DateTime)ngay12).Replace("-", "/"));
            title_ky2 = (String.IsNullOrEmpty(ngay21.ToString()) ? "" : String.Format("{0:dd/MM/yyyy}", (DateTime)ngay21).Replace("-", "/")) + " - " +
                            (String.IsNullOrEmpty(ngay22.ToString()) ? "" : String.Format("{0:dd/MM/yyyy}", (DateTime)ngay22).Replace("-", "/"));
            // Uses whatever Ten_tk holds at call time; it starts as an empty string.
            string title_tk = (M_LAN.Equals("V") ? "TÀI KHOẢN: " : "ACCOUNT: ") + Ten_tk;


            DataColumn _title_Ky1 = new DataColumn("title_ky1", typeof(string));
            _title_Ky1.DefaultValue = title_ky1;
            tableInfo.Columns.Add(_title_Ky1);

            DataColumn _title_Ky2 = new DataColumn("title_ky2", typeof(string));
            _title_Ky2.DefaultValue = title_ky2;
            tableInfo.Columns.Add(_title_Ky2);

            DataColumn _title_Tk = new DataColumn("title_TK", typeof(string));
            _title_Tk.DefaultValue = title_tk;
            tableInfo.Columns.Add(_title_Tk);

            // The row is created after all columns exist, so it takes each column's DefaultValue
            // as its content.
            DataRow drrReport = tableInfo.NewRow();
            tableInfo.Rows.Add(drrReport);
            return tableInfo;
        }

    }
}

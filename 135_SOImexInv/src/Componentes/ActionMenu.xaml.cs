/*
 * Context menu for the invoice browse screen. On load it translates each item's header through
 * Config.GetLan, keyed by the item's Name, unless StartupBase.IsVie is set. A single routed Click
 * handler switches on the clicked item's Name. Single-invoice actions (upload a PDF, edit) use the
 * active record of StartUp.obrowse. The bulk customer and item-code actions use the ticked rows,
 * let the user edit one representative row per group in a form, then copy the result back to every
 * row and write it with one UPDATE per row.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Shapes;
using System.Data.SqlClient;
using System.Data.Common;
using Infragistics.Windows.Editors;
using Infragistics.Windows.Themes;
using Infragistics.Windows.Helpers;
using Infragistics.Windows.Controls;
using Microsoft.Win32;
using Newtonsoft.Json;
using System.Data;
using Infragistics.Windows.DataPresenter;

using DalnoLio;
using LorlaNor;
using SmErrorLib;
using SmReport4;


namespace SOImexInv.Componentes
{
    /// <summary>
    /// Interaction logic for ActionMenu.xaml
    /// </summary>
    public partial class ActionMenu : ContextMenu
    {
        public ActionMenu()
            : base()
        {
            InitializeComponent();
            // Click bubbles, so one handler on the menu receives clicks from every item, nested
            // ones included, and tells them apart by OriginalSource.
            this.AddHandler(MenuItem.ClickEvent, new RoutedEventHandler(mnu_OnClicked));
        }

        private void mnu_Loaded(object sender, RoutedEventArgs e)
        {
            // With IsVie set the headers stay as written in XAML; otherwise the current header is
            // passed as the fallback text for the lookup.
            if (StartupBase.IsVie) return;
            
            foreach (var item in this.Items)
            {
                // Separators and other non-MenuItem entries have no Name-based translation and are
                // skipped.
                if (!(item is MenuItem))
                    continue;
                var mnu = (MenuItem)item;
                string id = mnu.Name;
                mnu.Header = Config.GetLan(id, string.Format("{0}", mnu.Header));
            }
        }

        private void mnu_OnClicked(object sender, RoutedEventArgs e)
        {
            var mnuItem = e.OriginalSource as MenuItem;
            // Items with no Name match no case below, so their clicks are ignored here.
            if (mnuItem == null || String.IsNullOrEmpty(mnuItem.Name))
                return;

            // id_hd stays empty when there is no browse or no active record, and the upload and
            // edit cases return early on that.
            string id_hd = "";
            DataRowView dta = null;
            if (StartUp.obrowse != null && StartUp.obrowse.ActiveRecord != null) {
                dta = StartUp.obrowse.ActiveRecord.DataItem as DataRowView;
                id_hd = dta["id_hd"].ToString().Trim();
            }

            switch (mnuItem.Name)
            {
                case "mnuLogin":
                    var frmLogin = new FrmLogin();
                    // A cancelled or closed dialog (false or null) ends the click without a
                    // message.
                    if (!frmLogin.ShowDialog().GetValueOrDefault()) return;
                    ExMessageBox.Show(208, "Đăng nhập thành công!", MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.OK);
                    break;
                case "mnuLayDL":
                    var frm = new FrmLayDLTCT();
                    frm.ShowDialog();
                    // The browse is reloaded after the form closes whatever its result, so fetched
                    // data shows up.
                    StartUp.LoadData(false);
                    break;
                // This item has no action.
                case "mnuFromXML":
                    break;
                case "mnuUpload":
                    if (id_hd == "") return;
                    string path = GetPDF();
                    // An empty path means the file dialog was cancelled.
                    if (String.IsNullOrEmpty(path)) return;
                    try {
                        // The file's MD5 hash and raw bytes go to the stored procedure together
                        // with the invoice id; the file type is sent as the constant "3".
                        var cmd = new SqlCommand("EXEC SOImexInv_UploadFile @Id_hd, @File_name, @File_type, @Hash_code, @File_contain");
                        var hash_code = Sys.Data.GetMD5HashFromFile(path);
                            cmd.Parameters.Add("@Id_hd", SqlDbType.VarChar).Value = id_hd;
                            cmd.Parameters.Add("@File_name", SqlDbType.NVarChar).Value = System.IO.Path.GetFileName(path);
                            cmd.Parameters.Add("@File_type", SqlDbType.VarChar).Value = "3";
                            cmd.Parameters.Add("@Hash_code", SqlDbType.VarChar).Value = hash_code;
                            cmd.Parameters.Add("@File_contain", SqlDbType.Image).Value = File.ReadAllBytes(path);
                            // The browse is reloaded only when the upload succeeds; any error from
                            // reading the file or running the command is shown instead of being
                            // thrown.
                            Sql.ExcuteNonQuery(cmd);
                            StartUp.LoadData(false);
                    } catch (Exception ex) {
                        ExMessageBox.Show(ex.Message, MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                    break;
                case "mnuUpdateVC":
                    if (id_hd == "") return;
                    // Editing is refused for an invoice already recorded in accounting.
                    if (!Imex.Importer.CheckHt(new DataRowView[] { dta }))
                        return;
                    var frmE = new FrmEdit(id_hd, SmDefine.ActionTask.Edit);
                    frmE.Title = SysFunc.Cat_Dau(string.Format("{0}", mnuItem.Header));
                    if (!frmE.ShowDialog().GetValueOrDefault()) return;
                    // Only the edited invoice is reloaded, and only when the form returns true.
                    StartUp.Reload(id_hd);
                    break;
                case "mnuUpdateCust":
                    // Unlike the cases above, this works on the ticked rows, not the active
                    // record.
                    var rows = GetSelectedRows(mnuItem.Name);
                    if (rows.Length == 0) return;
                    if (!Imex.Importer.CheckHt(rows))
                        return;

                    var dv = StartUp.obrowse.DataGrid.DataSource as DataView;
                    var dt = dv.Table.Clone();
                    // Keeps one row per buyer tax code, choosing the largest ma_kh string so a row
                    // that already has a code wins over an empty one; for example, three rows for
                    // the same mst_mua with ma_kh "", "" and "KH01" yield a single row carrying
                    // "KH01", copied into an empty clone of the grid table.
                    rows
                        .GroupBy(a => a["mst_mua"].ToString())
                        .Select(b => b.OrderByDescending(c => c["ma_kh"].ToString()).FirstOrDefault())
                        .Select(x => x.Row)
                        .CopyToDataTable(dt, LoadOption.PreserveChanges)
                        ;
                    var f = new FrmKH(dt.DefaultView);
                    f.Title = SysFunc.Cat_Dau(string.Format("{0}", mnuItem.Header));
                    if (!f.ShowDialog().GetValueOrDefault()) return;
                    // FindRows searches on the view's sort key, so the sort must be set to mst_mua
                    // before the lookup loop.
                    dt.DefaultView.Sort = "mst_mua";
                    DataRowView r;
                    DataRowView[] ro;
                    for (int i = 0; i < rows.Length; i++)
                    {
                        r = rows[i];
                        // A row whose tax code is no longer found in the edited view keeps its own
                        // values but is still written back below.
                        ro = dt.DefaultView.FindRows(r["mst_mua"]);
                        if (ro != null && ro.Length > 0) {
                            r["ma_kh"] = ro[0]["ma_kh"];
                            r["ten_kh"] = ro[0]["ten_kh"];
                            r["ten_kh2"] = ro[0]["ten_kh2"];
                        }
                        // One UPDATE per ticked invoice sets ma_kh on the ph93 rows of that
                        // invoice and buyer tax code.
                        var cmdKh = new SqlCommand("UPDATE ph93 SET ma_kh = @ma_kh WHERE id_hd = @id_hd AND mst_mua = @mst_mua;");
                        cmdKh.Parameters.Add("@id_hd", SqlDbType.VarChar).Value = r["id_hd"].ToString();
                        cmdKh.Parameters.Add("@ma_kh", SqlDbType.VarChar).Value = r["ma_kh"].ToString();
                        cmdKh.Parameters.Add("@mst_mua", SqlDbType.VarChar).Value = r["mst_mua"].ToString();
                        Sql.ExcuteNonQuery(cmdKh);
                    }
                    // The grid rows were saved by the commands above, so their changes are
                    // accepted to mark them unchanged.
                    dv.Table.AcceptChanges();
                    break;
                case "mnuupdateItem":
                    var row = GetSelectedRows(mnuItem.Name);
                    if (row.Length == 0) return;
                    if (!Imex.Importer.CheckHt(row))
                        return;
                    // This case edits the detail grid's rows that belong to the ticked invoices,
                    // not the header rows.
                    var grid = StartUp.obrowse.frmBrw.oBrowseCt;
                    var dv2 = grid.DataSource as DataView;
                    var dt2 = dv2.Table.Clone();
                    var drows = dv2.Table.Rows.Cast<DataRow>()
                        .Where(a => row.Any(b => b["id_hd"].ToString() == a["id_hd"].ToString())).ToArray();
                    // Rows with the same ten_vt_inv but a different ma_vt or ma_vt_inv stay
                    // separate here. Below, each detail row takes the values of its own group's row.
                    var vtGroups = drows
                        .GroupBy(a => new { ma_vt = a["ma_vt"].ToString(), ma_vt_inv = a["ma_vt_inv"].ToString(), ten_vt_inv = a["ten_vt_inv"].ToString() })
                        .ToArray();
                    // Group order is kept, so dt2.Rows[gi] is the copy of group gi; the map below
                    // depends on that index match.
                    vtGroups
                        .Select(b => b.OrderByDescending(c => c["ma_vt"].ToString()).FirstOrDefault())
                        .CopyToDataTable(dt2, LoadOption.PreserveChanges);
                    var vtMap = new Dictionary<DataRow, DataRow>();
                    for (int gi = 0; gi < vtGroups.Length; gi++)
                        foreach (var src in vtGroups[gi])
                            vtMap[src] = dt2.Rows[gi];

                    var f2 = new FrmVT(dt2.DefaultView);
                    f2.Title = SysFunc.Cat_Dau(string.Format("{0}", mnuItem.Header));
                    if (!f2.ShowDialog().GetValueOrDefault()) return;
                    DataRow r2;
                    string ma_vt, ma_vt_inv, dvt;
                    for (int i = 0; i < drows.Length; i++)
                    {
                        r2 = drows[i];
                        DataRow m2;
                        // If the form deleted or detached a group row, its detail rows keep their
                        // own values but are still written back.
                        if (vtMap.TryGetValue(r2, out m2) && m2.RowState != DataRowState.Deleted && m2.RowState != DataRowState.Detached) {
                            r2["ma_vt"] = m2["ma_vt"];
                            r2["ten_vt"] = m2["ten_vt"];
                            r2["ten_vt2"] = m2["ten_vt2"];
                            r2["dvt"] = m2["dvt"];
                        }
                        ma_vt = r2["ma_vt"].ToString();
                        // The ten_vt_inv value is held in ma_vt_inv and used as the match key of
                        // the update.
                        ma_vt_inv = r2["ten_vt_inv"].ToString();
                        dvt = r2["dvt"].ToString();
                        // The update matches every ct93 line of the invoice with the same
                        // ten_vt_inv, setting ma_vt and dvt from this detail row.
                        var cmdVt = new SqlCommand("UPDATE ct93 SET ma_vt = @ma_vt, dvt = @dvt WHERE id_hd = @id_hd AND ten_vt_inv = @ten_vt_inv;");
                        cmdVt.Parameters.Add("@id_hd", SqlDbType.VarChar).Value = r2["id_hd"].ToString();
                        cmdVt.Parameters.Add("@ma_vt", SqlDbType.VarChar).Value = ma_vt;
                        cmdVt.Parameters.Add("@ten_vt_inv", SqlDbType.NVarChar).Value = ma_vt_inv;
                        cmdVt.Parameters.Add("@dvt", SqlDbType.NVarChar).Value = dvt;
                        Sql.ExcuteNonQuery(cmdVt);
                    }
                    dv2.Table.AcceptChanges();
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Commits any cell edit in the header grid, then returns the rows whose chon column is
        /// true; when none are ticked it shows a message and returns an empty array, not null.
        /// </summary>
        private static DataRowView[] GetSelectedRows(string id)
        {
            XamDataGrid grid = StartUp.obrowse.frmBrw.oBrowse;
            DataView dv = grid.DataSource as DataView;

            if (grid.ActiveCell != null)
            {
                var cell = grid.ActiveCell;
                // Ending edit mode first pushes a checkbox still being edited into the row, so a
                // just-ticked invoice is counted.
                cell.EndEditMode();
            }

            // The cast needs chon to hold a bool in every row of the view.
            var rows = dv.Cast<DataRowView>().Where(a => (bool)a["chon"]).ToArray();
            if (rows.Length == 0)
                ExMessageBox.Show(1233, "Chưa chọn hóa đơn!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            return rows;
        }

        /// <summary>
        /// Returns the full path of one chosen PDF, or an empty string when the dialog is
        /// cancelled.
        /// </summary>
        internal static string GetPDF()
        {
            OpenFileDialog of = new OpenFileDialog();
            of.Multiselect = true;
            of.Filter = "PDF files (*.pdf)|*.pdf";
            of.DefaultExt = "*.pdf";
            of.RestoreDirectory = true;
            // This later setting overrides the earlier one, so only one file can be picked.
            of.Multiselect = false;
            if (!of.ShowDialog().GetValueOrDefault()) return "";

            return of.FileName;
        }
    }
}

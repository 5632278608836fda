/*
 * Starts voucher creation from ticked invoices and runs the server-side import procedure. Import
 * gets the ticked rows (one or many, depending on the menu id), stops if any are already recorded
 * in accounting, then passes them to the matching Imex class. Imex sends name/value pairs to
 * SOImexInv_Imex through a temp table in one batch and returns its result set. CheckHt is also
 * used by ActionMenu before editing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Data.SqlClient;
using System.Windows;
using Infragistics.Windows.Editors;
using Infragistics.Windows.Controls;
using Infragistics.Windows.DataPresenter;

using DalnoLio;
using SmErrorLib;
using LorlaNor;
using System.Windows.Controls;
using System.Windows.Input;

namespace SOImexInv.Imex
{
    class Importer
    {
        /// <summary>
        /// The single-voucher ids pass only rows[0], which GetSelectedRows guarantees is the only
        /// row; the ids ending in "n" pass every ticked row; an unknown id does nothing.
        /// </summary>
        internal static void Import(string id)
        {
            var rows = GetSelectedRows(id);
            if (rows == null || rows.Length == 0) return;

            if (!CheckHt(rows))
                return;
            
            switch (id)
            {
                case "mnuHDA":
                    ImexHDA.Import1HDA(rows[0]);
                    break;
                case "mnuHDAn":
                    ImexHDA.ImportNhieuHDA(rows);
                    break;
                case "mnuHD1":
                    ImexHD1.Import1HD1(rows[0]);
                    break;
                case "mnuHD1n":
                    ImexHD1.ImportNhieuHD1(rows);
                    break;
                case "mnuHD3":
                    ImexHD3.Import1HD3(rows[0]); 
                    break;
                case "mnuHD4":
                    ImexHD4.Import1HD4(rows[0]);
                    break;
                case "mnuHD5":
                    ImexHD5.Import1HD5(rows[0]);
                    break;
                case "mnuHD8":
                    ImexHD8.Import1HD8(rows[0]);
                    break;
                case "mnuHDR":
                    ImexHDR.Import1HDR(rows[0]);
                    break;
                case "mnuPN4":
                    ImexPN4.Import1PN4(rows[0]);
                    break;

            }
            
        }

        internal static DataSet Imex(string dsid, string ma_ct, string type, Dictionary<string, string> data)
        {
            // SELECT INTO with no FROM creates #DataTmp holding one all-NULL row; the pairs are
            // inserted after it.
            string sql = @"SELECT CAST(NULL as VARCHAR(50)) as name, CAST(NULL as NVARCHAR(MAX)) as value INTO #DataTmp;
";

            var items = new List<KeyValuePair<string, string>>();
            if (data != null && data.Count > 0) {
                // Pairs with null or empty values are dropped before numbering, so parameter
                // indices follow the filtered list; for example {a:"1", b:"", c:"x"} gives
                // @name0/@value0 = a/1 and @name1/@value1 = c/x.
                items = data.Where(a => !String.IsNullOrEmpty(a.Value)).ToList();
                sql += String.Join("\n",
                    items
                    .Select((b, i) => String.Format("INSERT INTO #DataTmp(name, value) VALUES(@name{0}, @value{0});", i))
                    );
            }

            // The procedure runs in the same batch as the inserts, so it can read #DataTmp.
            sql += @"
EXEC SOImexInv_Imex @dsid, @Ma_ct, @Type, @user_id;";

            SqlCommand cmd = new SqlCommand(sql);
            for (int i = 0; i < items.Count; i++)
            {
                cmd.Parameters.Add("@name" + i, SqlDbType.VarChar).Value = items[i].Key;
                cmd.Parameters.Add("@value" + i, SqlDbType.NVarChar).Value = items[i].Value;
            }
            cmd.Parameters.Add("@dsid", SqlDbType.VarChar).Value = dsid;
            cmd.Parameters.Add("@Ma_ct", SqlDbType.VarChar).Value = ma_ct;
            cmd.Parameters.Add("@Type", SqlDbType.VarChar).Value = type;
            cmd.Parameters.Add("@user_id", SqlDbType.Int).Value = Sys.User.M_User_Id;
            DataSet ds = Sql.ExcuteReader(cmd);
            return ds;
        }


        /// <summary>
        /// Commits any cell edit, then returns the ticked rows. It returns null, after a message,
        /// when none are ticked, or when more than one is ticked for an id other than mnuHDAn and
        /// mnuHD1n.
        /// </summary>
        private static DataRowView[] GetSelectedRows(string id)
        {
            XamDataGrid grid = StartUp.obrowse.frmBrw.oBrowse;
            DataView dv = grid.DataSource as DataView;

            if (grid.ActiveCell != null)
            {
                var cell = grid.ActiveCell;
                cell.EndEditMode();
            }

            var rows = dv.Cast<DataRowView>().Where(a => (bool)a["chon"]).ToArray();
            if (rows.Length == 0) {
                switch (id)
                {
                    case "mnuHDAn":
                    case "mnuHD1n":
                        ExMessageBox.Show(2001, "Chưa chọn hóa đơn cần lập chứng từ hàng loạt.", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        break;
                    default:
                        ExMessageBox.Show(2002, "Chưa chọn hóa đơn cần lập chứng từ.", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        break;
                }
                return null;
            } if (rows.Length > 1) {
                switch (id)
                {
                    case "mnuHDAn":
                    case "mnuHD1n":
                        break;
                    default:
                        ExMessageBox.Show(2003, "Chỉ được chọn 1 hóa đơn khi import chứng từ này.", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        return null;
                }
            }

            return rows;
        }

        /// <summary>
        /// All ids are joined with commas into one IsHtkt call; when it reports them recorded, a
        /// message in the current language is shown and false is returned.
        /// </summary>
        internal static bool CheckHt(DataRowView[] rows)
        {
            var id_hd = String.Join(",", rows.Select(x => x["id_hd"].ToString()).ToArray());
            if (StartUp.IsHtkt(id_hd))
            {
                ExMessageBox.Show(
                    StartupBase.M_LAN.Equals("V") ? "Hóa đơn đã được hạch toán kế toán." : "Invoices have been recorded"
                    , System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk, System.Windows.MessageBoxResult.OK
                    );
                return false;
            }
            return true;
        }
    }
}

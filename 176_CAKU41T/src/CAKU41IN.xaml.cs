/*
 * Builds and outputs a per-agreement report from a private copy of the shared report data set. The
 * constructor loads only the first selected row, so the grid has data when the form opens. V_Xem
 * and V_In then walk every selected row: they refill tbDu and tbDetail with that row's ma_ku
 * matches and rewrite the single tbInfo header row before each preview or print, then close the
 * form. Escape and the exit button close it without output.
 */
using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using LorlaNor;

namespace CAKU41T
{
    /// <summary>
    /// Interaction logic for CAKU41IN.xaml
    /// </summary>
    public partial class Arso1t2In : JalroTra.Form
    {
        /// <summary>
        /// Selected agreement rows passed in by the caller; each row is read for its ma_ku, ten_ku,
        /// ten_ku2, so_ku, ngay_ku1 and lai_suat columns.
        /// </summary>
        DataRow[] lstMa_ku;
        /// <summary>
        /// Copy of StartUp.DsReport bound to the grid, so clearing and refilling its tables leaves
        /// the shared set intact as the source for every later row.
        /// </summary>
        DataSet dsReport;

        public Arso1t2In(DataRow[] drInput)
        {
            InitializeComponent();
            LorlaNor.SysFunc.LoadIcon(this);
            GridSearch.LocalSysObj = JalroTra.StartupBase.SysObj;
            GridSearch.ReportGroupName = StartUp.drCommandInfo["rep_file"].ToString();
            dsReport = StartUp.DsReport.Copy();
            GridSearch.DSource = dsReport;
            lstMa_ku = drInput;

            dsReport.Tables["tbDetail"].Clear();

            // Only index 0 is processed here, so the form opens showing the first selected
            // agreement; an empty drInput makes lstMa_ku[0] throw.
            for (int i = 0; i < 1; i++)
            {
                dsReport.Tables["tbDu"].Clear();
                DataRow row = lstMa_ku[i];

                // Filtering a copy leaves the shared table's DefaultView unfiltered; the pattern
                // has no wildcards, so it matches ma_ku against the whole trimmed code.
                DataTable tbDu = StartUp.DsReport.Tables["tbDu"].Copy();
                tbDu.DefaultView.RowFilter = "ma_ku LIKE '" + row["ma_ku"].ToString().Trim() + "'";
                for (int j = 0; j < tbDu.DefaultView.Count; j++)
                {
                    dsReport.Tables["tbDu"].Rows.Add(tbDu.DefaultView[j].Row.ItemArray);
                }

                DataTable tb = StartUp.DsReport.Tables["tbDetail"].Copy();
                tb.DefaultView.RowFilter = "ma_ku LIKE '" + row["ma_ku"].ToString().Trim() + "'";
                // Only the first matching detail row is taken; at least one match is required, or
                // indexing view 0 throws.
                dsReport.Tables["tbDetail"].Rows.Add(tb.DefaultView[0].Row.ItemArray);

                dsReport.Tables["tbInfo"].Rows[0]["ten_ku"] = row["ten_ku"].ToString();
                dsReport.Tables["tbInfo"].Rows[0]["ten_ku2"] = row["ten_ku2"].ToString();
                dsReport.Tables["tbInfo"].Rows[0]["so_ku"] = row["so_ku"].ToString();
                // In a custom format '/' is the culture's date separator, so Replace forces
                // slashes where the culture uses '-'; a null date leaves whatever tbInfo already
                // held.
                if (row["ngay_ku1"] != DBNull.Value)
                    dsReport.Tables["tbInfo"].Rows[0]["ngay_ku1"] = ((DateTime)row["ngay_ku1"]).ToString("dd/MM/yyyy").Replace('-', '/');

                // A null rate is shown as 0, formatted with the M_IP_TIEN_NT pattern.
                dsReport.Tables["tbInfo"].Rows[0]["ty_le"] = (row["lai_suat"] == DBNull.Value ? 0 : (decimal)row["lai_suat"]).ToString(StartUp.M_IP_TIEN_NT);
            }
        }

        private void Form_Loaded(object sender, RoutedEventArgs e)
        {

        }

        private void Form_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                Close();
            }
        }

        private void btnthoat_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void btnin_Click(object sender, RoutedEventArgs e)
        {
            V_In();
        }

        private void btnxem_Click(object sender, RoutedEventArgs e)
        {
            V_Xem();
        }

        /// <summary>
        /// Double-clicking the report preview runs the same per-agreement preview as the view
        /// button.
        /// </summary>
        private void GridSearch_ReportPreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            V_Xem();
        }

        /// <summary>
        /// tbDetail and tbDu are cleared on each pass so they hold only the current agreement.
        /// The report is previewed once per agreement,
        /// then the form closes.
        /// </summary>
        private void V_Xem()
        {
            dsReport.Tables["tbDetail"].Clear();

            for (int i = 0; i < lstMa_ku.Length; i++)
            {
                dsReport.Tables["tbDetail"].Clear();
                dsReport.Tables["tbDu"].Clear();
                DataRow row = lstMa_ku[i];

                DataTable tbDu = StartUp.DsReport.Tables["tbDu"].Copy();
                tbDu.DefaultView.RowFilter = "ma_ku LIKE '" + row["ma_ku"].ToString().Trim() + "'";
                for (int j = 0; j < tbDu.DefaultView.Count; j++)
                {
                    dsReport.Tables["tbDu"].Rows.Add(tbDu.DefaultView[j].Row.ItemArray);
                }

                DataTable tb = StartUp.DsReport.Tables["tbDetail"].Copy();
                tb.DefaultView.RowFilter = "ma_ku LIKE '" + row["ma_ku"].ToString().Trim() + "'";
                dsReport.Tables["tbDetail"].Rows.Add(tb.DefaultView[0].Row.ItemArray);

                dsReport.Tables["tbInfo"].Rows[0]["ten_ku"] = row["ten_ku"].ToString();
                dsReport.Tables["tbInfo"].Rows[0]["ten_ku2"] = row["ten_ku2"].ToString();
                dsReport.Tables["tbInfo"].Rows[0]["so_ku"] = row["so_ku"].ToString();
                if (row["ngay_ku1"] != DBNull.Value)
                    dsReport.Tables["tbInfo"].Rows[0]["ngay_ku1"] = ((DateTime)row["ngay_ku1"]).ToString("dd/MM/yyyy").Replace('-', '/');

                dsReport.Tables["tbInfo"].Rows[0]["ty_le"] = (row["lai_suat"] == DBNull.Value ? 0 : (decimal)row["lai_suat"]).ToString(StartUp.M_IP_TIEN_NT);

                // The grid previews whatever dsReport holds at this point, so the refill above
                // must come before it and the next pass overwrites it.
                GridSearch.V_Xem();
            }

            // Closing after the loop means one form serves a single batch of output.
            Close();
        }
        private void V_In()
        {
            dsReport.Tables["tbDetail"].Clear();

            for (int i = 0; i < lstMa_ku.Length; i++)
            {
                dsReport.Tables["tbDetail"].Clear();
                dsReport.Tables["tbDu"].Clear();
                DataRow row = lstMa_ku[i];

                DataTable tbDu = StartUp.DsReport.Tables["tbDu"].Copy();
                tbDu.DefaultView.RowFilter = "ma_ku LIKE '" + row["ma_ku"].ToString().Trim() + "'";
                for (int j = 0; j < tbDu.DefaultView.Count; j++)
                {
                    dsReport.Tables["tbDu"].Rows.Add(tbDu.DefaultView[j].Row.ItemArray);
                }

                DataTable tb = StartUp.DsReport.Tables["tbDetail"].Copy();
                tb.DefaultView.RowFilter = "ma_ku LIKE '" + row["ma_ku"].ToString().Trim() + "'";
                dsReport.Tables["tbDetail"].Rows.Add(tb.DefaultView[0].Row.ItemArray);

                dsReport.Tables["tbInfo"].Rows[0]["ten_ku"] = row["ten_ku"].ToString();
                dsReport.Tables["tbInfo"].Rows[0]["ten_ku2"] = row["ten_ku2"].ToString();
                dsReport.Tables["tbInfo"].Rows[0]["so_ku"] = row["so_ku"].ToString();
                if (row["ngay_ku1"] != DBNull.Value)
                    dsReport.Tables["tbInfo"].Rows[0]["ngay_ku1"] = ((DateTime)row["ngay_ku1"]).ToString("dd/MM/yyyy").Replace('-', '/');

                dsReport.Tables["tbInfo"].Rows[0]["ty_le"] = (row["lai_suat"] == DBNull.Value ? 0 : (decimal)row["lai_suat"]).ToString(StartUp.M_IP_TIEN_NT);

                // The refill is the same as in V_Xem; each pass prints the current agreement
                // before the next pass clears the tables.
                GridSearch.V_In(1);
            }
            Close();
        }
    }
}

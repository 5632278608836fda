using System;
using System.Data;
using System.Windows;
using LorlaNor;

namespace INCD1TG
{
    /// <summary>
    /// Print window of the balances by period: the report templates of the command's rep_file,
    /// printed or previewed five period columns (ton1, ton2 ... from tbField) per page.
    /// </summary>
    public partial class frmPrint : JalroTra.Form
    {
        public DataSet DsPrint = new DataSet();

        public frmPrint()
        {
            InitializeComponent();
            BindingSysObj = JalroTra.StartupBase.SysObj;
            SysFunc.LoadIcon(this);
            GridSearch.LocalSysObj = JalroTra.StartupBase.SysObj;
            GridSearch.ReportGroupName = StartUp.CommandInfo["rep_file"].ToString().Trim();
        }

        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            GridSearch.ReportPreviewMouseDoubleClick += new SmReport.ControlFilterReport.MouseClick(GridSearch_ReportPreviewMouseDoubleClick);
            // The caller fills DsPrint (tbInfo, tbDetail, tbField, tbHeader, tbColumn) before showing this form.
            GridSearch.DSource = DsPrint;
            btnxem.Focus();
        }

        private void btnin_Click(object sender, RoutedEventArgs e)
        {
            Xem(false);
            Close();
        }

        private void btnxem_Click(object sender, RoutedEventArgs e)
        {
            Xem(true);
            Close();
        }

        private void btnthoat_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void GridSearch_ReportPreviewMouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            Xem(true);
            Close();
        }

        private void BtnExport_Click(object sender, RoutedEventArgs e)
        {
            IntPtr h = new System.Windows.Interop.WindowInteropHelper(this).Handle;
            GridSearch.V_XuatPdf(string.Empty, h);
        }

        /// <summary>
        /// One job per page of five periods: tbHeader gets the period titles and tbColumn the rows
        /// of tbDetail with those periods' balances in Column1..Column5.
        /// </summary>
        private void Xem(bool isPreview)
        {
            Infragistics.Windows.DataPresenter.DataRecord r = GridSearch.XGReport.ActiveRecord as Infragistics.Windows.DataPresenter.DataRecord;
            if (r == null) return;
            string lang = r.Cells["lan"].Value.ToString().Trim().Equals("Việt") ? "V" : "E";

            DataTable fields = DsPrint.Tables["tbField"];
            DataTable detail = DsPrint.Tables["tbDetail"];
            for (int first = 0; first < fields.Rows.Count; first += 5)
            {
                DsPrint.Tables["tbHeader"].Clear();
                DataRow h = DsPrint.Tables["tbHeader"].NewRow();
                string[] cols = new string[5];
                for (int k = 0; k < 5 && first + k < fields.Rows.Count; k++)
                {
                    string stt = fields.Rows[first + k]["stt"].ToString().Trim();
                    cols[k] = "ton" + stt;
                    h["header" + (k + 1)] = (lang.Equals("V") ? "TỒN KỲ " : "PERIOD ") + stt;
                }
                DsPrint.Tables["tbHeader"].Rows.Add(h);

                DsPrint.Tables["tbColumn"].Clear();
                int line = 0;
                foreach (DataRowView row in detail.DefaultView)
                {
                    DataRow c = DsPrint.Tables["tbColumn"].NewRow();
                    c["stt"] = ++line;
                    c["ma_kh"] = row["ma_kh"];
                    c["ten_kh"] = lang.Equals("V") ? row["ten_kh"] : row["ten_kh2"];
                    for (int k = 0; k < 5; k++)
                        if (cols[k] != null && detail.Columns.Contains(cols[k]))
                            c["Column" + (k + 1)] = row[cols[k]];
                    DsPrint.Tables["tbColumn"].Rows.Add(c);
                }

                if (isPreview)
                    GridSearch.V_Xem(false);
                else
                    GridSearch.V_In(1);
            }
        }
    }
}

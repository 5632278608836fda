/*
 * Preview and print dialog for the cost report held in DsPrint, which the caller fills before
 * showing the form. When a template is viewed, Xem splits the tbDetail value columns into pages of
 * four. For each page, CreateData rebuilds tbHeader with localized captions and tbValue with
 * formatted amounts and totals from tbTong. The report grid is then rebound and previewed.
 * Double-clicking a template in the grid views it and closes the form.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using LorlaNor;
using SysLib;
using JalroTra;
using Infragistics.Windows.DataPresenter;
using SmReport;

namespace COPHITH2
{
    public partial class frmPrint : JalroTra.Form
    {
        #region Khai báo
        /// <summary>
        /// Expected tables are tbDetail, tbTong, tbHeader and tbValue. tbDetail has four leading
        /// fixed columns, and tbTong's columns are offset by three from them.
        /// </summary>
        public DataSet DsPrint = new DataSet();
        #endregion

        #region Ham khoi tao
        public frmPrint()
        {
            InitializeComponent();
            this.BindingSysObj = StartupBase.SysObj;
            SysFunc.LoadIcon(this);
            GridSearch.LocalSysObj = StartupBase.SysObj;
            // The report group comes from the command's rep_file setting, so the grid lists that
            // report's templates.
            GridSearch.ReportGroupName = StartUp.CommandInfo["rep_file"].ToString().Trim();
        }

        #endregion

        #region Sự kiện
        #region Click
        private void btnin_Click(object sender, RoutedEventArgs e)
        {
            In();
        }

        private void In()
        {
            GridSearch.V_In(1);
        }

        private void btnxem_Click(object sender, RoutedEventArgs e)
        {
            Xem();
        }

        private void btnthoat_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
        #endregion

        /// <summary>
        /// Binding DsPrint here means the caller must fill it before the form loads.
        /// </summary>
        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            GridSearch.ReportPreviewMouseDoubleClick += new SmReport.ControlFilterReport.MouseClick(GridSearch_ReportPreviewMouseDoubleClick);
            GridSearch.DSource = DsPrint;
            btnxem.Focus();
        }

        private void GridSearch_ReportPreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            Xem();
            Close();
        }
        #endregion

        #region Hàm tự tạo
        /// <summary>
        /// Reads language and template from the selected grid row. Column cells must be non-null.
        /// "Việt" maps to "V" and anything else to "E". The form closes afterward even when no row
        /// is selected.
        /// </summary>
        private void Xem()
        {
            this.Hide();
            var r = GridSearch.XGReport.ActiveRecord as DataRecord;
            if (r != null)
            {
                string L = r.Cells["lan"].Value.ToString().Trim().Equals("Việt") ? "V" : "E";
                string M = r.Cells["mau"].Value.ToString().Trim();

                // The VND template drops every foreign-currency (_nt) column from tbDetail and the
                // matching tbTong column at i - 3. i is stepped back because removal shifts the
                // next column into slot i.
                if (M.Equals("VND"))
                {//xoa cot ngoai te
                    for (int i = 4; i < DsPrint.Tables["tbDetail"].Columns.Count; i++)
                    {
                        if (DsPrint.Tables["tbDetail"].Columns[i].ColumnName.Contains("_nt"))
                        { DsPrint.Tables["tbDetail"].Columns.RemoveAt(i); DsPrint.Tables["tbTong"].Columns.RemoveAt(i - 3); i--; }
                    }
                }

                // The page count is the number of value columns divided by four, rounded up. For
                // 10 columns the pages have 4, 4 and 2 columns, starting at indexes 4, 8 and 12.
                int index = 4, length = 4;
                int cnt = DsPrint.Tables["tbDetail"].Columns.Count - 4;
                int so_man = cnt / 4;
                so_man += cnt % 4 > 0 ? 1 : 0;
                for (int i = 0; i < so_man; i++)
                {
                    length = cnt / 4 > 0 ? 4 : cnt % 4;
                    CreateData(index, length, L, M);
                    GridSearch.DSource = DsPrint;
                    // The flag is true for every page but the last, which tells the viewer more
                    // pages follow.
                    GridSearch.V_Xem(i < so_man - 1);

                    index += length;
                    cnt -= length;
                }
            }
            this.Close();
        }

        /// <summary>
        /// tbHeader gets one row of captions in slots 0 to length-1. Each tbValue row holds the fee
        /// code, the name in the chosen language, up to four amounts in slots 2 to 5 and the
        /// matching totals in slots 6 to 9. Slots beyond length are left unset.
        /// </summary>
        private void CreateData(int index, int length, string lan, string mau)
        {
            DataTable table = DsPrint.Tables["tbDetail"];
            int size = table.Rows.Count;
            DsPrint.Tables["tbHeader"].Rows.Clear();
            var r = DsPrint.Tables["tbHeader"].NewRow();
            for (int i = 0; i < length; i++)
            {
                string t = table.Columns[index + i].Caption;
                if (t.Equals("T_N")) t = lan.Equals("V") ? "TỔNG CỘNG" : "TOTAL";
                else
                    if (t.Equals("T_N_nt")) t = lan.Equals("V") ? "TỔNG CỘNG (N.TỆ)" : "FC TOTAL";
                r[i] = t;
            }
            DsPrint.Tables["tbHeader"].Rows.Add(r);

            DsPrint.Tables["tbValue"].Rows.Clear();
            
            // Amounts are rounded by formatting with the configured number format and parsing
            // back. Foreign-currency columns use M_IP_TIEN_NT and the others use M_IP_TIEN.
            string f_m_tien_nt = StartupBase.SysObj.GetOption("M_IP_TIEN_NT").ToString();
            string f_m_tien = StartupBase.SysObj.GetOption("M_IP_TIEN").ToString();

            var f1 = "{0:" + f_m_tien_nt + "}";
            var f2 = "{0:" + f_m_tien + "}";
            for (int j = 0; j < size; j++)
            {
                var rv = DsPrint.Tables["tbValue"].NewRow();
                for (int k = 0; k < length; k++)
                {
                    rv[0] = table.Rows[j]["ma_phi"];
                    rv[1] = table.Rows[j][lan.Equals("V") ? "ten_phi" : "ten_phi2"];
                    if (table.Columns[index + k].ColumnName.Contains("_nt"))
                    {
                        rv[2 + k] = Convert.ToDecimal(string.Format(f1, table.Rows[j][index + k]));
                        // Totals come from the single tbTong row, three columns left of the detail
                        // column.
                        rv[6 + k] = Convert.ToDecimal(string.Format(f1, DsPrint.Tables["tbTong"].Rows[0][index - 3 + k]));
                    }
                    else
                    {
                        rv[2 + k] = Convert.ToDecimal(string.Format(f2, table.Rows[j][index + k]));
                        rv[6 + k] = Convert.ToDecimal(string.Format(f2, DsPrint.Tables["tbTong"].Rows[0][index - 3 + k]));
                    }
                }
                DsPrint.Tables["tbValue"].Rows.Add(rv);
            }
        }
        #endregion
    }
}

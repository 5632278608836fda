/*
 * Lets the user pick a report template in GridSearch and then preview, print or export the detail
 * rows held in DsPrint. Xem and In choose column names from StartUp._detailBrowse according to the
 * template's "mau" cell and split them into batches of StartUp._countColumn. For each batch,
 * CreateStructure rebuilds tbHeader and tbColumn before GridSearch renders it. Createinfo fills
 * tableInfo with the filter values shown on StartUp._Form. DsPrint must already hold tbDetail,
 * tbHeader, tbColumn and tableInfo before the form loads, because every method looks those tables
 * up by name.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using JalroTra;
using System.Data; 
using System.Windows.Interop;

namespace GLSO4
{
    public partial class FrmPrint : JalroTra.Form
    {
        /// <summary>
        /// GridSearch renders from this data set, and its tbHeader and tbColumn are rewritten for
        /// every column batch.
        /// </summary>
        public DataSet DsPrint = new DataSet();
        public FrmPrint()
        {
            InitializeComponent();

            this.BindingSysObj = StartupBase.SysObj;
            LorlaNor.SysFunc.LoadIcon(this);
            GridSearch.LocalSysObj = StartupBase.SysObj;
            // The report group comes from the trimmed "rep_file" entry of StartUp.CommandInfo.
            GridSearch.ReportGroupName = StartUp.CommandInfo["rep_file"].ToString().Trim();
            // The export caption is read with GetSysVar when the M_LAN option equals "V", and with
            // GetSysVar2 otherwise.
            if (this.BindingSysObj.GetOption("M_LAN").ToString().Equals("V"))
            {
                btnExport.Content = BindingSysObj.GetSysVar("M_EXPORT_SIGN").ToString();
            }
            else
            {
                btnExport.Content = BindingSysObj.GetSysVar2("M_EXPORT_SIGN").ToString();
            }

        }
        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            this.GridSearch.ReportPreviewMouseDoubleClick += new SmReport.ControlFilterReport.MouseClick(GridSearch_ReportPreviewMouseDoubleClick);
            this.Createinfo();
            // Leaves one empty row in tbColumn when DsPrint is bound; the first CreateStructure
            // call clears it.
            this.DsPrint.Tables["tbColumn"].Rows.Add(this.DsPrint.Tables["tbColumn"].NewRow());
            this.GridSearch.DSource = this.DsPrint;
            
        }

        
        /// <summary>
        /// Closes the form and then previews the active template, the same work as btnxem_Click but
        /// in the opposite order.
        /// </summary>
        void GridSearch_ReportPreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            this.Close();
            this.Xem();
        }

        private void btnin_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
            this.In();
        }

        /// <summary>
        /// Only a null obj falls back to defaultvalue. A non-null obj that does not parse yields 0,
        /// because TryParse sets num to 0 on failure.
        /// </summary>
        public double ParseDouble(object obj, double defaultvalue)
        {
            double num = 0;
            double.TryParse(obj != null ? obj.ToString() : defaultvalue.ToString(), out num);

            return num;
        }

        /// <summary>
        /// Takes up to seven names from lstColumn, starting at index start. Indexes past start + 6
        /// are ignored, and unused slots stay empty. It then writes one tbHeader row, one tbColumn
        /// row per tbDetail row, and refreshes tableInfo.
        /// </summary>
        private void CreateStructure(int start, int count, string[] lstColumn)
        {
            string _1 = string.Empty;
            string _2 = string.Empty;
            string _3 = string.Empty;
            string _4 = string.Empty;
            string _5 = string.Empty;
            string _6 = string.Empty;
            string _7 = string.Empty;

            // start + count must not pass lstColumn.Length, or lstColumn[i] throws
            // IndexOutOfRangeException.
            for (int i = start; i < start + count; i++)
            {
                if (i == start)
                {
                    _1 = lstColumn[i].Trim();
                }
                else if (i == start + 1)
                {
                    _2 = lstColumn[i].Trim();
                }
                else if (i == start + 2)
                {
                    _3 = lstColumn[i].Trim();
                }
                else if (i == start + 3)
                {
                    _4 = lstColumn[i].Trim();
                }
                else if (i == start + 4)
                {
                    _5 = lstColumn[i].Trim();
                }
                else if (i == start + 5)
                {
                    _6 = lstColumn[i].Trim();
                }
                else if (i == start + 6)
                {
                    _7 = lstColumn[i].Trim();
                }

            }
            // Clearing both tables makes each batch replace the previous one instead of appending
            // to it.
            this.DsPrint.Tables["tbHeader"].Rows.Clear();
            this.DsPrint.Tables["tbColumn"].Rows.Clear();
            // Each header drops the first character of its name, so "mX" shows as "X"; for names
            // from Xem or In this is the m or n they were selected by. Empty names stay empty.
            this.DsPrint.Tables["tbHeader"].Rows.Add(_1.Equals("") ? _1 : _1.Substring(1), _2.Equals("") ? _2 : _2.Substring(1), _3.Equals("") ? _3 : _3.Substring(1), _4.Equals("") ? _4 : _4.Substring(1)
                , _5.Equals("") ? _5 : _5.Substring(1), _6.Equals("") ? _6 : _6.Substring(1), _7.Equals("") ? _7 : _7.Substring(1));
            
            // Each tbDetail row becomes one tbColumn row: nine fixed fields, then the values of
            // the tbDetail columns named by _1 to _7 in full, prefix kept. The slots from the
            // first empty name onward hold DBNull. For example, with _1 "mA", _2 "mB" and _3
            // empty, the row ends with r["mA"], r["mB"] and five DBNull values.
            for (int i = 0; i < this.DsPrint.Tables["tbDetail"].Rows.Count; i++)
            {
                DataRow r = this.DsPrint.Tables["tbDetail"].Rows[i];
                // Names are filled in order, so the first empty one marks how many slots carry
                // data.
                if (string.IsNullOrEmpty(_1))
                {
                    this.DsPrint.Tables["tbColumn"].Rows.Add(r["ngay_ct"], r["ma_ct0"].ToString(), r["so_ct"].ToString(), r["ngay_lct"], r["dien_giai"].ToString(), r["dien_giai2"].ToString(), r["tk_du"].ToString()
                        , r["T_m"], r["T_n"], DBNull.Value, DBNull.Value, DBNull.Value, DBNull.Value, DBNull.Value, DBNull.Value, DBNull.Value);
                }
                else if (string.IsNullOrEmpty(_2))
                {
                    this.DsPrint.Tables["tbColumn"].Rows.Add(r["ngay_ct"], r["ma_ct0"].ToString(), r["so_ct"].ToString(), r["ngay_lct"], r["dien_giai"].ToString(), r["dien_giai2"].ToString(), r["tk_du"].ToString()
                        , r["T_m"], r["T_n"], r[_1], DBNull.Value, DBNull.Value, DBNull.Value, DBNull.Value, DBNull.Value, DBNull.Value);
                }
                else if (string.IsNullOrEmpty(_3))
                {
                    this.DsPrint.Tables["tbColumn"].Rows.Add(r["ngay_ct"], r["ma_ct0"].ToString(), r["so_ct"].ToString(), r["ngay_lct"], r["dien_giai"].ToString(), r["dien_giai2"].ToString(), r["tk_du"].ToString()
                        , r["T_m"], r["T_n"], r[_1], r[_2], DBNull.Value, DBNull.Value, DBNull.Value, DBNull.Value, DBNull.Value);
                }
                else if (string.IsNullOrEmpty(_4))
                {
                    this.DsPrint.Tables["tbColumn"].Rows.Add(r["ngay_ct"], r["ma_ct0"].ToString(), r["so_ct"].ToString(), r["ngay_lct"], r["dien_giai"].ToString(), r["dien_giai2"].ToString(), r["tk_du"].ToString()
                        , r["T_m"], r["T_n"], r[_1], r[_2], r[_3], DBNull.Value, DBNull.Value, DBNull.Value, DBNull.Value);
                }
                else if (string.IsNullOrEmpty(_5))
                {
                    this.DsPrint.Tables["tbColumn"].Rows.Add(r["ngay_ct"], r["ma_ct0"].ToString(), r["so_ct"].ToString(), r["ngay_lct"], r["dien_giai"].ToString(), r["dien_giai2"].ToString(), r["tk_du"].ToString()
                        , r["T_m"], r["T_n"], r[_1], r[_2], r[_3], r[_4], DBNull.Value, DBNull.Value, DBNull.Value);
                }
                else if (string.IsNullOrEmpty(_6))
                {
                    this.DsPrint.Tables["tbColumn"].Rows.Add(r["ngay_ct"], r["ma_ct0"].ToString(), r["so_ct"].ToString(), r["ngay_lct"], r["dien_giai"].ToString(), r["dien_giai2"].ToString(), r["tk_du"].ToString()
                        , r["T_m"], r["T_n"], r[_1], r[_2], r[_3], r[_4], r[_5], DBNull.Value, DBNull.Value);
                }
                else if (string.IsNullOrEmpty(_7))
                {
                    this.DsPrint.Tables["tbColumn"].Rows.Add(r["ngay_ct"], r["ma_ct0"].ToString(), r["so_ct"].ToString(), r["ngay_lct"], r["dien_giai"].ToString(), r["dien_giai2"].ToString(), r["tk_du"].ToString()
                        , r["T_m"], r["T_n"], r[_1], r[_2], r[_3], r[_4], r[_5], r[_6], DBNull.Value);
                }
                else
                {
                    this.DsPrint.Tables["tbColumn"].Rows.Add(r["ngay_ct"], r["ma_ct0"].ToString(), r["so_ct"].ToString(), r["ngay_lct"], r["dien_giai"].ToString(), r["dien_giai2"].ToString(), r["tk_du"].ToString()
                        , r["T_m"], r["T_n"], r[_1], r[_2], r[_3], r[_4], r[_5], r[_6], r[_7]);
                }

            }
            // tableInfo is rebuilt after every batch, so each render uses the current values on
            // StartUp._Form.
            this.Createinfo();



        }
        /// <summary>
        /// Writes a single tableInfo row from StartUp._Form: the tk, px and sp codes, each with its
        /// two name fields, the two date texts, and ngay_ms. A lookup with no RowResult leaves its
        /// two names empty.
        /// </summary>
        private void Createinfo()
        {
            string _1 = "";
            string _2 = "";
            string _3 = "";
            string _4 = "";
            string _5 = "";
            string _6 = "";
            
            object Ngay_Ms = DBNull.Value;
            if (StartUp._Form.txttk.RowResult != null)
            {
                _1 = StartUp._Form.txttk.RowResult["ten_tk"].ToString();
                _2 = StartUp._Form.txttk.RowResult["ten_tk2"].ToString();
                
            }
            
            if (StartUp._Form.txtpx.RowResult != null)
            {
                _3 = StartUp._Form.txtpx.RowResult["ten_px"].ToString();
                _4 = StartUp._Form.txtpx.RowResult["ten_px2"].ToString();
            }
            if (StartUp._Form.txtsp.RowResult != null)
            {
                _5 = StartUp._Form.txtsp.RowResult["ten_vt"].ToString();
                _6 = StartUp._Form.txtsp.RowResult["ten_vt2"].ToString();
            }
            
            this.DsPrint.Tables["tableInfo"].Rows.Clear();
            // A MinValue date is stored as DBNull rather than as a date.
            if (StartUp._Form.txtngay_ms.dValue != DateTime.MinValue)
                Ngay_Ms = StartUp._Form.txtngay_ms.dValue;
            
            // Rows.Add assigns by position, so this order must match tableInfo's column order.
            this.DsPrint.Tables["tableInfo"].Rows.Add(StartUp.M_IP_TIEN,StartUp.M_IP_TIEN_NT, StartUp._Form.txtngay_ct1.Text,StartUp._Form.txtngay_ct2.Text, Ngay_Ms, StartUp._Form.txttk.Text.Trim(), _1, _2, StartUp._Form.txtpx.Text, _3, _4, StartUp._Form.txtsp.Text, _5, _6); 
        }
        /// <summary>
        /// Previews the active template batch by batch, and does nothing when no record is active.
        /// </summary>
        private void Xem()
        {
            var dr = GridSearch.XGReport.ActiveRecord as Infragistics.Windows.DataPresenter.DataRecord;
            if (dr != null)
            {

                string[] lstNhomCot;
                string detailBrowse = string.Empty;
                // If "mau" equals StartupBase.M_MA_NT0, names starting with m are used; otherwise
                // names starting with n. The match ignores case and surrounding spaces.
                if (dr.Cells["mau"].Value.ToString().Equals(StartupBase.M_MA_NT0))
                {
                    lstNhomCot = StartUp._detailBrowse.Split(';').Where<string>(p => p.Trim().ToLower().StartsWith("m")).ToArray<string>();
                }
                else
                {
                    lstNhomCot = StartUp._detailBrowse.Split(';').Where<string>(p => p.Trim().ToLower().StartsWith("n")).ToArray<string>();
                }
                for (int i = 0; i < lstNhomCot.Length; i++)
                {
                    if (!StartUp.IsEmpty(lstNhomCot[i].Trim()))
                    {
                        detailBrowse += ";" + lstNhomCot[i].Trim();
                    }
                }
                // Names for which StartUp.IsEmpty is true are dropped. If none remain, lstNhomCot
                // keeps the list taken from the m or n match.
                if (!string.IsNullOrEmpty(detailBrowse))
                {
                    lstNhomCot = detailBrowse.Substring(1).Split(';');
                }
                //Tính số lần cần in
                int slan = lstNhomCot.Length / StartUp._countColumn;
                //Tính số cột cần in phần lẻ
                int le = lstNhomCot.Length % StartUp._countColumn;
                //Tính số cột hiện tại đang in
                int pos = 0;
                //Tạo cấu trúc cột cần in và in ra màn hình
                for (int i = 0; i < slan; i++)
                {
                    CreateStructure(pos, StartUp._countColumn, lstNhomCot);
                    // Passes true while another batch follows and false for the last one. With 16
                    // names and _countColumn 7, slan is 2 and le is 2, so batches start at 0, 7
                    // and 14 and pass true, true, false. With 14 names, the two batches pass true,
                    // false.
                    this.GridSearch.V_Xem(i < slan - 1 || le > 0);
                    pos += StartUp._countColumn;
                }
                // The remainder batch is always last, so it passes false. With no names, slan and
                // le are both 0 and nothing is shown.
                if (le > 0)
                {
                    CreateStructure(pos, le, lstNhomCot);
                    this.GridSearch.V_Xem(false);
                }
            }
        }
        /// <summary>
        /// Prints with the same batching as Xem, but empty names are removed inside the same
        /// filter, so an all-empty list prints nothing.
        /// </summary>
        private void In()
        {
            var dr = GridSearch.XGReport.ActiveRecord as Infragistics.Windows.DataPresenter.DataRecord;
            if (dr != null)
            {
                string[] lstNhomCot;
                if (dr.Cells["mau"].Value.ToString().Equals(StartupBase.M_MA_NT0))
                {
                    lstNhomCot = StartUp._detailBrowse.Split(';').Where<string>(p => p.Trim().ToLower().StartsWith("m") && !StartUp.IsEmpty(p.Trim())).ToArray<string>();
                }
                else
                {
                    lstNhomCot = StartUp._detailBrowse.Split(';').Where<string>(p => p.Trim().ToLower().StartsWith("n") && !StartUp.IsEmpty(p.Trim())).ToArray<string>();
                }
                //Tính số lần cần in 
                int slan = lstNhomCot.Length / StartUp._countColumn;
                //Tính số cột cần in phần lẻ
                int le = lstNhomCot.Length % StartUp._countColumn;
                //Tính số cột hiện tại đang in
                int pos = 0;
                //Tạo cấu trúc cột cần in và in ra màn hình
                for (int i = 0; i < slan; i++)
                {
                    CreateStructure(pos, StartUp._countColumn, lstNhomCot);
                    // Each batch is its own V_In(1) call, so 16 names with _countColumn 7 print
                    // three times: 7, 7 and 2 columns.
                    this.GridSearch.V_In(1);
                    pos += StartUp._countColumn;
                }
                if (le > 0)
                {
                    CreateStructure(pos, le, lstNhomCot);
                    this.GridSearch.V_In(1);
                }
            }
            
        }
        private void btnthoat_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Previews first and then closes the form.
        /// </summary>
        private void btnxem_Click(object sender, RoutedEventArgs e)
        {
            this.Xem();
            this.Close();
        }

        private void Form_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                e.Handled = true;
                this.Close();
            }
        }

        /// <summary>
        /// Exports only when tbDetail's default view has exactly one row, passing an empty report
        /// file name and this window's handle to V_XuatPdf; otherwise the click does nothing.
        /// </summary>
        private void btnExport_Click(object sender, RoutedEventArgs e)
        {
            if (DsPrint.Tables["tbDetail"].DefaultView.Count == 1)
            {
                string rdlcFile = "";
                IntPtr windowPtr = new WindowInteropHelper(this).Handle;
                GridSearch.V_XuatPdf(rdlcFile, windowPtr);
            }
        }
    }
}

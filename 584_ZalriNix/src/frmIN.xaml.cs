/*
 * Builds and prints an empty template for a report group: a header row with placeholder so_ct and
 * series, mau_hd and ten_lien values taken from StartUp.dsSource, plus as many blank detail rows
 * as txtSodongin holds. The constructor binds GridReport to ma_file and reads so_lien_hd into
 * so_lien. BtnIn_Click and Xem each rebuild dsPrint from CreatePH, CreateCT and CreateTableInfo
 * before handing it to GridReport. Printing repeats for each so_lien value from 1 upward, while
 * previewing uses only the first.
 */
#pragma warning disable 1591

namespace ZalriNix {
    
    
    /// <summary>
    /// FrmIn
    /// </summary>
    public partial class FrmIn : JalroTra.Form, System.Windows.Markup.IComponentConnector {
        
        #region Fields
        
        /// <summary>
        /// Number of header variants to print, read from so_lien_hd in the constructor. It stays 0
        /// when that value does not parse, and BtnIn_Click then calls V_In zero times.
        /// </summary>
        private int so_lien = 0;

        /// <summary>
        /// Rebuilt on each print or preview and assigned to GridReport.DSource.
        /// </summary>
        private System.Data.DataSet dsPrint = null;

        public decimal sodi;

        #endregion
        
        #region Constructors

        public FrmIn(string ma_file) {
            this.InitializeComponent();

            LorlaNor.SysFunc.LoadIcon(this);
            this.GridReport.LocalSysObj = JalroTra.StartupBase.SysObj;
            this.GridReport.ReportGroupName = ma_file;
            if (StartUp.currActionTask == SmDefine.ActionTask.View){
                // In View mode the grid's own BtnInsert is looked up by name and disabled. If no
                // element has that name, nothing changes.
                object btn = ((System.Windows.FrameworkElement)(this.GridReport)).FindName("BtnInsert");
                if (btn != null){
                    System.Windows.Controls.Button do_btn = btn as System.Windows.Controls.Button;
                    do_btn.IsEnabled = false;
                }
            }

            this.GridReport.ReportPreviewMouseDoubleClick += new SmReport.ControlFilterReport.MouseClick(GridReport_ReportPreviewMouseDoubleClick);

            // TryParse leaves so_lien at 0 on a missing or non-numeric value instead of throwing.
            int.TryParse(StartUp.dsSource.Tables[0].Rows[0]["so_lien_hd"].ToString(), out so_lien);

            // decimal.Parse throws here if txtSodongin's text is not a number when the form is
            // constructed.
            sodi = decimal.Parse(txtSodongin.Text);
        }
        #endregion
        #region Create DataTable 
        private System.Data.DataTable CreatePH() {
            System.Data.DataTable dtPH = null;
            // The where 1=0 filter returns no rows, so only the schema of the view named in
            // v_phdbf is fetched.
            System.Data.SqlClient.SqlCommand sqlComPH = new System.Data.SqlClient.SqlCommand("select * from " + StartUp.dsSource.Tables[0].Rows[0]["v_phdbf"].ToString().Trim() + " where 1=0");
            dtPH = JalroTra.StartupBase.SysObj.ExcuteReader(sqlComPH).Tables[0];

            System.Data.DataColumn sl = new System.Data.DataColumn("so_lien", typeof(int));
            sl.DefaultValue = 1;
            dtPH.Columns.Add(sl);

            System.Data.DataColumn status = new System.Data.DataColumn("ban_sao", typeof(string));
            status.DefaultValue = "";
            dtPH.Columns.Add(status);

            // This local shadows the field and uses Convert.ToInt16, which throws on a non-numeric
            // so_lien_hd where the constructor's TryParse would not.
            int so_lien = System.Convert.ToInt16(StartUp.dsSource.Tables[0].Rows[0]["so_lien_hd"]);
            System.Data.DataRow r = dtPH.NewRow();
            r["so_ct"] = "0000000";
            r["so_seri"] = StartUp.dsSource.Tables[0].Rows[0]["ky_hieu_mau_hd"];
            r["mau_hd"] = StartUp.dsSource.Tables[0].Rows[0]["mau_hd"];
            r["so_lien_hd"] = so_lien;

            // Copies ten_lien1 up to ten_lienN; for so_lien_hd 2 that is ten_lien1 and ten_lien2.
            // Each of these columns must exist in both the view and the source row, or an
            // ArgumentException is raised.
            for(int i =1;i <= so_lien; i++)
                r["ten_lien" + i.ToString()] = StartUp.dsSource.Tables[0].Rows[0]["ten_lien" + i.ToString()];


            dtPH.Rows.Add(r);
            return dtPH;
        }

        private System.Data.DataTable CreateCT() {
            System.Data.DataTable dtCT = null;
            System.Data.SqlClient.SqlCommand sqlComCT = new System.Data.SqlClient.SqlCommand("select * from " + StartUp.dsSource.Tables[0].Rows[0]["v_ctdbf"].ToString().Trim() + " where 1=0");
            dtCT = JalroTra.StartupBase.SysObj.ExcuteReader(sqlComCT).Tables[0];
            dtCT.TableName = "Table1";
            // Each added row is blank: a value of 5 gives five empty detail rows, and 0 or less
            // gives none.
            decimal n = txtSodongin.nValue;
            for (int i = 0; i < n ; i++) {
                System.Data.DataRow r = dtCT.NewRow();
                dtCT.Rows.Add(r);
            }
            return dtCT;
        }
        #endregion
        #region Event
        private void Form_Loaded(object sender, System.Windows.RoutedEventArgs e) {
            this.Title = LorlaNor.SysFunc.Cat_Dau(this.Title);
        }

        private void Form_KeyDown(object sender, System.Windows.Input.KeyEventArgs e) {
            if (e.Key == System.Windows.Input.Key.Escape) {
                this.Close();
            }
        }
        #endregion

        #region In
        private void BtnIn_Click(object sender, System.Windows.RoutedEventArgs e) {
            dsPrint = new System.Data.DataSet();
            
            System.Data.DataTable dtPH = CreatePH().Copy();
            System.Data.DataTable dtCT = CreateCT().Copy();

            // The tables are added first under their existing names and then again after renaming.
            // The rename must come before the second add, because a DataSet throws
            // DuplicateNameException on two tables with the same name.
            dsPrint.Tables.Add(dtPH.Copy());
            dsPrint.Tables.Add(dtCT.Copy());
            
            dtPH.TableName = "TablePH";
            dtCT.TableName = "TableCT";

            dsPrint.Tables.Add(dtPH.Copy());
            dsPrint.Tables.Add(dtCT.Copy());
            
            dsPrint.Tables.Add(CreateTableInfo().Copy());

            GridReport.IsModify = true;
            GridReport.DSource = dsPrint;
            // Both header tables get the same so_lien before each V_In call. With so_lien 3, V_In
            // runs three times with values 1, 2 and 3, and Tables[0] is the first-added header
            // table.
            for(int i =1; i <= so_lien; i++ ) {
                dsPrint.Tables[0].Rows[0]["so_lien"] = i;
                dsPrint.Tables["TablePH"].Rows[0]["so_lien"] = i;
                GridReport.V_In(1);
            }
            
        }
        #endregion
        #region Xem
        private void GridReport_ReportPreviewMouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e) {
            Xem();
        }

        private void BtnXem_Click(object sender, System.Windows.RoutedEventArgs e) {
            Xem();
        }

        private void Xem() {
            dsPrint = new System.Data.DataSet();
            System.Data.DataTable dtPH = CreatePH().Copy();
            System.Data.DataTable dtCT = CreateCT().Copy();
            dsPrint.Tables.Add(dtPH.Copy());
            dsPrint.Tables.Add(dtCT.Copy());
            dtPH.TableName = "TablePH";
            dtCT.TableName = "TableCT";
            dsPrint.Tables.Add(dtPH.Copy());
            dsPrint.Tables.Add(dtCT.Copy());
            dsPrint.Tables.Add(CreateTableInfo().Copy());
            
            GridReport.IsModify = true;
            GridReport.DSource = dsPrint;
            // Preview shows only so_lien 1, set on both header tables before V_Xem.
            int i = 1;
            dsPrint.Tables[0].Rows[0]["so_lien"] = i;
            dsPrint.Tables["TablePH"].Rows[0]["so_lien"] = i;
            GridReport.V_Xem();
            
        }
        #endregion
        private void BtnThoat_Click(object sender, System.Windows.RoutedEventArgs e) {
            this.Close();
        }
        private System.Data.DataTable CreateTableInfo() {
            System.Data.DataTable dtInfo;
            dtInfo = new System.Data.DataTable();
            dtInfo.TableName = "TableInfo";
            System.Data.DataColumn dtcon;
            dtcon = new System.Data.DataColumn("M_Ten_CTY", typeof(string));
            // DefaultValue is applied when NewRow creates the row, so the single row carries the
            // M_Ten_CTY system variable.
            dtcon.DefaultValue = JalroTra.StartupBase.SysObj.GetSysVar("M_Ten_CTY").ToString();
            dtInfo.Columns.Add(dtcon);
            System.Data.DataRow dr;
            dr = dtInfo.NewRow();
            dtInfo.Rows.Add(dr);
            return dtInfo;
        }
    }
}

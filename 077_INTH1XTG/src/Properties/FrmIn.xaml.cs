/*
 * Prints or previews the report from dsPrint, splitting wide data over several pages. The form
 * removes helper columns and hands a copy of the data to GridSearch for report selection. V_Xem
 * then drops the language and currency columns the chosen row does not need and moves the totals
 * to the end. It prints the first eight columns of each page, then removes four and repeats.
 * dsPrint must hold TableCT, TableInfo, TableTitleReport and TableTitleReport_Eng before the
 * window loads.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Data;
using System.Windows.Interop;


namespace  INTH1XTG.Properties
{
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "2.0.0.0")]
    internal partial class Resources
    {

        private static global::System.Resources.ResourceManager resourceMan;

        private static global::System.Globalization.CultureInfo resourceCulture;

        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources()
        {
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                // Created lazily on first access and reused afterwards.
                if ((resourceMan == null))
                {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("INTH1XTG.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture
        {
            get
            {
                return resourceCulture;
            }
            set
            {
                resourceCulture = value;
            }
        }
    }
}

namespace INTH1XTG
{
    
    public partial class FrmIn : JalroTra.Form
    {
        DataTable dtTmp;
        DataSet dsTmp;
        /// <summary>
        /// Set by the caller before the window is shown, because Form_Loaded reads it.
        /// </summary>
        public DataSet dsPrint = new DataSet();
        public FrmIn()
        {
            InitializeComponent();
            this.BindingSysObj = JalroTra.StartupBase.SysObj;
            LorlaNor.SysFunc.LoadIcon(this);
            GridSearch.LocalSysObj = JalroTra.StartupBase.SysObj;

            // Groups the reports offered in GridSearch under the command's rep_file.
            GridSearch.ReportGroupName = StartUp.CommandInfo["rep_file"].ToString().Trim();

            // The export button label comes from GetSysVar for language "V" and from GetSysVar2
            // otherwise.
            if (BindingSysObj.GetOption("M_LAN").ToString().Equals("V"))
            {
                BtnExport.Content = BindingSysObj.GetSysVar("M_EXPORT_SIGN").ToString();
            }
            else
            {
                 BtnExport.Content = BindingSysObj.GetSysVar2("M_EXPORT_SIGN").ToString();
            }
            
            
        }
        #region Event

        /// <summary>
        /// Removes the helper columns from TableCT when present, so neither the selection grid nor
        /// later pages show them.
        /// </summary>
        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            if (dsPrint.Tables["TableCT"].Columns.Contains("ten_vttmp"))
                dsPrint.Tables["TableCT"].Columns.Remove("ten_vttmp");

            if (dsPrint.Tables["TableCT"].Columns.Contains("ten_vttmp2"))
                dsPrint.Tables["TableCT"].Columns.Remove("ten_vttmp2");
            if (dsPrint.Tables["TableCT"].Columns.Contains("nh_vt1"))
                dsPrint.Tables["TableCT"].Columns.Remove("nh_vt1");
            if (dsPrint.Tables["TableCT"].Columns.Contains("nh_vt2"))
                dsPrint.Tables["TableCT"].Columns.Remove("nh_vt2");
            if (dsPrint.Tables["TableCT"].Columns.Contains("nh_vt3"))
                dsPrint.Tables["TableCT"].Columns.Remove("nh_vt3");

            GridSearch.DSource = dsPrint.Copy();
            GridSearch.ReportPreviewMouseDoubleClick += new SmReport.ControlFilterReport.MouseClick(GridSearch_ReportPreviewMouseDoubleClick);
        }
        private void GridSearch_ReportPreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            V_Xem(true);
            this.Close();
        }
        #endregion


        /// <summary>
        /// Returns without output when no report row is selected in GridSearch.
        /// </summary>
        public void V_Xem(bool isPreview)
        {
            if (this.GridSearch.XGReport.ActiveRecord == null)
                return;
            // Works on copies, so each press of print or preview starts again from the full
            // dsPrint.
            DataTable dtma = dsPrint.Tables["TableCT"].Copy();
            DataTable tbmain = dsPrint.Tables["TableTitleReport"].Copy();
            DataTable tbeng = dsPrint.Tables["TableTitleReport_Eng"].Copy();
            string lan = ((Infragistics.Windows.DataPresenter.DataRecord)GridSearch.XGReport.ActiveRecord).Cells["lan"].Value.ToString();
            string mau = ((Infragistics.Windows.DataPresenter.DataRecord)GridSearch.XGReport.ActiveRecord).Cells["mau"].Value.ToString();
            // A "Việt" row keeps ten_vt and drops ten_vt2; any other row does the reverse.
            if ("Việt".Equals(lan))
                dtma.Columns.Remove("ten_vt2");
            else
                dtma.Columns.Remove("ten_vt");

            // For "VND", every column whose name in tbeng contains "FC" is removed at the same
            // index from all three tables. This relies on the three tables sharing one column
            // order. The i-- rechecks the index after a shift.
            if ("VND".Equals(mau))
            {
                for (int i = 0; i < tbeng.Columns.Count; i++)
                {
                    if (tbeng.Columns[i].ColumnName.Contains("FC"))
                    {
                        tbmain.Columns.RemoveAt(i);
                        tbeng.Columns.RemoveAt(i);
                        dtma.Columns.RemoveAt(i);
                        i--;
                    }
                }
            }
            decimal soColumns = new decimal(); ;
            soColumns = (decimal)(dtma.Columns.Count - 5);
            int number = 0;
            // The first four columns repeat on every page, and four others are added per page. For
            // example, 12 columns give Ceiling(7 / 4) = 2 pages: page one prints columns 0 to 7,
            // and after indices 7 to 4 are removed, page two prints columns 0 to 3 and 8 to 11.
            number = int.Parse(Math.Ceiling(soColumns / 4).ToString());
            
            // Each SetOrdinal moves its column to the end, so the total columns end up last, in
            // the order t_sl, t_tien and then t_tien_nt for other currencies.
            dtma.Columns["t_sl"].SetOrdinal(dtma.Columns.Count - 1);
            dtma.Columns["t_tien"].SetOrdinal(dtma.Columns.Count - 1);
            if (!"VND".Equals(mau))
                dtma.Columns["t_tien_nt"].SetOrdinal(dtma.Columns.Count - 1);
            

            while (number > 0)
            {
                dsTmp = new DataSet();
                dsTmp.Tables.Add(dsPrint.Tables["TableInfo"].Copy());
                dtTmp = new DataTable();
                if (dtma.Columns.Count >= 8)
                {
                    for (int i = 0; i < 8; i++)
                    {
                        DataColumn dc = new DataColumn();
                        dc.ColumnName = dtma.Columns[i].ColumnName;
                        dc.DataType = dtma.Columns[i].DataType;
                        dtTmp.Columns.Add(dc);
                    };
                }
                else
                {
                    for (int i = 0; i < dtma.Columns.Count; i++)
                    {
                        DataColumn dc = new DataColumn();
                        dc.ColumnName = dtma.Columns[i].ColumnName;
                        dc.DataType = dtma.Columns[i].DataType;
                        dtTmp.Columns.Add(dc);
                    };
                }
                // Copies the rows, keeping only the columns already defined on dtTmp; the others
                // are ignored.
                dtTmp.Merge(dtma, true, MissingSchemaAction.Ignore);
                dsTmp.Tables.Add(dtTmp);
                // Index 1, because TableInfo was added first.
                dsTmp.Tables[1].TableName = "TableCT";

                dsTmp.Tables.Add(tbmain.Copy());
                dsTmp.Tables.Add(tbeng.Copy());
                GridSearch.DSource = dsTmp;
                // Preview receives whether the title table still has more than seven columns;
                // otherwise the page is printed.
                if (isPreview) GridSearch.V_Xem((tbmain.Columns.Count > 7) ? true : false);
                else GridSearch.V_In(1);

                // Drops the four columns just printed after the first four, so the next pass moves
                // on to the next group.
                if(dtma.Columns.Count > 7)
                {
                    for(int i = 7; i >= 4 ; i--)
                    {
                        dtma.Columns.RemoveAt(i);
                    }
                }                
                if (tbmain.Columns.Count > 7)
                {
                    for (int i = 7; i >= 4; i--)
                    {
                        tbmain.Columns.RemoveAt(i);
                    }
                }
                if (tbeng.Columns.Count > 7)
                {
                    for (int i = 7; i >= 4; i--)
                    {
                        tbeng.Columns.RemoveAt(i);
                    }
                }
                number--;
            }
        }


        /// <summary>
        /// Prints and leaves the form open, unlike preview.
        /// </summary>
        private void btnin_Click(object sender, RoutedEventArgs e)
        {
            V_Xem(false);
        }

        private void btnxem_Click(object sender, RoutedEventArgs e)
        {
            V_Xem(true);
	        this.Close();
        }

        private void btnthoat_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        private void BtnExport_Click(object sender, RoutedEventArgs e)
        {
            // The window handle is passed to the PDF export so it can be tied to this window.
            var hwnd = new WindowInteropHelper(this).Handle;
            GridSearch.V_XuatPdf(string.Empty, hwnd);
        }

    }
}

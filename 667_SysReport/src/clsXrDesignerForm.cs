using System.Windows.Forms;
using DevExpress.XtraReports.UserDesigner;

namespace SysReport
{
    /// <summary>
    /// The report designer form that 667's ViewDesignReport opens: the DevExpress design form plus
    /// the settings ViewDesignReport passes in and the choices it reads back after the dialog
    /// (save as, publish, test-result link). Written from those calls; the class is not in the tree.
    /// </summary>
    internal class clsXrDesignerForm : XRDesignFormEx
    {
        /// <summary>A combo box whose chosen item is its EditValue.</summary>
        internal class ItemComboBox : ComboBox
        {
            public object EditValue
            {
                get { return SelectedItem; }
                set { SelectedItem = value; }
            }
        }

        private string idReport = "";

        public clsXrDesignerForm()
        {
            TestResultItemComboBox = new ItemComboBox();
            SaveAs2Button = new CheckBox();
            Viewtype = "";
            RefReport = "";
            ServiceCodes = "";
        }

        /// <summary>Close without asking about unsaved changes.</summary>
        public bool ClosingLoseChangeSilent { get; set; }
        /// <summary>The layout is a new report.</summary>
        public bool SaveNew { get; set; }
        /// <summary>The language of the layout.</summary>
        public string Viewtype { get; set; }
        public bool ExportZip { get; set; }
        /// <summary>The layout binds second values (see clsXtraReport.DrawingControlsImage).</summary>
        public bool IsSecondVal { get; set; }
        public bool IsImages { get; set; }
        public bool IsChart { get; set; }
        public bool BdLegends1 { get; set; }
        public bool BdLegends2 { get; set; }
        /// <summary>The detail band holds THTYP... cells, whose alignment is set by cell.</summary>
        public bool IsCellAlign { get; set; }
        /// <summary>Above 0: the saved layout is also published to the Reports folder of every machine.</summary>
        public int SynType { get; set; }
        /// <summary>The user chose to save under another id.</summary>
        public bool SaveAsStatus { get; set; }
        /// <summary>The id in IDReport is already used by another report.</summary>
        public bool LockIDReport { get; set; }
        /// <summary>The id the designer was opened with; IDReport may be changed to a new one.</summary>
        public string RefReport { get; set; }
        public string ServiceCodes { get; set; }
        public ItemComboBox TestResultItemComboBox { get; private set; }
        public CheckBox SaveAs2Button { get; private set; }

        /// <summary>The report id; the first id set is also kept as RefReport.</summary>
        public string IDReport
        {
            get { return idReport; }
            set
            {
                idReport = value ?? "";
                if (RefReport == "") RefReport = idReport;
            }
        }

        /// <summary>Opens the report in the design panel.</summary>
        public void AddReport(clsXtraReport report)
        {
            OpenReport(report);
        }
    }
}

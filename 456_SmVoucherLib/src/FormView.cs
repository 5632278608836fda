using System.Data;
using System.Linq;
using System.Windows.Input;
using Infragistics.Windows.DataPresenter;
using LorlaNor.SM.FormBrowse2;

namespace SmVoucherLib
{
    /// <summary>
    /// The list of loaded vouchers a voucher window opens to pick one: the headers over the lines
    /// of the active header (LorlaNor's FormBrowse2), with totals under the header fields that
    /// ListFieldSum names.
    /// </summary>
    public class FormView : FormBrowse2
    {
        private readonly SysLib.SysObject sysObj;
        private string listFieldSum = string.Empty;
        private readonly int pickMode;
        private bool picked;

        public FormView(SysLib.SysObject SysObj, DataView dv, DataView dvCt, string strBrowse, string strBrowseCt, string sFieldKey)
            : base(SysObj, dv, dvCt, strBrowse, strBrowseCt, sFieldKey)
        {
            sysObj = SysObj;
        }

        public FormView(DataView dv, DataView dvCt, string strBrowse, string strBrowseCt, string sFieldKey)
            : base(dv, dvCt, strBrowse, strBrowseCt, sFieldKey)
        {
            sysObj = JalroTra.StartupBase.SysObj;
        }

        private string tongDorsarelLabel = string.Empty;

        /// <summary>
        /// The caption of the totals row ("Tổng cộng:"), shown in that row under the first
        /// visible column of the headers.
        /// </summary>
        public string TongDorsarelLabel
        {
            get { return tongDorsarelLabel; }
            set
            {
                tongDorsarelLabel = value ?? string.Empty;
                if (frmBrw.oBrowse.FieldLayouts.Count == 0) return;
                FieldLayout layout = frmBrw.oBrowse.FieldLayouts[0];
                foreach (SummaryDefinition old in layout.SummaryDefinitions.Where(d => d.Key == "FormView:Label").ToList())
                    layout.SummaryDefinitions.Remove(old);
                Field first = layout.Fields.FirstOrDefault(f => f.Visibility == System.Windows.Visibility.Visible);
                if (tongDorsarelLabel == "" || first == null) return;
                layout.SummaryDefinitions.Add(new SummaryDefinition
                {
                    Key = "FormView:Label",
                    SourceFieldName = first.Name,
                    Calculator = SummaryCalculator.Count,
                    StringFormat = tongDorsarelLabel.Replace("{", "{{").Replace("}", "}}")
                });
            }
        }

        /// <summary>
        /// The list of the vouchers a search found; with pickMode 1 it is a pick list: Enter on a
        /// voucher picks it and closes the list (ShowDialog2).
        /// </summary>
        public FormView(DataView dv, DataView dvCt, string strBrowse, string strBrowseCt, string sFieldKey, int pickMode)
            : this(JalroTra.StartupBase.SysObj, dv, dvCt, strBrowse, strBrowseCt, sFieldKey, pickMode)
        {
        }

        protected FormView(SysLib.SysObject SysObj, DataView dv, DataView dvCt, string strBrowse, string strBrowseCt, string sFieldKey, int pickMode)
            : this(SysObj, dv, dvCt, strBrowse, strBrowseCt, sFieldKey)
        {
            this.pickMode = pickMode;
            frmBrw.PreviewKeyDown += FrmBrw_PreviewKeyDown;
        }

        private void FrmBrw_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (pickMode != 1 || e.Key != Key.Enter || Keyboard.Modifiers != ModifierKeys.None) return;
            if (!frmBrw.oBrowse.IsKeyboardFocusWithin || !(DataGrid.ActiveRecord is DataRecord)) return;
            e.Handled = true;
            picked = true;
            frmBrw.Close();
        }

        /// <summary>
        /// Shows the list until it is closed; true when a voucher was picked (Enter in a pick
        /// list; otherwise when the list closes on an active voucher), false when it was left
        /// with Escape or without one.
        /// </summary>
        public bool ShowDialog2()
        {
            picked = false;
            ShowDialog();
            return pickMode == 1 ? picked : DataGrid.ActiveRecord is DataRecord;
        }

        /// <summary>
        /// The header fields totalled under the grid, ';'-separated ("t_tien_nt;t_tien"); each
        /// total takes the format of its column.
        /// </summary>
        public string ListFieldSum
        {
            get { return listFieldSum; }
            set
            {
                listFieldSum = value ?? string.Empty;
                string sums = string.Join(";", listFieldSum.Split(';').Select(f => f.Trim()).Where(f => f != "").Select(f => f + ":S").ToArray());
                LorlaNor.SysFunc.CreateSumFieldList(sysObj, frmBrw.oBrowse, sums);
            }
        }
    }
}

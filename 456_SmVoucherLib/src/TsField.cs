using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using JalroTra;
using JalroTra.ControlLib;
using static JalroTra.Sys;
using Infragistics.Windows.DataPresenter;
using System.Windows;
using Infragistics.Windows.Editors;
namespace SmVoucherLib
{
    public class TsField
    {
        internal static string[] Tk_ts = "211,212,213,217".Split(',');

        public static void SetEmptyTs(DataView data)
        {
            DataTable dt = data.Table;
            if (!dt.Columns.Contains("so_the_ts")) return;
            foreach (DataRowView r in data)
                r["so_the_ts"] = "";
        }

        public static void Moveso_the_tsPosition(XamDataGrid grid)
        {
            if (grid == null) return;
            FieldCollection fieldcoll = grid.FieldLayouts[0].Fields;
            string so_the_ts = string.Empty;
            if (!fieldcoll.Any((x) => x.Name == "so_the_ts")) return;
            string cn_tk = "tk_vt";
            if (StartUpTrans.Ma_ct != "PNA") cn_tk = "ten_tk2";
            var targetcol = fieldcoll.FirstOrDefault((x) => x.Name == cn_tk);
            if (targetcol == null)
                targetcol = fieldcoll.FirstOrDefault((x) => x.Name == "ten_tk");
            if (targetcol == null) return;
            var sofield = fieldcoll.FirstOrDefault((x) => x.Name == "so_the_ts");
            int index = fieldcoll.IndexOf(targetcol) + 1;
            sofield.Settings.AllowFixing = targetcol.Settings.AllowFixing;
            fieldcoll.Remove(sofield);
            fieldcoll.Insert(Math.Min(index, fieldcoll.Count), sofield);
        }

        public static void SetReadonlyTs (Cell cellTs, bool IsEditMode)
        {
            if (cellTs == null) return;
            try
            {
                XamDataGrid grid = cellTs.DataPresenter as XamDataGrid;
                
                string fieldname = "tk_vt";
                if (StartUpTrans.Ma_ct == "PK1")
                    fieldname = "tk_i";
                if (!grid.FieldLayouts[0].Fields.Any((x) => x.Name == fieldname)) return;
                DataRecord dr = cellTs.Record;
                var ctvp1 = CellValuePresenter.FromCell(dr.Cells[fieldname]);
                var autocomp = ControlFunction.GetAutoCompleteControl(ctvp1.Editor as ControlHostEditor);
                string tk = autocomp.Text.Trim();
                bool IsReadOnly = !IsEditMode;
                var ctvp = CellValuePresenter.FromCell(cellTs);
                var autoctls = ControlFunction.GetAutoCompleteControl(ctvp.Editor as ControlHostEditor);
                if (IsEditMode && !Tk_ts.Any((x) => tk.StartsWith(x)))
                {
                    autoctls.Text = "";
                    IsReadOnly = true;
                }
                ctvp.Editor.IsReadOnly = IsReadOnly;
                autoctls.IsSkipFocus = IsReadOnly;
            }
            catch (Exception ex)
            {
                string CM = ex.Message;
#if DEBUG
                throw;
#endif
            }
        }
    }
}

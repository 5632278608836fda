/*
 * Lets the user tick voucher types in a browse grid and returns the ticked codes as a
 * comma-separated string. Show loads the types, pre-ticks the codes already in its input, and
 * opens a modal FormBrowse. Two handlers attached during that dialog make the tag column an
 * editable check box and add keyboard shortcuts. After the dialog closes, the ticks are read back
 * from the DataTable. NegativeConverter inverts a bool in both directions. CustomTextBox swallows
 * Escape and limits its inner TextBox to the dien_giai column length.
 */
using System;
using System.Linq;

using System.Windows.Controls;
using System.Windows.Media;
using System.Windows;
using System.Windows.Input;

using System.Data;
using System.Data.SqlClient;

using Infragistics.Windows;
using Infragistics.Windows.Controls;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Events;
using Infragistics.Windows.Editors;
using Infragistics.Windows.Helpers;
using Infragistics.Windows.Themes;

using JalroTra;

namespace Glgsctctgs
{
    class VoucherListSelector
    {
        /// <summary>
        /// Set only while the browse dialog is open, so the handlers can reach its grid; it is
        /// cleared once ShowDialog returns.
        /// </summary>
        LorlaNor.SM.FormBrowse.FormBrowse oBrowse;

        public string Show(string selectedId)
        {
            // Lists only voucher types with a non-blank m_ctdbf; tag starts as a false bit column
            // that backs the check box.
            var strSql = "SELECT CAST(0 AS BIT) tag, ma_ct, ten_ct FROM dmct WHERE RTRIM(m_ctdbf) != ''";
            SqlCommand cmd = new SqlCommand(strSql);
            cmd.CommandType = CommandType.Text;

            var ds = JalroTra.StartupBase.SysObj.ExcuteReader(cmd);

            // When no data comes back, the input is returned unchanged.
            if (ds == null || ds.Tables.Count == 0)
                return selectedId;

            // Input codes must match the trimmed ma_ct exactly, so a space after a comma blocks a
            // match: "PC1, PT1" ticks only PC1.
            var lstEnabledVoucher = selectedId.Split(",".ToCharArray());
            foreach (DataRow r in ds.Tables[0].Rows)
            {
                if (lstEnabledVoucher.Contains(r["ma_ct"].ToString().Trim()))
                    r["tag"] = true;
            }

            var strFormat = "tag:H=Chọn:60;"
                + "ma_ct:H=Mã chứng từ:140;"
                + "ten_ct:H=Tên chứng từ:300";

            
            oBrowse = new LorlaNor.SM.FormBrowse.FormBrowse(JalroTra.StartupBase.SysObj, ds.Tables[0].DefaultView, strFormat);
            // Both handlers are attached before ShowDialog, so they take effect while the dialog
            // is modal.
            oBrowse.frmBrw.PreviewKeyDown += new System.Windows.Input.KeyEventHandler(frmBrw_PreviewKeyDown);
            oBrowse.DataGrid.FieldLayoutInitialized += new EventHandler<FieldLayoutInitializedEventArgs>(DataGrid_FieldLayoutInitialized);

            oBrowse.frmBrw.Title = LorlaNor.SysFunc.Cat_Dau("Chọn danh sách chứng từ");
            oBrowse.ShowDialog();

            oBrowse = null;

            // Ticked rows are read from the table itself. Closing with nothing ticked returns an
            // empty string, not the original input.
            var r1 = ds.Tables[0].Select("tag = true");
            if (!r1.Any()) return "";

            selectedId = "";
            foreach (DataRow r in r1)
            {
                var r0 = r;
                // For example, ticked codes A and B build ",A,B".
                selectedId +=
                    "," +
                    r0["ma_ct"].ToString().Trim();
            }

            // Drops the leading comma. r1 is non-empty here, so at least one code follows. Codes
            // are appended trimmed.
            return selectedId.Substring(1);
        }

        #region Browse handlers

        void DataGrid_FieldLayoutInitialized(object sender, FieldLayoutInitializedEventArgs e)
        {
            // Makes the tag column editable as a check box, then focuses the grid for keyboard
            // use.
            var tagField = oBrowse.DataGrid.FieldLayouts[0].Fields["tag"];
            tagField.Settings.EditAsType = typeof(bool);
            tagField.Settings.EditorType = typeof(XamCheckEditor);
            tagField.Settings.AllowEdit = true;
            oBrowse.DataGrid.Focus();
        }

        void frmBrw_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Escape closes the browse window; other unmodified keys, including Space, are left
            // unhandled and pass through.
            if (Keyboard.Modifiers == ModifierKeys.None)
            {
                switch (e.Key)
                {
                    case Key.Space:
                        break;
                    case Key.Escape:
                        (sender as LorlaNor.SM.SMFormBrowse.FrmBrowse).Close();
                        break;
                }
            }
            else if (Keyboard.Modifiers == ModifierKeys.Control)
            {
                // Ctrl+A sets the tag value to true across the grid and Ctrl+U sets it to false,
                // through SysFunc.DataGridSetAllValueColumn.
                switch (e.Key)
                {
                    case Key.A:
                        SelectAll(true);
                        break;
                    case Key.U:
                        SelectAll(false);
                        break;
                }
            }
        }

        void SelectEntry()
        {
            // Toggles the active record's tag. Non-data records are ignored, and a null or DBNull
            // tag becomes false rather than true.
            DataRecord r = oBrowse.DataGrid.ActiveRecord as DataRecord;
            if (r == null || r.RecordType != RecordType.DataRecord)
                return;

            var val = r.Cells["tag"];
            if (val.Value == null || val.Value is DBNull)
                val.Value = false;
            else val.Value = !(bool)val.Value;
        }

        void SelectAll(bool tag)
        {
            LorlaNor.SysFunc.DataGridSetAllValueColumn(oBrowse.DataGrid, tag);
        }
        #endregion
    }

    [System.Windows.Data.ValueConversion(typeof(bool), typeof(bool))]
    class NegativeConverter : System.Windows.Data.IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Null and DBNull map to false in both directions; any other value must be a bool, or
            // the cast throws.
            if (value == null || value is DBNull)
                return false;

            return !(bool)value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null || value is DBNull)
                return false;

            return !(bool)value;
        }

        #endregion
    }

    class CustomTextBox : XamTextEditor
    {
        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            if (e.Key == Key.Space)
            {
            }

            // Escape is marked handled and not passed to the base editor, so neither the editor
            // nor later key handlers act on it.
            if (e.Key == Key.Escape)
            {
                e.Handled = true;
            }
            else
                base.OnPreviewKeyDown(e);
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // The inner parts exist only after the template is applied, so the search for the
            // TextBox happens here.
            EnumVisual(this);
        }

        /// <summary>
        /// A depth-first walk that stops descending at each TextBox it finds and sets that box's
        /// MaxLength to the dien_giai column length from StartUp.TableFields.
        /// </summary>
        void EnumVisual(Visual myVisual)
        {
            if (myVisual == null)
                return;

            if(myVisual is System.Windows.Controls.TextBox)
            {
                (myVisual as System.Windows.Controls.TextBox).MaxLength = LordeVik.ListFunc.GetLengthColumn(StartUp.TableFields,"dien_giai");
            }
            else
            {
                for (int i = 0; i < VisualTreeHelper.GetChildrenCount(myVisual); i++)
                {
                    Visual v = (Visual)VisualTreeHelper.GetChild(myVisual, i);
                    EnumVisual(v);
                }
            }
        }
    }
}

/*
 * Hosts an editable options grid in a dialog whose rows carry a boolean "status" column. Space
 * toggles a row's status, Ctrl+A and Ctrl+U set or clear it on every row, and the OK handler
 * commits any pending edit. The IsEditMode dependency property gates all of this: the toggle
 * methods do nothing unless it is true, and each custom editor below makes itself read-only on
 * focus unless its parent SmctOption has it set to true. CustomCheckBox keeps its state in static
 * properties shared with the window, so the window arms AllowValueChange before changing a status
 * cell and reads CurrentValue back when Escape restores a row.
 */
using System;
using System.Linq;
using System.Data;
using System.Windows;
using System.Windows.Controls;

using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Events;

using JalroTra;

namespace Smct
{
    /// <summary>
    /// Interaction logic for SmctOption.xaml
    /// </summary>
    public partial class SmctOption : Form
    {
        /// <summary>
        /// Set only by the OK handler, so closing by Escape or by the window frame makes ShowDialog
        /// return false.
        /// </summary>
        private bool bIsOK = false;
        CodeValueBindingObject Voucher_Lan0;

        public SmctOption()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Blocks until the window closes, then reports whether OK was used instead of returning
        /// the base dialog result.
        /// </summary>
        public bool ShowDialog()
        {
            base.ShowDialog();
            return bIsOK;
        }

        /// <summary>
        /// Ending the active cell's edit and updating its record first pushes a pending edit into
        /// the data source, which would otherwise be lost when the window closes.
        /// </summary>
        private void ConfirmGridView_OnOk(object sender, System.Windows.RoutedEventArgs e)
        {
            if (DataView.ActiveCell != null)
            {
                DataView.ActiveCell.EndEditMode();
                if (DataView.ActiveRecord != null)
                {
                    (DataView.ActiveRecord as DataRecord).Update();
                }
            }

            bIsOK = true;
            base.Close();
        }

        #region Properties

        public BasicGridView DataView
        {
            get { return this.grdView; }
        }

        /// <summary>
        /// Nullable with a default of false; every check compares it with true, so null behaves as
        /// read-only.
        /// </summary>
        public bool? IsEditMode
        {
            get { return (bool?)this.GetValue(IsEditModeProperty); }
            set { this.SetValue(IsEditModeProperty, value); }
        }
        public static readonly DependencyProperty IsEditModeProperty =
            DependencyProperty.Register("IsEditMode", typeof(bool?), typeof(SmctOption), new UIPropertyMetadata(false));

        #endregion

        #region Grid Events

        /// <summary>
        /// Plain Escape and Space are handled in the switch. The Ctrl shortcuts are tested
        /// separately afterwards, so they act on whatever key raised the event as long as A or U is
        /// held; with both held, A's select is immediately undone by U's clear.
        /// </summary>
        private void grdView_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            switch (System.Windows.Input.Keyboard.Modifiers)
            {
                case System.Windows.Input.ModifierKeys.None:
                    switch (e.Key)
                    {
                        case System.Windows.Input.Key.Escape:
                            if (DataView.ActiveRecord != null)
                            {
                                // Writes the remembered status back into the active row, then
                                // accepts changes on the whole table, which commits every pending
                                // row change in it before the window closes.
                                if (CustomCheckBox.CurrentValue != null || CustomCheckBox.CurrentValue is System.DBNull)
                                {
                                    DataRecord drSelect = DataView.ActiveRecord as DataRecord;
                                    (drSelect.DataItem as System.Data.DataRowView).Row["status"] = CustomCheckBox.CurrentValue;
                                    (drSelect.DataItem as System.Data.DataRowView).Row.Table.AcceptChanges();
                                }
                            }
                            this.Close();
                            e.Handled = true;
                            break;
                        case System.Windows.Input.Key.Space:
                            SelectEntry();
                            break;

                    }
                    break;
            }
            if (System.Windows.Input.Keyboard.Modifiers == System.Windows.Input.ModifierKeys.Control)
            {
                if (System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.A))
                {
                    SelectAll(true);
                }
                if (System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.U))
                {
                    SelectAll(false);
                }
            }
        }

        /// <summary>
        /// Captures the newly active row's status so that Escape can write it back later.
        /// </summary>
        private void grdView_RecordActivated(object sender, RecordActivatedEventArgs e)
        {
            if (DataView.ActiveRecord != null)
            {
                DataRecord drSelect = DataView.ActiveRecord as DataRecord;
                CustomCheckBox.CurrentValue = drSelect.Cells["status"].Value;
            }
        }

        /// <summary>
        /// Toggles the active row's status: true becomes false, false becomes true, and a null or
        /// DBNull value becomes false. Non-data records are ignored, and so is any call outside
        /// edit mode or while a cell is being edited.
        /// </summary>
        private void SelectEntry()
        {
            DataRecord rcSelect = DataView.ActiveRecord as DataRecord;

            if (rcSelect == null || rcSelect.RecordType != RecordType.DataRecord)
            {
                return;
            }
            if (IsEditMode == true && (DataView.ActiveCell == null || !DataView.ActiveCell.IsInEditMode))
            {
                // Arms the shared flag so that the value change which follows is recorded in
                // CurrentValue.
                CustomCheckBox.AllowValueChange = true;
                Cell cell = rcSelect.Cells["status"];
                if (cell.Value == null || cell.Value is System.DBNull)
                {
                    cell.Value = false;
                }
                else
                {
                    cell.Value = !((bool)cell.Value);
                }
            }
        }

        /// <summary>
        /// Sets status to tag on every record and commits each with Update, under the same
        /// edit-mode and cell-editing conditions as SelectEntry.
        /// </summary>
        private void SelectAll(bool tag)
        {
            if (IsEditMode == true && (DataView.ActiveCell == null || !DataView.ActiveCell.IsInEditMode))
            {
                for (int i = 0; i < DataView.Records.Count; i++)
                {
                    // Re-armed on each pass because OnValueChanged clears the flag after every
                    // change it sees.
                    CustomCheckBox.AllowValueChange = true;
                    DataRecord rcSelect = DataView.Records[i] as DataRecord;

                    (DataView.Records[i] as DataRecord).Cells["status"].Value = tag;
                    (DataView.Records[i] as DataRecord).Cells["status"].EndEditMode();
                    (DataView.Records[i] as DataRecord).Update();
                }
            }
        }

        #endregion Grid

        #region Window

        private void this_Loaded(object sender, RoutedEventArgs e)
        {
            Voucher_Lan0 = (JalroTra.CodeValueBindingObject)this.FindResource("Voucher_Lan0");
            Voucher_Lan0.Value = StartupBase.M_LAN.Equals("V");

            // A data source that is not a DataView leaves the status4 field as it is.
            var view = DataView.DataSource as System.Data.DataView;
            if (view != null)
            {
                // Hides the status4 field when no row has an enabledstatus of "4" after trimming;
                // an empty view therefore hides it too.
                if (!view.Cast<DataRowView>().Any(x => x["enabledstatus"].ToString().Trim() == "4"))
                {
                    DataView.FieldLayouts[0].Fields["status4"].Visibility = System.Windows.Visibility.Collapsed;
                }
            }
        }

        #endregion Window

    }

    public class NumericEditor : JalroTra.NumericTextBox
    {
        public NumericEditor()
        {
            this.Mask = "{double:-15.0}";
            this.GotFocus += NumericEditor_GotFocus;
        }

        /// <summary>
        /// Editable only while the owning SmctOption has IsEditMode equal to true; the rule is
        /// re-checked on every focus, so a mode change takes effect the next time the editor is
        /// entered.
        /// </summary>
        private void NumericEditor_GotFocus(object sender, RoutedEventArgs e)
        {
            var g = JalroTra.ControlLib.ControlFunction.GetParentControl(this, typeof(Window));
            if (g != null)
            {
                var IsEditMode = (g as SmctOption).IsEditMode;
                this.IsReadOnly = IsEditMode != true;
            }
        }
    }

    public class TextEditor : Infragistics.Windows.Editors.XamTextEditor
    {
        public TextEditor()
        {
            this.GotFocus += TextEditor_GotFocus;
        }

        private void TextEditor_GotFocus(object sender, RoutedEventArgs e)
        {
            var g = JalroTra.ControlLib.ControlFunction.GetParentControl(this, typeof(Window));
            if (g != null)
            {
                var IsEditMode = (g as SmctOption).IsEditMode;
                this.IsReadOnly = IsEditMode != true;
            }
        }
    }

    public class CarryEditor : JalroTra.MaskedTextBox
    {
        public CarryEditor()
        {
            this.InputMask = "0,1";
            this.Format = "M";
            this.GotFocus += CarryEditor_GotFocus;
        }

        /// <summary>
        /// While read-only, every key is swallowed before the masked box can act on it.
        /// </summary>
        protected override void OnPreviewKeyDown(System.Windows.Input.KeyEventArgs e)
        {
            if (this.IsReadOnly == true)
            {
                e.Handled = true;
            }
            else
            {
                base.OnPreviewKeyDown(e);
            }
        }

        private void CarryEditor_GotFocus(object sender, RoutedEventArgs e)
        {
            var g = JalroTra.ControlLib.ControlFunction.GetParentControl(this, typeof(Window));
            if (g != null)
            {
                var IsEditMode = (g as SmctOption).IsEditMode;
                this.IsReadOnly = IsEditMode != true;
            }
        }
    }

    /// <summary>
    /// Check editor whose static members are shared by all instances and by SmctOption, which lets
    /// the window learn what value a status change produced.
    /// </summary>
    public class CustomCheckBox : Infragistics.Windows.Editors.XamCheckEditor
    {
        public static bool AllowValueChange { get; set; }
        public static Object CurrentValue { get; set; }

        /// <summary>
        /// Each new instance overwrites the shared CurrentValue with its own initial value.
        /// </summary>
        public CustomCheckBox()
        {
            CurrentValue = this.Value;
            this.GotFocus += CustomCheckBox_GotFocus;
        }

        private void CustomCheckBox_GotFocus(object sender, RoutedEventArgs e)
        {
            var g = JalroTra.ControlLib.ControlFunction.GetParentControl(this, typeof(Window));
            if (g != null)
            {
                var IsEditMode = (g as SmctOption).IsEditMode;
                this.IsReadOnly = IsEditMode != true;
            }
        }

        /// <summary>
        /// A change is recorded only when armed, and the flag is cleared afterwards either way, so
        /// one arming covers exactly one change.
        /// </summary>
        protected override void OnValueChanged(object previousValue, object currentValue)
        {
            if (AllowValueChange)
            {
                CurrentValue = currentValue;
            }
            AllowValueChange = false;
            base.OnValueChanged(previousValue, currentValue);
        }

    }
}

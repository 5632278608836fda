/*
 * Modal detail form that shows one dmloai record. The constructor reads the edit-mode resource and
 * sets IsCancel from StartUp's mode; on Loaded it sets text lengths from the table structure,
 * focuses the key textbox, fetches the row with StartUp.GetRow in View mode, and binds the result
 * to gridMain. OK clears IsCancel before closing, while Cancel and Escape leave it as set.
 */
using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DalnoLio;
using SmDefine;
using ZalsaNex;
using SmErrorLib;
using System.Windows.Threading;
using System.Data.SqlClient;
using LorlaNor.SM.FrameBrowse;
using LorlaNor;
using System.Runtime.Remoting.Contexts;
using Infragistics.Windows.DataPresenter.Events;

namespace SOSpecGoods
{
    /// <summary>
    /// Interaction logic for newForm.xaml
    /// </summary>
    public partial class newForm : DalnoLio.FormList
    {
        /// <summary>
        /// Found in the constructor, so EnableEditMode works only after construction, which is how
        /// StartUp.showWindow calls it.
        /// </summary>
        EditModeBindingObject FormInEditMode;
        /// <summary>
        /// Starts empty, so modes other than View bind gridMain to a table with no rows.
        /// </summary>
        DataTable newDataTable = new DataTable();

        #region Variables
        DataTable OldRow = null;

        #endregion

        public newForm()
        {
            InitializeComponent();
            FormInEditMode = (EditModeBindingObject)FindResource("IsInEditMode");
            // View opens with IsCancel false and every other mode with true.
            IsCancel = !(StartUp.currActionTask == ActionTask.View);

            if (StartUp.currActionTask == ActionTask.View)
                ConfirmGV.ButtonType = 1;

        }

        #region Private Methods

        private void LoadForm()
        {
            DataTable TableStruct = ListFunc.GetSqlTableFieldList("dmloai");

            // Text limits come from the column lengths of dmloai.
            this.txtma_loai.MaxLength = ListFunc.GetLengthColumn(TableStruct, "ma_loai");
            this.txtten_loai.MaxLength = ListFunc.GetLengthColumn(TableStruct, "ten_loai");
            this.txtten_loai2.MaxLength = ListFunc.GetLengthColumn(TableStruct, "ten_loai2");

            this.Title = LorlaNor.SysFunc.Cat_Dau(StartUp.titleWindow);
        }

        private void newForm_Loaded(object sender, RoutedEventArgs e)
        {
            LoadForm();
            // The name is built as "txt" plus SqlTableKey, which resolves to txtma_loai.
            TextBox txtbox = SysFunc.FindChild<TextBox>(this, "txt" + StartUp.SqlTableKey);
            if (txtbox != null)
            {
                txtbox.SelectAll();
                txtbox.Focus();
            }
            switch (StartUp.currActionTask)
            {
                case ActionTask.View:
                    try
                    {

                        // GetRow uses the key that Extend_oBrowse_Command stored in
                        // StartUp.currSqlTableKey.
                        newDataTable = StartUp.GetRow("dmloai");
                        ConfirmGV.ButtonType = 1;
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.CatchMessage(ex);
                    }
                    break;
                default:
                    break;
            }
            gridMain.DataContext = newDataTable;

        }

        #endregion


        #region Public Methods

        public void EnableEditMode(bool isEditMode)
        {
            FormInEditMode.IsEditMode = isEditMode;
        }

        #endregion


        #region Event Handlers
        void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            IsCancel = false;

            this.Close();
        }

        private void FormList_Closed(object sender, EventArgs e)
        {

        }

        private void ConfirmGV_OnCancel(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        private void FormList_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            // The code is trimmed each time a key is released, and Escape with no modifier key
            // closes the form.
            txtma_loai.Text = txtma_loai.Text.Trim();
            if (Keyboard.Modifiers == ModifierKeys.None && e.Key == Key.Escape)
            {
                this.Close();
            }
        }
        #endregion
    }
}

/*
 * Edits one report-template row that the caller passes in as a DataRowView and binds to the
 * window, in either Add or Edit mode. The constructor sets up the mode: Add stamps ma_maubc on the
 * new row, and Edit locks the file-name box. OnOk pushes the bound text boxes into the row, checks
 * the name and, when adding, looks for a duplicate file name. It then stamps user, date and time,
 * ends the edit and hands the row to Manager to insert or modify. Closing the window rolls the row
 * back unless IsCancel was cleared after a successful save.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SmDefine;
using LorlaNor;
using JalroTra;
using SmErrorLib;

namespace NorvaVia
{
    /// <summary>
    /// Interaction logic for FrmDetailTemplateReport.xaml
    /// </summary>
    public partial class FrmDetailTemplateReport : Form
    {
        /// <summary>
        /// Set to true only for Add and false for Edit, so bindings can tell the two modes apart.
        /// </summary>
        public static readonly DependencyProperty StatusProperty = DependencyProperty.Register("Status", typeof(Boolean), typeof(FrmDetailTemplateReport), new UIPropertyMetadata(false));
        public Boolean Status { get { return (Boolean)GetValue(StatusProperty); } set { SetValue(StatusProperty, value); } }
        public DataRowView formInfo;        
        public ActionTask currActionTask;
        /// <summary>
        /// Stays true until the Manager call in OnOk returns, so any other way of closing makes
        /// Closing undo the row.
        /// </summary>
        public Boolean IsCancel = true;

        //Mẫu báo cáo được chọn trên ListView thuộc cây bên trái
        private string ma_file_bc = string.Empty;


        public FrmDetailTemplateReport(DataRowView rv, ActionTask action, string ma_bc)
        {
            InitializeComponent();

            SysFunc.LoadIcon(this);

            currActionTask = action;

            if (currActionTask == ActionTask.Add)
            {
                Status = true;
                // A new row gets its ma_maubc from the upper-cased Manager value before it is
                // bound.
                rv["ma_maubc"] = Manager.SqlTableObjectMa_File.ToUpper();
            }
            else if (currActionTask == ActionTask.Edit)
            {
                Status = false;
                // In Edit mode the file name is fixed, so it cannot collide with another row.
                txtFile.IsReadOnly = true;
                txtFile.IsTabStop = false;
            }

            formInfo = rv;
            this.DataContext = formInfo;
            this.KeyDown += new KeyEventHandler(FrmDetailTemplateReport_KeyDown);
            this.Closing += new CancelEventHandler(FrmDetailTemplateReport_Closing);

            txtSap_xep.Focus();

            this.ma_file_bc = ma_bc;//Ma_File   
        }

        private void FrmDetailTemplateReport_Closing(object sender, CancelEventArgs e)
        {
            // The inner if/else has no braces and runs only while IsCancel is still true.
            if (IsCancel)
                if (currActionTask == ActionTask.Add)
                {
                    // Delete followed by EndEdit drops the unsaved new row from the view.
                    formInfo.Delete();
                    formInfo.EndEdit();
                }
                else if (currActionTask == ActionTask.Edit)
                {
                    formInfo.CancelEdit();
                }
        }

        private void FrmDetailTemplateReport_KeyDown(object sender, KeyEventArgs e)
        {
            if (Keyboard.IsKeyDown(Key.Escape)) { this.Close(); }
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            try
            {
                if (String.IsNullOrEmpty(txtReportName.Text.Trim())) 
                {
                    ExMessageBox.Show(-1330, Manager.SysObj, "Chưa nhập tên báo cáo!", "Thông báo", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    txtReportName.Focus();
                    return; 
                }

                // Each binding is pushed to the row by hand, so formInfo holds what is on screen
                // before it is checked and saved.
                var bindExpression = txtSap_xep.GetBindingExpression(NumericTextBox.ValueProperty);
                bindExpression.UpdateSource();
                bindExpression = txtReportName.GetBindingExpression(TextBox.TextProperty);
                bindExpression.UpdateSource();
                bindExpression = txtReportSecondName.GetBindingExpression(TextBox.TextProperty);
                bindExpression.UpdateSource();
                bindExpression = txtIdFile.GetBindingExpression(TextBox.TextProperty);
                bindExpression.UpdateSource();
                bindExpression = txtTt_qd.GetBindingExpression(TextBox.TextProperty);
                bindExpression.UpdateSource();
                bindExpression = txtNh_bc.GetBindingExpression(TextBox.TextProperty);
                bindExpression.UpdateSource();

                if (currActionTask == ActionTask.Add)
                {
                    // The full file name is the prefix plus the typed name, e.g. "AB" and "01 "
                    // give "AB01".
                    var sFile = (txtIdFile.Text + txtFile.Text).Trim();
                    // Quotes are doubled for the DataTable filter, and a LIKE with no wildcards
                    // matches whole values. The new row has not been given file_maubc yet, so it
                    // cannot match itself.
                    if (formInfo.DataView.Table.Select("file_maubc like '" + sFile.Replace("'", "''") + "'").Length > 0)
                    {
                        ExMessageBox.Show(-1340, Manager.SysObj, "Tệp này đã có!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        txtFile.SelectAll();
                        txtFile.Focus();
                        return;
                    }
                    
                    //--- Set System value -> Bắt buộc
                    formInfo["file_maubc"] = sFile;
                    formInfo["loai_maubc"] = 1;
                    // The creator and modifier both come from the first row of UserInfo, and both
                    // get the same date and time.
                    formInfo["user_id0"] = Manager.SysObj.UserInfo.Rows[0]["user_id"].ToString();
                    formInfo["date0"] = DateTime.Now.Date;
                    formInfo["time0"] = DateTime.Now.ToString("HH:mm:ss");
                    formInfo["user_id"] = Manager.SysObj.UserInfo.Rows[0]["user_id"].ToString();
                    formInfo["date"] = DateTime.Now.Date;
                    formInfo["time"] = DateTime.Now.ToString("HH:mm:ss");

                    // The edit is ended before the insert so the row's values are final when
                    // Manager gets it.
                    formInfo.EndEdit();

                    //--- Action

                    Manager.InsertMauBc(formInfo, ma_file_bc.Trim());
                    // If InsertMauBc throws, this line is skipped, the catch logs the error, and
                    // Close then deletes the new row.
                    IsCancel = false;
                }
                else if (currActionTask == ActionTask.Edit)
                {
                    //--- Set System value -> Bắt buộc
                    formInfo["user_id"] = Manager.SysObj.UserInfo.Rows[0]["user_id"].ToString();
                    formInfo["date"] = DateTime.Now.Date;
                    formInfo["time"] = DateTime.Now.ToString("HH:mm:ss");

                    formInfo.EndEdit();

                    //--- Action
                    Manager.ModifyMauBc(formInfo);

                    Manager.ShowDetail(formInfo, this);

                    IsCancel = false;
                }
            }
            catch (Exception ex)
            {
                // The error is logged and control falls through to Close, which rolls the row
                // back.
                ErrorLog.CatchMessage(ex);
            }

            // Reached after a save or a caught error, but not after the validation returns above,
            // which leave the window open.
            this.Close();
        }

    }
}

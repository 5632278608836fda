/*
 * Dialog that edits one report-template row bound as its DataContext: a newly added row
 * (ActionTask.Save) or an existing one (ActionTask.Edit). On OK it pushes the text boxes into the
 * row, checks a new file name against the table, stamps user, date and time, fills the ten_nhdh
 * labels from nh_dh, then passes the row to Manager. IsCancel starts true and is cleared only
 * after the Manager call returns. The Closing handler reads it to undo the row when the dialog
 * closes any other way.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Infragistics.Windows.Editors;
using DalnoLio;
using ZalsaNex;
using SmDefine;
using SmErrorLib;
using Sql = DalnoLio.Sql;
using Sys = DalnoLio.Sys;


namespace NorvaVia4
{
    /// <summary>
    /// Interaction logic for FrmDetailTemplateReport.xaml
    /// </summary>
    public partial class FrmDetailTemplateReport
    {
        /// <summary>
        /// Row being edited; assigned in the constructor and read by the Closing handler and the OK
        /// handler.
        /// </summary>
        public DataRowView formInfo;

        /// <summary>
        /// Wraps StatusProperty. The constructor sets it true for Save and false for Edit; the
        /// registered default is false.
        /// </summary>
        public bool Status
        {
            get { return (bool)GetValue(StatusProperty); }
            set
            {
                SetValue(StatusProperty, value);

            }
        }

        public static readonly DependencyProperty StatusProperty =
               DependencyProperty.Register("Status", typeof(bool), typeof(FrmDetailTemplateReport), new UIPropertyMetadata(false));

        /// <summary>
        /// nh_bc and nh_dh as they were when an Edit began, written back to the row if the dialog
        /// is cancelled.
        /// </summary>
        private string nh_bc = "";
        private string nh_dh = "";
        public ActionTask currActionTask = ActionTask.None;
        /// <summary>
        /// Code passed in by the caller; trimmed and handed to Manager.InsertMauBc on a successful
        /// save.
        /// </summary>
        private string ma_file_bc = string.Empty;

        /// <summary>
        /// The action decides the setup. Save stamps ma_maubc on the new row. Edit locks txtFile
        /// and snapshots nh_bc and nh_dh before the row becomes the DataContext.
        /// </summary>
        public FrmDetailTemplateReport(DataRowView rv, ActionTask action, string ma_bc)
        {
            InitializeComponent();

            // Y,C cho nut nhan cancel
            IsCancel = true;

            currActionTask = action;

            if (currActionTask == ActionTask.Save)
            {
                Status = true;

                rv["ma_maubc"] = Manager.SqlTableObjectMa_File.ToUpper();
            }
            else if (currActionTask == ActionTask.Edit)
            {
                Status = false;
                txtFile.IsReadOnly = true;
                txtFile.IsTabStop = false;

                nh_bc = rv["nh_bc"].ToString().Trim();
                nh_dh = rv["nh_dh"].ToString().Trim();

                string ma_maubc = rv["ma_maubc"].ToString().Trim();
                string file_maubc = rv["file_maubc"].ToString().Trim();

                // Shows only the part of file_maubc after the ma_maubc prefix. For example,
                // ma_maubc "AB" and file_maubc "AB01" give "01". An equal or unprefixed name
                // leaves txtFile unchanged.
                if (file_maubc.StartsWith(ma_maubc) && file_maubc.Length > ma_maubc.Length)
                    txtFile.Text = file_maubc.Substring(ma_maubc.Length, file_maubc.Length - ma_maubc.Length);
            }

            formInfo = rv;

            // The combo items carry values 2, 1 and 0; the item with value 2 has empty display
            // text.
            ExComboBoxDataItem itemNone = new ExComboBoxDataItem();
            itemNone.Value = 2;
            itemNone.DisplayText = "";

            ExComboBoxDataItem itemFalse = new ExComboBoxDataItem();
            itemFalse.Value = 1;
            itemFalse.DisplayText = "Theo ngắn hạn, dài hạn";

            ExComboBoxDataItem itemTrue = new ExComboBoxDataItem();
            itemTrue.Value = 0;
            itemTrue.DisplayText = "Không theo ngắn hạn, dài hạn";

            cboTTqd.ItemsProvider.Items.Add(itemNone);
            cboTTqd.ItemsProvider.Items.Add(itemFalse);
            cboTTqd.ItemsProvider.Items.Add(itemTrue);

            // data context
            DataContext = formInfo;

            Closing += FrmDetailTemplateReport_Closing;

            // focus
            txtSap_xep.Focus();

            this.ma_file_bc = ma_bc;
        }

        /// <summary>
        /// Runs on every close, including after OK. It does nothing once a save has cleared
        /// IsCancel.
        /// </summary>
        private void FrmDetailTemplateReport_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (IsCancel)
            {
                if (currActionTask == ActionTask.Save)
                {
                    // Delete followed by EndEdit discards the row that the list form added with
                    // AddNew.
                    formInfo.Delete();
                    formInfo.EndEdit();
                }
                else if (currActionTask == ActionTask.Edit)
                {
                    // Writes the snapshotted nh_bc and nh_dh back before CancelEdit drops the
                    // other pending edits.
                    formInfo["nh_bc"] = nh_bc;
                    formInfo["nh_dh"] = nh_dh;
                    formInfo.CancelEdit();
                }
            }
        }

        /// <summary>
        /// Validation failures return without closing, so the dialog stays open. Success and caught
        /// exceptions both fall through to Close.
        /// </summary>
        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            try
            {
                if (string.IsNullOrEmpty(txtReportName.Text.Trim()))
                {
                    ExMessageBox.Show(-1330, "Chưa nhập tên báo cáo!", MessageBoxButton.OK, MessageBoxImage.Asterisk);

                    txtReportName.Focus();

                    return;
                }


                // Đẩy giá trị vào Storage
                BindingExpression be = txtSap_xep.GetBindingExpression(ValueEditor.ValueProperty);
                // Each UpdateSource forces a control's current value into formInfo before the row
                // is read below.
                be.UpdateSource();
                be = txtReportName.GetBindingExpression(TextBox.TextProperty);
                be.UpdateSource();
                be = txtReportSecondName.GetBindingExpression(TextBox.TextProperty);
                be.UpdateSource();
                be = txtIdFile.GetBindingExpression(TextBox.TextProperty);
                be.UpdateSource();
                be = txtTt_qd.GetBindingExpression(TextBox.TextProperty);
                be.UpdateSource();
                be = txtNh_bc.GetBindingExpression(TextBox.TextProperty);
                be.UpdateSource();

                if (currActionTask == ActionTask.Save)
                {
                    // The stored file name is txtIdFile followed by txtFile, trimmed as a whole.
                    // For example, "AB" + "01" gives "AB01".
                    string isoTuNg = (txtIdFile.Text + txtFile.Text).Trim();

                    // Tạo lệnh SQL
                    string sqlMauBC = $"SELECT 1 FROM {Manager.sqlTableName} WHERE file_maubc LIKE @file_maubc";

                    // Tạo đối tượng SqlCommand
                    SqlCommand sqlCmd = new SqlCommand(sqlMauBC);
                    // Any row returned by the LIKE match counts as a duplicate and stops the save.
                    sqlCmd.Parameters.AddWithValue("@file_maubc", isoTuNg);

                    // thực thi
                    DataSet ds = Sql.ExcuteReader(sqlCmd);

                    if (ds.Tables[0].Rows.Count > 0)
                    {
                        ExMessageBox.Show(-1340, "Tệp này đã có!", MessageBoxButton.OK, MessageBoxImage.Asterisk);

                        txtFile.SelectAll();
                        txtFile.Focus();

                        return;
                    }

                    formInfo.BeginEdit();
                    formInfo["file_maubc"] = isoTuNg;

                    // loai_maubc 1 is the value FrmListTemplate requires before it allows a row to
                    // be edited or deleted.
                    formInfo["loai_maubc"] = 1;

                    // Ghi nhận thời gian khi thêm mới.
                    formInfo["user_id0"] = Sys.User.M_User_Id;
                    // Creation fields (user_id0, date0, time0) are written only on Save; user_id,
                    // date and time are refreshed on both paths.
                    formInfo["date0"] = DateTime.Now.Date;
                    formInfo["time0"] = DateTime.Now.ToString("HH:mm:ss");

                    // Ghi nhận thời gian
                    formInfo["user_id"] = Sys.User.M_User_Id;
                    formInfo["date"] = DateTime.Now.Date;
                    formInfo["time"] = DateTime.Now.ToString("HH:mm:ss");

                    string nh_dh_ = formInfo["nh_dh"].ToString().Trim();

                    // nh_dh "0" maps to Không/No and "1" maps to Có/Yes; any other value clears
                    // both label columns.
                    switch (nh_dh_)
                    {
                        case "0":
                            formInfo["ten_nhdh"] = "Không";
                            formInfo["ten_nhdh2"] = "No";
                            break;

                        case "1":
                            formInfo["ten_nhdh"] = "Có";
                            formInfo["ten_nhdh2"] = "Yes";
                            break;

                        default:
                            formInfo["ten_nhdh"] = "";
                            formInfo["ten_nhdh2"] = "";
                            break;
                    }

                    // The edit is committed to the row before Manager receives it.
                    formInfo.EndEdit();

                    Manager.InsertMauBc(formInfo, ma_file_bc.Trim());

                    // Reached only if InsertMauBc returned without throwing, so the Closing
                    // handler keeps the new row.
                    IsCancel = false;
                }
                else if (currActionTask == ActionTask.Edit)
                {
                    formInfo.BeginEdit();

                    // Ghi nhận thời gian
                    formInfo["user_id"] = Sys.User.M_User_Id;
                    formInfo["date"] = DateTime.Now.Date;
                    formInfo["time"] = DateTime.Now.ToString("HH:mm:ss");

                    string nh_dh_ = formInfo["nh_dh"].ToString().Trim();

                    switch (nh_dh_)
                    {
                        case "0":
                            formInfo["ten_nhdh"] = "Không";
                            formInfo["ten_nhdh2"] = "No";
                            break;

                        case "1":
                            formInfo["ten_nhdh"] = "Có";
                            formInfo["ten_nhdh2"] = "Yes";
                            break;

                        default:
                            formInfo["ten_nhdh"] = "";
                            formInfo["ten_nhdh2"] = "";
                            break;
                    }

                    formInfo.EndEdit();

                    // Edit path: the row is handed to ModifyMauBc, then to ShowDetail together
                    // with this window.
                    Manager.ModifyMauBc(formInfo);

                    Manager.ShowDetail(formInfo, this);

                    IsCancel = false;
                }
            }
            catch (Exception ex)
            {
                // After a logged exception, IsCancel stays true unless already cleared, so Close
                // rolls the row back.
                ErrorLog.CatchMessage(ex);
            }

            Close();
        }
    }
}

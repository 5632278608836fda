/*
 * A dialog that renames the code of one record in a list table. StartUp.DoiMa creates it with the
 * list id and old value and fills the text boxes. On load it limits the new code's length to the
 * key column's size. OK validates the new code, then the ChangeListId procedure renames it, and
 * the change is logged. The browse is reloaded with the record fetched under the new code. Cancel
 * closes with DialogResult false.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using SmErrorLib;
using System.Windows.Controls.Primitives;
using System.Data;
using System.Data.SqlClient;
using SmDefine;
using Infragistics.Windows.DataPresenter;
using LorlaNor;
using LorlaNor.SM.FrameBrowse;
using ZalsaNex;
using DalnoLio;

namespace TNCNDmNs
{
    /// <summary>
    /// Interaction logic for frmChangeListId.xaml
    /// </summary>
    public partial class frmChangeListId : DalnoLio.Form
    {
        private SysLib.SysObject SysObj;

        /// <summary>
        /// StartUp.DoiMa sets this before ShowDialog. The OK handler uses it both for the audit's
        /// old row and for the reload.
        /// </summary>
        public FrameBrowse oBrowse = null;
        private string ListId;
        private string OldValue;

        /// <summary>
        /// Đổi Mã chi tiết cửa một danh mục
        /// </summary>
        /// <param name="ListId">Ma danh mục</param>
        /// <param name="OldValue">giá trị cần đổi</param>
        public frmChangeListId(string ListId, string OldValue)
        {
            // These are stored before InitializeComponent, so Form_Loaded can already query by
            // ListId.
            this.ListId = ListId;
            this.OldValue = OldValue;

            InitializeComponent();
        }

        /// <summary>
        /// Đồng ý
        /// </summary>
        void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            // The checks run in a fixed order, and each failure shows one message and keeps the
            // dialog open. The order is: same as the old code (compared trimmed), empty, invalid
            // characters, existing code, and nesting. For example, old "NV01 " and new "NV01"
            // count as the same code.
            if (OldValue.Trim() == txtNewValue.Text.Trim())
            {
                ExMessageBox.Show(1285, "Mã mới không được trùng với mã cũ!",
                        MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtNewValue.SelectAll();
                txtNewValue.Focus();
                return;
            }
            else if (txtNewValue.Text.Trim() == "")
            {
                ExMessageBox.Show(1290, "Chưa vào mã mới!",
                        MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtNewValue.Focus();
                return;
            }
            if (txtNewValue.Text.Trim() != string.Empty)
            {
                // CheckInValidCode returns the offending characters, and an empty string means the
                // code is acceptable.
                string code = SysFunc.CheckInValidCode(txtNewValue.Text.Trim());
                if (code != "")
                {
                    ExMessageBox.Show(2220, "Mã không được chứa các ký tự [" + code + "] !",
                        MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    txtNewValue.SelectAll();
                    txtNewValue.Focus();
                    return;
                }
            }
            
            //Kiem tra Ma moi da ton tai hay chua!
            SqlCommand cmd;
            cmd = new SqlCommand("exec dbo.CheckExistListId @ma_dm, @value");
            cmd.Parameters.Add("@ma_dm", SqlDbType.Char).Value = ListId;
            cmd.Parameters.Add("@value", SqlDbType.Char).Value = txtNewValue.Text;
            // Any count above 0 means the new code already exists. That refuses the change, and
            // the nesting check is skipped.
            int n = (int)Sql.ExcuteScalar(cmd);

            Boolean flag = true;
            // Check trùng mã, số thẻ tài sản
            if (n > 0)
            {
                ExMessageBox.Show(1300, "Số thẻ tài sản [" + txtNewValue.Text.Trim() + "] đã có. Không đổi được!",
                    MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtNewValue.SelectAll();
                txtNewValue.Focus();
                flag = false;
            }

            // Check lồng mã tài sản,số thẻ tài sản
            if (flag && SysFunc.CheckStringContain(StartUp.sqlTableName, StartUp.SqlTableKey, txtNewValue.Text.Trim(), OldValue.Trim()))
            {
                ExMessageBox.Show(1305, "Mã không được lồng nhau!",
                    MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtNewValue.SelectAll();
                txtNewValue.Focus();
                flag = false;
            }

            if (flag)
            {
                // The new value is sent untrimmed, as typed, while the checks above mostly
                // compared trimmed text.
                cmd = new SqlCommand("exec dbo.ChangeListId @ma_dm, @oldvalue, @newvalue");
                cmd.Parameters.Add("@ma_dm", SqlDbType.Char).Value = ListId;
                cmd.Parameters.Add("@oldvalue", SqlDbType.Char).Value = OldValue;
                cmd.Parameters.Add("@newvalue", SqlDbType.Char).Value = txtNewValue.Text;
                Sql.ExcuteNonQuery(cmd);

                // This is set as soon as the rename has run. The logging below sits in a try block
                // that ignores its own errors, so a logging failure does not undo or report the
                // rename.
                DialogResult = true;

                try
                {
                    DataRow rOld = null;
                    DataRow rNew = null;

                    // The old and new rows are new rows of the grid's table, built from the active
                    // row's values and not added to it. Only the log's CodeField in the new row
                    // gets the new code before WriteF6.
                    DataRow r = (oBrowse.ActiveRecord.DataItem as DataRowView).Row;
                    if (r != null)
                    {
                        rOld = r.Table.NewRow();
                        rNew = r.Table.NewRow();
                        rOld.ItemArray = r.ItemArray;
                        rNew.ItemArray = r.ItemArray;

                        Smdmlog4.LogInfo log = Smdmlog4.LogInfo.GetItem(StartUp.sqlTableName);
                        if (!string.IsNullOrEmpty(log.CodeField))
                        {
                            if (rNew.Table.Columns.Contains(log.CodeField))
                            {
                                rNew[log.CodeField] = txtNewValue.Text;
                                Smdmlog4.Dmlog.WriteF6(log, rOld, rNew);
                            }
                        }
                    }
                }
                catch (Exception)
                {

                }

                if (oBrowse != null)
                {
                    // GetRecordChangeListId can return null when no record is found under the new
                    // code. That null is passed to ReloadData unchanged.
                    oBrowse.frmBrw.ReloadData(GetRecordChangeListId());
                }
                Close();
            }
        }
        /// <summary>
        /// Hủy bỏ
        /// </summary>
        void ConfirmGridView_OnCancel(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        /// <summary>
        /// The maximum length comes from the dmdm row for ListId. Its [value] column names the key
        /// field, and that field's length is looked up in the table's field list. A missing dmdm
        /// row makes Rows[0] throw.
        /// </summary>
        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            txtNewValue.Focus();

            SqlCommand cmd;

            // Tinh maxlength dựa vào độ dài của trường bảng dmns [value]
            cmd = new SqlCommand("select [value] as tablekey from dmdm where ma_dm=@ma_dm");
            cmd.Parameters.Add("@ma_dm", SqlDbType.Char).Value = ListId;
            DataTable dmdm = Sql.ExcuteReader(cmd).Tables[0];

            DataTable DtDmgduThaoTac = ListFunc.GetSqlTableFieldList(ListId);
            txtNewValue.MaxLength = ListFunc.GetLengthColumn(DtDmgduThaoTac, dmdm.Rows[0]["tablekey"].ToString().Trim());

        }
        /// <summary>
        /// Lấy thông tin bản ghi vừa được sửa
        /// </summary>
        /// <returns>
        /// DataRow
        /// </returns>
        DataRow GetRecordChangeListId()
        {
            // Only the first row of the first result table is used. When the procedure returns no
            // rows, the result is null.
            DataSet ds = new DataSet();
            DataRow r = null;
            SqlCommand cmd = new SqlCommand("exec GetRecordChangeListId @ma_dm, @newvalue");
            cmd.Parameters.Add("@ma_dm", SqlDbType.Char).Value = ListId;
            cmd.Parameters.Add("@newvalue", SqlDbType.Char).Value = txtNewValue.Text;
            ds = Sql.ExcuteReader(cmd);
            if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                r = ds.Tables[0].Select()[0];
            return r;
        }
    }
 }

/*
 * Renames a group code at level StartUp.loai_nh. OK rejects a new code that equals the old one, is
 * empty or has invalid characters. If the code already exists in StartUp.SqlTableName, the user
 * may go on, and that existing row is deleted first. ChangeCode then rewrites the code in dmnhvt
 * and in the matching nh_vtN column of dmvt. On load, the new-code box's maximum length comes from
 * the key column of the list named by ListId.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using DalnoLio;
using ZalsaNex;
using SmErrorLib;
using LorlaNor;

namespace Innhvt
{
	/// <summary>
	/// Interaction logic for frmChangeListId.xaml
	/// </summary>
	public partial class frmChangeListId : DalnoLio.Form
	{
		public string ListId = "";
		public string OldValue = "";
		public DataRow oldRow = null;

		public frmChangeListId(string ListId, string OldValue)
		{
			InitializeComponent();
			this.ListId = ListId;

			// Both boxes start with the old code, so pressing OK without editing hits the
			// same-code check.
			txtOldValue.Text = txtNewValue.Text = this.OldValue = OldValue;
		}
		private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
		{
			// Both sides are trimmed, so " A" and "A" count as the same code.
			if (OldValue.Trim() == txtNewValue.Text.Trim())
			{
				ExMessageBox.Show(-450, "Mã mới không được trùng với mã cũ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
				txtNewValue.SelectAll();
				txtNewValue.Focus();
				return;
			}
			else if (txtNewValue.Text.Trim() == "")
			{
				ExMessageBox.Show(-455, "Chưa vào mã mới!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
				txtNewValue.Focus();
				return;
			}
			else
			{
				string invalidCode = SysFunc.CheckInValidCode(txtNewValue.Text.Trim());
				if (invalidCode != "")
				{
					ExMessageBox.Show(-456, "Mã không được chứa các ký tự [" + invalidCode + "]!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
					txtNewValue.SelectAll();
					txtNewValue.Focus();
					return;
				}
				else
				{
					if (IsExist()) // Nếu da co ma mới này
					{
						if (ExMessageBox.Show(-460, "Mã mới trùng với mã đã có trong danh mục, có tiếp tục đổi không?", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No)
						{
							txtNewValue.SelectAll();
							txtNewValue.Focus();
							return;
						}
						else
						{
							// Xóa mã đã có trùng với mã mới
							SqlCommand cmd = new SqlCommand();
							// Deleting the existing row first lets the old row take the new code
							// without leaving two rows with it.
							cmd.CommandText = string.Format("DELETE {0} WHERE loai_nh = '{1}' AND ma_nh = @ma_nh", StartUp.SqlTableName, StartUp.loai_nh);
							cmd.Parameters.Add("@ma_nh", SqlDbType.VarChar).Value = txtNewValue.Text.Trim();
							Sql.ExcuteNonQuery(cmd);
						}
					}

					ChangeCode(txtOldValue.Text.Trim(), txtNewValue.Text.Trim());
					// Marks the dialog as accepted and closes it.
					IsCancel = false;
					DialogResult = true;
				}
			}
		}

		/// <summary>
		/// Kiểm tra mã này đã có chưa
		/// </summary>
		private bool IsExist()
		{
			SqlCommand cmd = new SqlCommand();
			cmd.CommandText = string.Format("SELECT 1 FROM {0} WHERE loai_nh = '{1}' AND ma_nh = @ma_nh", StartUp.SqlTableName, StartUp.loai_nh);
			cmd.Parameters.Add("@ma_nh", SqlDbType.VarChar).Value = txtNewValue.Text.Trim();
			DataSet ds = Sql.ExcuteReader(cmd);
			if (ds.Tables[0].Rows.Count > 0)
				return true;

			return false;
		}
		/// <summary>
		/// Đổi mã trong tất cả các bảng
		/// </summary>
		private void ChangeCode(string oldcode, string newcode)
		{
			SqlCommand cmd = new SqlCommand();
			// Both updates go in one command; {0} is the level, so level 2 rewrites nh_vt2 in
			// dmvt.
			cmd.CommandText = string.Format(@"UPDATE dmnhvt SET ma_nh= @newcode WHERE loai_nh = '{0}' AND ma_nh = @oldcode;" +
					@"UPDATE dmvt SET nh_vt{0}= @newcode WHERE nh_vt{0}= @oldcode", StartUp.loai_nh);
			cmd.Parameters.Add("@oldcode", SqlDbType.VarChar).Value = oldcode;
			cmd.Parameters.Add("@newcode", SqlDbType.VarChar).Value = newcode;

			Sql.ExcuteNonQuery(cmd);

		}
		private void Form_Loaded(object sender, RoutedEventArgs e)
		{
			txtNewValue.Focus();
			SqlCommand cmd = new SqlCommand();
			cmd.CommandText = "select [value] as tablekey from dmdm where ma_dm=@ma_dm";
			cmd.Parameters.Add("@ma_dm", SqlDbType.Char).Value = ListId;
			
			DataTable dtField = Sql.ExcuteReader(cmd).Tables[0];
			DataTable dtTableField = ListFunc.GetSqlTableFieldList(ListId);
			
			// Uses the first dmdm row for ListId; its value names the key column whose length caps
			// the new code.
			txtNewValue.MaxLength = ListFunc.GetLengthColumn(dtTableField, dtField.Rows[0]["tablekey"].ToString().Trim());
		}
	}
}

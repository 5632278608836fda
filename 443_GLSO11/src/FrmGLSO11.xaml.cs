/*
 * Filter form for a report on one account (txttk) over a txtngay_ct1 to txtngay_ct2 range. OK
 * checks the focused lookup, stores txtNgayMoSo as a short date string in StartUp.m_ngay_ms, and
 * validates the inputs. It then replaces the "tbInfo" table in StartUp.dsglso1, hides the form and
 * calls StartUp.CallReport. txtNgayMoSo follows txtngay_ct1 and is kept from being later than it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using JalroTra;
using System.Data;
using Infragistics.Windows.Editors;
using SmReport;

namespace GLSO11
{
	public partial class FrmGLSO11 : FormFilter
	{
		/// <summary>
		/// Passed to StartUp.CallReport on every OK; nothing in this form changes it from true.
		/// </summary>
		public bool isFirstLoad = true;

		public FrmGLSO11()
		{
			this.InitializeComponent();
			base.BindingSysObj = StartupBase.SysObj;
		}

		private void FrmGLSO11_Loaded(object sender, RoutedEventArgs e)
		{
			// Sets the txtLoaibc default that txtPS_LostFocus restores. It also copies txtngay_ct1
			// into txtNgayMoSo so both start equal.
			this.txtLoaibc.Value = "0";
			this.GridSearch.SysObj = StartupBase.SysObj;
			this.GridSearch.tableList = StartUp.TableList;
			this.txttk.IsFocus = true;
			this.txtNgayMoSo.dValue = this.txtngay_ct1.dValue;
		}

		/// <summary>
		/// Keeps txtLoaibc from being left blank by resetting it to the same "0" set on load.
		/// </summary>
		private void txtPS_LostFocus(object sender, RoutedEventArgs e)
		{
			if (string.IsNullOrEmpty(this.txtLoaibc.Text))
			{
				this.txtLoaibc.Value = "0";
			}
		}

		private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
		{
			TextBoxAutoComplete textBoxAutoComplete;
            // If focus is in an autocomplete box whose parent rejects its lost-focus check, OK
            // stops here before any shared state is touched.
            if (Keyboard.FocusedElement.GetType().Equals(typeof(TextBoxAutoComplete)))
            {
                textBoxAutoComplete = (TextBoxAutoComplete)Keyboard.FocusedElement;
                if (textBoxAutoComplete.ParentControl != null)
                {
                    if (!textBoxAutoComplete.ParentControl.CheckLostFocus())
                    {
                        return;
                    }
                }
            }
			// Null, DBNull and default(DateTime) all give an empty m_ngay_ms. This runs before
			// CheckValid, so m_ngay_ms is updated even when validation then fails.
			if (this.txtNgayMoSo.Value!=null && this.txtNgayMoSo.Value != DBNull.Value)
            {
                DateTime value = (DateTime)this.txtNgayMoSo.Value;
                if (value == default(DateTime))
                {
                    StartUp.m_ngay_ms="";
                }
                else
                {
                    StartUp.m_ngay_ms=((DateTime)this.txtNgayMoSo.Value).Date.ToShortDateString();
                }
            }
			else
			{
				StartUp.m_ngay_ms="";
			}
			if (this.CheckValid())
			{

                // Same clamp as txtNgayMoSo_LostFocus: a txtNgayMoSo later than txtngay_ct1 is
                // pulled back to txtngay_ct1.
                if (this.txtNgayMoSo.dValue > this.txtngay_ct1.dValue) this.txtNgayMoSo.dValue = this.txtngay_ct1.dValue;
					// Convert.ToInt16 throws if the cbmau_bc value is not numeric text.
					int loaiBaoCao = Convert.ToInt16(((ValueEditor)this.cbmau_bc).Value.ToString());
					// DataSet.Tables.Add throws when a table named "tbInfo" already exists, so a
					// second OK press must first remove the one from the previous run.
					if (StartUp.dsglso1.Tables.Contains("tbInfo"))
					{
						StartUp.dsglso1.Tables.Remove("tbInfo");
					}
					// Indexes txttk.RowResult directly, so a lookup row must be present by this
					// point.
					StartUp.dsglso1.Tables.Add(FrmGLSO11.CreateTableInfo(this.txtngay_ct1.Text, this.txtngay_ct2.Text, StartUp.m_ngay_ms, this.txttk.Text.Trim(),this.tblten_tk.Text, StartupBase.SysObj.GetOption("M_IP_TIEN_NT").ToString(), StartupBase.SysObj.GetOption("M_IP_TIEN").ToString(), this.txttk.RowResult["ten_tk2"].ToString()).Copy());
					// Hides rather than closes, keeping the form instance alive while the report
					// runs.
					base.Hide();
					StartUp.CallReport(this.isFirstLoad, this.txttk.Text.Trim(), this.tblten_tk.Text, this.txtngay_ct1.Value, this.txtngay_ct2.Value, loaiBaoCao, this.txtLoaibc.Value, this.txtMaDVCS.Text);
			}
        }

		private void gridMain_OnCancel(object sender, RoutedEventArgs e)
		{
			base.Close();
		}

		private void txttk_LostFocus(object sender, RoutedEventArgs e)
		{
			// Without a lookup row the name label is cleared. Otherwise the name is taken from
			// ten_tk, or from ten_tk2 when StartupBase.M_LAN is not "V".
			if (this.txttk.RowResult == null)
			{
				this.tblten_tk.Text = "";
				return;
			}
			if (!string.IsNullOrEmpty(this.txttk.Text))
			{
				this.tblten_tk.Text = this.txttk.RowResult["ten_tk"].ToString();
				if (StartupBase.M_LAN != "V") this.tblten_tk.Text = this.txttk.RowResult["ten_tk2"].ToString();
			}
		}

        /// <summary>
        /// Checks run in order and stop at the first failure, which shows its numbered message,
        /// focuses the offending control and returns false. For example, txtngay_ct1 later than
        /// txtngay_ct2 gives message 1945 with focus on txtngay_ct1.
        /// </summary>
        private bool CheckValid()
		{
			if (this.txttk.Text == "")
			{
				ExMessageBox.Show(1915, StartupBase.SysObj, "Chưa vào tài khoản!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
				this.txttk.IsFocus = true;
				return false;
			}
			if (this.txtngay_ct1.Value == null || this.txtngay_ct1.Value.ToString() == "")
			{
				ExMessageBox.Show(1920, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
				this.txtngay_ct1.Focus();
				return false;
			}
			if (this.txtngay_ct2.Value == null || this.txtngay_ct2.Value.ToString() == "")
			{
				ExMessageBox.Show(1925, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
				this.txtngay_ct2.Focus();
				return false;
			}
			if (!this.txtngay_ct1.IsValueValid)
			{
				ExMessageBox.Show(1930, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
				this.txtngay_ct1.Focus();
				return false;
			}
			if (!this.txtngay_ct2.IsValueValid)
			{
				ExMessageBox.Show(1935, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
				this.txtngay_ct2.Focus();
				return false;
			}
			// Both values are already known non-empty here, because the checks above return
			// otherwise.
			if (this.txtngay_ct1.Value.ToString() != "" && this.txtngay_ct2.Value.ToString() != "")
			{
				if ((DateTime)this.txtngay_ct1.Value > (DateTime)this.txtngay_ct2.Value)
				{
					ExMessageBox.Show(1945, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
					this.txtngay_ct1.Focus();
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Each value is stored as a column DefaultValue rather than written into the row.
		/// StartUp.M_ma_nt0 is added alongside the parameters.
		/// </summary>
		public static DataTable CreateTableInfo(string tu_ngay, string den_ngay, string ngay_ms, string tk,string ten_tk, string M_IP_TIEN_NT, string M_IP_TIEN,string ten_tk2)
		{
			DataTable dataTable = new DataTable();
			dataTable.TableName = "tbInfo";
			dataTable.Columns.Add(new DataColumn("M_ma_nt0", Type.GetType("System.String"))
			{
				DefaultValue = StartUp.M_ma_nt0
			});
			dataTable.Columns.Add(new DataColumn("ngay_ct1", Type.GetType("System.String"))
			{
				DefaultValue = tu_ngay
			});
			dataTable.Columns.Add(new DataColumn("ngay_ct2", Type.GetType("System.String"))
			{
				DefaultValue = den_ngay
			});
			dataTable.Columns.Add(new DataColumn("ngay_ms", Type.GetType("System.String"))
			{
				DefaultValue = ngay_ms
			});
			dataTable.Columns.Add(new DataColumn("tk", Type.GetType("System.String"))
			{
				DefaultValue = tk
			});
			dataTable.Columns.Add(new DataColumn("ten_tk", typeof(string))
			{
				DefaultValue = ten_tk
			});
			dataTable.Columns.Add(new DataColumn("M_IP_TIEN_NT", Type.GetType("System.String"))
			{
				DefaultValue = M_IP_TIEN_NT
			});
			dataTable.Columns.Add(new DataColumn("M_IP_TIEN", Type.GetType("System.String"))
			{
				DefaultValue = M_IP_TIEN
			});
			dataTable.Columns.Add(new DataColumn("ten_tk2", typeof(string))
			{
				DefaultValue = ten_tk2
			});
			// NewRow fills every column with its DefaultValue, so this single added row carries
			// all the parameters for the report.
			DataRow dataRow = dataTable.NewRow();
			dataTable.Rows.Add(dataRow);
			return dataTable;
		}

		private void txtngay_ct1_LostFocus(object sender, RoutedEventArgs e)
		{
			// Overwrites txtNgayMoSo on every exit from txtngay_ct1, discarding any value entered
			// in it earlier.
			this.txtNgayMoSo.dValue = this.txtngay_ct1.dValue;
		}

		private void txtNgayMoSo_LostFocus(object sender, RoutedEventArgs e)
		{
			if (this.txtNgayMoSo.dValue > this.txtngay_ct1.dValue) this.txtNgayMoSo.dValue = this.txtngay_ct1.dValue;
		}
	}
}

/*
 * Shows a dialog for choosing a group code in txtNhKh and displays that group's name in the
 * language set by M_LAN. OK and Cancel set the public IsNhan flag and then close the window, so
 * the caller reads IsNhan after the dialog returns to know which button ended it.
 */
using System;
using System.Data.SqlClient;
using System.Windows;
using System.Windows.Controls;

using JalroTra;
using LorlaNor;
using LordeVik;

namespace Arnhkh
{
	public partial class FrnPhanNhom : JalroTra.FormList
	{
		public bool IsNhan = false;
		public FrnPhanNhom()
		{
			this.InitializeComponent();
            this.BindingSysObj = JalroTra.StartupBase.SysObj;
            SysFunc.LoadIcon(this);
		}

		private void FormList_Loaded(object sender, RoutedEventArgs e)
		{
			this.BindingSysObj = JalroTra.StartupBase.SysObj;

			txtNhKh.IsFocus = true;
            FormPhanNhom.Title = JalroTra.StartupBase.M_LAN.Equals("V") ? "Phan " + StartUp.TableName : "Distributed " + StartUp.TableName;
		}

		private void txtNhKh_LostFocus(object sender, RoutedEventArgs e)
		{
			if (txtNhKh != null)
			{
				if (txtNhKh.RowResult != null)
				{
                    // The name comes from ten_nh when M_LAN is "V" and from ten_nh2 otherwise, and
                    // it is only updated once the lookup has produced a row.
                    tblTen_nh.Text = JalroTra.StartupBase.M_LAN.Equals("V") ? txtNhKh.RowResult["ten_nh"].ToString() : txtNhKh.RowResult["ten_nh2"].ToString();
				}
			}
		}
		
		private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
		{
			IsNhan = true;
			this.Close();
		}

		private void ConfirmGridView_OnCancel(object sender, RoutedEventArgs e)
		{
			IsNhan = false;
            this.Close();
		}
	}
}

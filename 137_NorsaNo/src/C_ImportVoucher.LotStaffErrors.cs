/*
 * Shows the results of Excel import validation, one method per import kind. Each method takes a
 * DataSet from a validation step in which every table lists the rows that broke one rule. Any
 * non-empty table is passed to ShowError with a column layout and a title, in Vietnamese when
 * M_LAN is "V" and in English otherwise. The method returns false as soon as any list was shown.
 * The lot import also handles rows that already exist, either as errors or through a confirmation
 * dialog followed by a numbered stored procedure. The staff import adds the ShowTrung and
 * DmIsOverWrite results to its own checks.
 */
using System.Data;
using System.Windows;
using System.Data.SqlClient;
using System.Windows.Controls;
using C_GetDataExcel = ImportDataTest.C_GetDataExcel;


namespace NorsaNo
{
	#region [ImportVoucher]
	partial class C_ImportVoucher
	{
		#region[ShowError]
		/// <summary>
		/// Checks lot import results. Tables 0 to 7 are read by position and table 8 holds rows
		/// already in the lot list. A table that is missing because the DataSet has fewer tables is
		/// skipped, so that rule counts as passed.
		/// </summary>
		private static bool ShowError_IN11(DataSet ds)
		{
			#region[KHAI BAO]
			// Starts true, and each non-empty error table sets it to false. The only later
			// assignment of true happens on a path reached while it is still true, so an error
			// found earlier is never cleared.
			bool b = true;
			#endregion
			#region[IN11]
			// Checking Tables.Count before each index means a shorter DataSet skips the later
			// checks instead of throwing an index error.
			if (ds.Tables.Count > 0)
			{
				// Layout strings are semicolon-separated column entries, each a column name
				// followed by "H=" and its header text. An optional width can come before the
				// header, as in "ma_vt:100:h=".
				if (ds.Tables[0].Rows.Count > 0) // có dòng trùng
				{
					// Only the exact value "V" picks the Vietnamese texts; any other value of
					// M_LAN, including "v", gets the English ones.
					if (DalnoLio.StartupBase.M_LAN.Equals("V"))
						ShowError(ds.Tables[0], "ma_lot:H=Mã lô;ma_vt:H=Mã vật tư", "Danh sách mã trùng từ dữ liệu Excel");
					else
						ShowError(ds.Tables[0], "ma_lot:H=Lot code;ma_vt:H=Item code", "The duplicate code from Excel data");

					b = false;
				}
			}
			if (ds.Tables.Count > 1)
			{
				if (ds.Tables[1].Rows.Count > 0) // có dòng vật tư không hợp lệ
				{
					if (DalnoLio.StartupBase.M_LAN.Equals("V"))
						ShowError(ds.Tables[1], "ma_vt:H=Mã vật tư", "Danh sách mã vật tư không tồn tại trong danh mục vật tư hoặc không quản lý theo lô");
					else
						ShowError(ds.Tables[1], "ma_vt:H=Item code", "The list of supplies codes does not exist in the inventory list or is not managed in batches");

					b = false;
				}
			}
			if (ds.Tables.Count > 2)
			{
				if (ds.Tables[2].Rows.Count > 0) // có dòng tên lô bỏ trống
				{
					if (DalnoLio.StartupBase.M_LAN.Equals("V"))
						ShowError(ds.Tables[2], "ma_lot_nottl:H=Mã lô;ten_lot:H=Tên lô", "Danh sách lô có trường tên bị bỏ trống");
					else
						ShowError(ds.Tables[2], "ma_lot_nottl:H=Lot code;ten_lot:H=Lot name", "The lot list has an empty name field");
					b = false;
				}
			}
			if (ds.Tables.Count > 3)
			{
				if (ds.Tables[3].Rows.Count > 0) // có dòng bỏ trống hoặc không có trong bảng nhóm lô
				{
					if (DalnoLio.StartupBase.M_LAN.Equals("V"))
						ShowError(ds.Tables[3], "nh_lot_not1:H=Nhóm lô 1", "Danh sách mã nhóm lô không thuộc nhóm 1 của danh mục nhóm lô");
					else
						ShowError(ds.Tables[3], "nh_lot_not1:H=Lot group 1", "Lot group code list does not belong to group 1 of the Lot group list");
					b = false;
				}
			}
			if (ds.Tables.Count > 4)
			{
				if (ds.Tables[4].Rows.Count > 0) // có dòng bỏ trống hoặc không có trong bảng nhóm lô
				{
					if (DalnoLio.StartupBase.M_LAN.Equals("V"))
						ShowError(ds.Tables[4], "nh_lot_not2:H=Nhóm lô 2", "Danh sách mã nhóm lô không thuộc nhóm 2 của danh mục nhóm lô");
					else
						ShowError(ds.Tables[4], "nh_lot_not2:H=Lot group 2", "Lot group code list does not belong to group 2 of the Lot group list");
					b = false;
				}
			}
			if (ds.Tables.Count > 5)
			{
				if (ds.Tables[5].Rows.Count > 0) // có dòng bỏ trống hoặc không có trong bảng nhóm lô
				{
					if (DalnoLio.StartupBase.M_LAN.Equals("V"))
						ShowError(ds.Tables[5], "nh_lot_not3:H=Nhóm lô 3", "Danh sách mã nhóm lô không thuộc nhóm 3 của danh mục nhóm lô");
					else
						ShowError(ds.Tables[5], "nh_lot_not3:H=Lot group 3", "Lot group code list does not belong to group 3 of the Lot group list");
					b = false;
				}
			}
			if (ds.Tables.Count > 6)
			{
				if (ds.Tables[6].Rows.Count > 0) // có dòng ma_dvcs bỏ trống hoặc không có trong danh mục ĐVCS
				{
					if (DalnoLio.StartupBase.M_LAN.Equals("V"))
						ShowError(ds.Tables[6], "ma_dvcs:H=Mã ĐVCS", "Danh sách mã ĐVCS không có trong danh mục ĐVCS");
					else
						ShowError(ds.Tables[6], "ma_dvcs:H=Unit code", "Unit code list is not in the list of unit code");
					b = false;
				}
			}
			if (ds.Tables.Count > 7)
			{
				if (ds.Tables[7].Rows.Count > 0) // có dòng ngày nhập bỏ trống
				{
					if (DalnoLio.StartupBase.M_LAN.Equals("V"))
						ShowError(ds.Tables[7], "ngay_lot:H=Ngày nhập;ma_lot:H=Mã lô;ma_vt:H=Mã vật tư", "Danh sách ngày nhập bỏ trống");
					else
						ShowError(ds.Tables[7], "ngay_lot:H=Receipt date;ma_lot:H=Lot code;ma_vt:H=Item code", "The entry date list is blank");
					b = false;
				}
			}
			// Table 8 is handled only when it exists and has rows. What happens next depends on
			// ChepDe: "0" makes these rows errors, and any other value asks the user whether to
			// continue.
			if (ds.Tables.Count > 8 && ds.Tables[8].Rows.Count > 0)
			{
				string bt = "";
				string bu = "";
				// ChepDe is trimmed and compared as text. For example " 0" takes the error path,
				// while "1" or "" takes the confirmation path.
				if (ChepDe.Trim().Equals("0"))
				{
					if (ds.Tables.Count > 8)
						if (ds.Tables[8].Rows.Count > 0)
						{
							if (DalnoLio.StartupBase.M_LAN.Equals("V"))
							{
								bt = "ma_vt:100:h=Mã vật tư;ma_lot:H=Mã lô;ten_lot:H=Tên lô";
								bu = "Danh sách nhập đã có trong danh mục lô";
							}
							else
							{
								bt = "ma_vt:100:h=Item code;ma_lot:H=Lot code;ten_lot:H=Lot name";
								bu = "The import list is already in the inventory list";
							}
							// In this branch the existing lots are reported like any other
							// validation error, so the import is refused.
							ShowError(ds.Tables[8], bt, bu);
							b = false;
						}
				}
				else //ChepDe =1: 1 - Ghi đè vào file dữ liệu khi tồn tại
				{
					if (DalnoLio.StartupBase.M_LAN.Equals("V"))
					{
						// The confirmation layout starts with a stt column 45 wide marked ":N",
						// placed ahead of item, lot code and lot name.
						bt = "stt:45:h=Stt:N;ma_vt:100:h=Mã vật tư;ma_lot:H=Mã lô;ten_lot:H=Tên lô";
						bu = "Danh sách nhập đã có trong danh mục lô";
					}
					else
					{
						bt = "stt:45:h=No.:N;ma_vt:100:h=Item code;ma_lot:H=Lot code;ten_lot:H=Lot name";
						bu = "The import list is already in the inventory list";
					}
					// Topmost is cleared on the shared waiting window before the dialog opens, so
					// the waiting window does not stay on top of the dialog.
					StartUp.waiting.Topmost = false;
					frmShow f = new frmShow(ds.Tables[8], bu, bt);
					// When isShowAllErr is set, the dialog is never shown. f.isContinute is still
					// read below, so the result then depends on the value the form holds without
					// any user input.
					if (!isShowAllErr)
						f.ShowDialog();
					if (f.isContinute)
					{
						// Errors from tables 0 to 7 still block the import even after the user
						// agrees to continue. Returning here skips the stored procedure call.
						if (!b) // b=false lỗi hay có trùng từ file dữ liệu
							return false;
						SqlConnection con;
						// A new connection is opened for this single call and closed right after
						// the command runs.
						con = new SqlConnection(GetConnectionString(500000));
						con.Open();
						SqlCommand cmd = new SqlCommand();
						// The procedure name comes from Info.PostProc, trimmed, with "]" doubled
						// so the name stays inside the brackets. For example, abc]x becomes
						// [abc]]x]. The ";2" suffix selects numbered procedure 2 of that SQL
						// Server procedure group.
						cmd.CommandText = "EXEC [" + Info.PostProc.Trim().Replace("]", "]]") + "];2 @user_id, @chep_de, @ma_dvcs";
						// User id, ChepDe and the current unit code are passed as parameters
						// instead of being concatenated into the command text.
						cmd.Parameters.AddWithValue("@user_id", StartUp._User_id);
						cmd.Parameters.AddWithValue("@chep_de", ChepDe);
						cmd.Parameters.AddWithValue("@ma_dvcs", DalnoLio.StartupBase.SysObj.M_ma_dvcs.Trim());
						cmd.Connection = con;
						// SqlCommand.CommandTimeout is measured in seconds.
						cmd.CommandTimeout = 600000;
						cmd.ExecuteNonQuery();
						con.Close();
						// Reaching this line means no earlier table had rows and the procedure
						// ran, so the import is allowed to proceed.
						b = true;
					}
					else
						b = false;
				}
			}
			#endregion
			// Returns true only when every checked table was empty, or when table 8 was the only
			// non-empty one, ChepDe was not "0", the user continued and the procedure ran.
			return b;
		}
		/// <summary>
		/// Checks opening balance import results. Tables are identified by the name of their first
		/// column, not by position, so their order in the DataSet does not matter.
		/// </summary>
		private static bool ShowError_IN08(DataSet ds)
		{
			#region[IN08]
			bool b = true;
			// The loop visits every table, so all failing lists are shown one after another rather
			// than stopping at the first.
			foreach (DataTable dt in ds.Tables)
			{
				// Empty tables are skipped before the switch, which means a table with rows but no
				// columns is never reached here.
				if (dt.Rows.Count == 0)
					continue;
				// A table whose first column name matches none of the cases is ignored and leaves
				// b unchanged. For example, a table starting with "nam" is neither shown nor
				// treated as an error.
				switch (dt.Columns[0].ColumnName)
				{
					// "trung" marks duplicate balances from the Excel data, listed by year, site,
					// item and unit of measure.
					case "trung":
						if (DalnoLio.StartupBase.M_LAN == "V")
							ShowError(dt, "nam:H=Năm;ma_kho:H=Mã kho;ma_vt:H=Mã vật tư;dvt_hai:H=Đvt", "Danh sách số dư trùng từ dữ liệu Excel");
						else
							ShowError(dt, "nam:H=Year;ma_kho:H=Site code;ma_vt:H=Item code;dvt_hai:H=UOM", "The duplicate balance from Excel data");
						b = false;
						break;
					case "nam_ngay_ky1":

						if (DalnoLio.StartupBase.M_LAN == "V")
							ShowError(dt, "nam_ngay_ky1:H=Năm", "Danh sách năm khác năm mở sổ");
						else
							ShowError(dt, "nam_ngay_ky1:H=Year", "List of open windows is different");
						b = false;
						break;
					case "ma_kho_not":

						if (DalnoLio.StartupBase.M_LAN == "V")
							ShowError(dt, "ma_kho_not:H=Mã kho;ma_dvcs:H=Mã đvcs", "Danh sách mã kho không có trong danh mục kho hoặc không thuộc ĐVCS");
						else
							ShowError(dt, "ma_kho_not:H=Site code;ma_dvcs:H=Unit code", "List of code repositories is not in the list of repositories");
						b = false;
						break;
					case "ma_vv":
						if (DalnoLio.StartupBase.M_LAN == "V")
							ShowError(dt, "ma_vv:H=Mã dự án", "Danh sách mã dự án không có trong danh mục dự án");
						else
							ShowError(dt, "ma_vv:H=Project code", "List of project code is not in the list of project");
						b = false;
						break;
					case "ma_kho_th1":
						if (DalnoLio.StartupBase.M_LAN == "V")
							ShowError(dt, "ma_kho_th1:H=Mã kho;ma_vt:H=Mã vật tư;ma_vv:H=Mã dự án", "Danh sách mã kho không theo dõi tồn theo dự án nhưng có mã dự án");
						else
							ShowError(dt, "ma_kho_th1:H=Site code;ma_vt:H=Item code;ma_vv:H=Project code", "List of sites is not detailed by project but having project code");

						b = false;
						break;
					case "ma_kho_th2":
						if (DalnoLio.StartupBase.M_LAN == "V")
							ShowError(dt, "ma_kho_th2:H=Mã kho;ma_vt:H=Mã vật tư;ma_vv:H=Mã dự án", "Danh sách mã kho theo dõi tồn theo dự án nhưng không có mã dự án");
						else
							ShowError(dt, "ma_kho_th2:H=Site code;ma_vt:H=Item code;ma_vv:H=Project code", "List of sites detailed by project but have not project code");
						b = false;
						break;
					case "ma_vt":
						if (DalnoLio.StartupBase.M_LAN == "V")
							ShowError(dt, "ma_vt:H=Mã vật tư", "Danh sách mã vật tư không có trong danh mục vật tư");
						else
							ShowError(dt, "ma_vt:H=Item code", "List of items is not in the list of items");
						b = false;
						break;
					case "ma_vt_ntxt":
						if (DalnoLio.StartupBase.M_LAN == "V")
							ShowError(dt, "ma_vt_ntxt:H=Mã vật tư", "Danh sách mã vật tư tính NTXT");
						else
							ShowError(dt, "ma_vt_ntxt:H=Item code", "List of supplies and the code first in first out");
						b = false;
						break;
					// This table is matched on its first column dvt_hai, but the layout shows
					// ma_vt first so each unit appears next to its item.
					case "dvt_hai":
						if (DalnoLio.StartupBase.M_LAN == "V")
							ShowError(dt, "ma_vt:H=Mã vật tư;dvt_hai:H=Đvt", "Danh sách mã vật tư có đvt không hợp lệ");
						else
							ShowError(dt, "ma_vt:H=Item code;dvt_hai:H=UOM", "List of items have UOM is not valid");
						b = false;
						break;
				}
			}
			#endregion
			return b;
		}
		/// <summary>
		/// Checks project balance import results using seven tables read by position, each guarded
		/// by Tables.Count.
		/// </summary>
		private static bool ShowError_IN05(DataSet ds)
		{
			#region[IN05]
			bool b = true;
			if (ds.Tables.Count > 0)
			{
				if (ds.Tables[0].Rows.Count > 0) // có dòng trùng
				{
					if (DalnoLio.StartupBase.M_LAN.Equals("V"))
						ShowError(ds.Tables[0], "nam:H=Năm;ma_dvcs:H=Mã ĐVCS;tk:H=Tài khoản;tk_du:H=Tài khoản đối ứng;ma_vv:H=Mã dự án", "Danh sách số liệu trùng nhau trong file Excel");
					else
						ShowError(ds.Tables[0], "nam:H=Year;ma_dvcs:H=Unit code;tk:H=Account;tk_du:H=Ref Account;ma_vv:H=Project code", "The duplicate data in Excel file");
					b = false;
				}
			}
			if (ds.Tables.Count > 1)
			{
				if (ds.Tables[1].Rows.Count > 0) // mã dự án không có trong danh mục dự án
				{
					if (DalnoLio.StartupBase.M_LAN.Equals("V"))
						ShowError(ds.Tables[1], "ma_vv:H=Mã dự án", "Danh sách mã dự án không có trong danh mục dự án");
					else
						ShowError(ds.Tables[1], "ma_vv:H=Project code", "The project code is not in the list of projects");
					b = false;
				}
			}
			if (ds.Tables.Count > 2)
			{
				if (ds.Tables[2].Rows.Count > 0) // có dòng DVCS bỏ trống hoặc không có trong dmdvcs
				{
					if (DalnoLio.StartupBase.M_LAN.Equals("V"))
						ShowError(ds.Tables[2], "ma_dvcs:H=Mã ĐVCS", "Danh sách mã ĐVCS không có trong danh mục ĐVCS");
					else
						ShowError(ds.Tables[2], "ma_dvcs:H=Unit code", "Unit code list is not in the list of unit code");
					b = false;
				}
			}
			if (ds.Tables.Count > 3)
			{
				if (ds.Tables[3].Rows.Count > 0) // có dòng tk bỏ trống hoặc không có trong bảng dmtk_fa
				{
					if (DalnoLio.StartupBase.M_LAN.Equals("V"))
						ShowError(ds.Tables[3], "tk:H=Tài khoản", "Danh sách tài khoản không có trong danh mục tài khoản theo dõi số lũy kế của dự án");
					else
						ShowError(ds.Tables[3], "tk:H=Account", "List of no account in the chart of accounts to track cumulative number of projects");
					b = false;
				}
			}
			if (ds.Tables.Count > 4)
			{
				// Table 4 holds rows whose year is earlier than the year the books were opened.
				if (ds.Tables[4].Rows.Count > 0) // có dòng số liệu load trước năm nhỏ hơn năm mở sổ
				{
					if (DalnoLio.StartupBase.M_LAN.Equals("V"))
						ShowError(ds.Tables[4], "nam_ngay_ky1:H=Năm", "Danh sách năm nhỏ hơn năm mở sổ");
					else
						ShowError(ds.Tables[4], "nam_ngay_ky1:H=Year", "List of open windows in smaller");
					b = false;
				}
			}
			if (ds.Tables.Count > 5)
			{
				if (ds.Tables[5].Rows.Count > 0) // số liệu tk ghi nợ hoặc ghi có - số dư không phù hợp với tài khoản
				{
					// The layout here is the static C_GetDataExcel.StrBrowse string, not a
					// literal. The columns shown are whatever that string holds at call time.
					if (DalnoLio.StartupBase.M_LAN.Equals("V"))
						ShowError(ds.Tables[5], C_GetDataExcel.StrBrowse, "Số liệu lũy kế nợ hoặc có không phù hợp với tài khoản");
					else
						ShowError(ds.Tables[5], C_GetDataExcel.StrBrowse, "Data accumulated debt or inconsistent with the account");
					b = false;
				}
			}
			if (ds.Tables.Count > 6)
			{
				if (ds.Tables[6].Rows.Count > 0) // có dòng tk_du bỏ trống hoặc không có trong bảng dmtk
				{
					if (DalnoLio.StartupBase.M_LAN.Equals("V"))
						ShowError(ds.Tables[6], "tk_du:H=Tài khoản đối ứng", "Danh sách tài khoản đối ứng không có trong danh mục tài khoản");
					else
						ShowError(ds.Tables[6], "tk_du:H=Ref Account", "List of no ref account in the chart of accounts");
					b = false;
				}
			}
			#endregion
			return b;
		}
		/// <summary>
		/// Checks import results for vouchers dated before the opening period. Tables 1 to 5 are
		/// reported only when their first column has the expected name, while table 0 is checked by
		/// position alone.
		/// </summary>
		private static bool ShowError_IN06(DataSet ds)
		{
			#region[IN06]
			bool b = true;
			if (ds.Tables.Count > 0)
			{
				// Rows here have a voucher date that is not before the opening period, or an empty
				// date.
				if (ds.Tables[0].Rows.Count > 0) // có dòng ngay_ct lớn hơn ky1 hoặc ='' 
				{
					if (DalnoLio.StartupBase.M_LAN.Equals("V"))
						ShowError(ds.Tables[0], "ngay_ct:H=Ngày c.từ", "Ngày c.từ trong file excel phải nhỏ hơn kỳ mở sổ và không được bỏ trống");
					else
						ShowError(ds.Tables[0], "ngay_ct:H=Voucher date", "On evidence from the excel file must be smaller than the window opening and not be empty");
					b = false;
				}
			}
			if (ds.Tables.Count > 1)
			{
				// Requiring the first column to be "trung" means a table at index 1 with any other
				// first column is silently ignored, even if it has rows.
				if (ds.Tables[1].Rows.Count > 0 && ds.Tables[1].Columns[0].ColumnName == "trung") // có dòng số liệu trùng
				{
					if (DalnoLio.StartupBase.M_LAN.Equals("V"))
						ShowError(ds.Tables[1], "ngay_ct:H=Ngày c.từ;ma_kho:H=Mã kho;ma_vt:H=Mã vật tư;so_ct:H= Số c.từ", "Số liệu trùng trong file Excel");
					else
						ShowError(ds.Tables[1], "ngay_ct:H=Voucher date;ma_kho:H=Site code;ma_vt:H=Item code;so_ct:H=Voucher no.", "Duplicate data in Excel file");
					b = false;
				}
			}
			if (ds.Tables.Count > 2)
			{
				// The match is on "kho0", but the layout shows the ma_kho column, so the table is
				// expected to carry both.
				if (ds.Tables[2].Rows.Count > 0 && ds.Tables[2].Columns[0].ColumnName == "kho0") // có dòng ma_kho bỏ trống hoặc không có trong bảng kho
				{
					if (DalnoLio.StartupBase.M_LAN.Equals("V"))
						ShowError(ds.Tables[2], "ma_kho:H=Mã kho", "Danh sách mã kho không có trong danh mục kho hoặc không thuộc đơn vị cơ sở hiện thời");
					else
						ShowError(ds.Tables[2], "ma_kho:H=Site code", "List of code repositories is not in the list of repositories or non-current base unit");

					b = false;
				}
			}
			if (ds.Tables.Count > 3)
			{
				if (ds.Tables[3].Rows.Count > 0 && ds.Tables[3].Columns[0].ColumnName == "vt0") // có dòng ma_vt bỏ trống hoặc không có trong bảng vt
				{
					if (DalnoLio.StartupBase.M_LAN.Equals("V"))
						ShowError(ds.Tables[3], "ma_vt:H=Mã vật tư", "Danh sách mã vật tư không có trong danh mục vật tư");
					else
						ShowError(ds.Tables[3], "ma_vt:H=Item code", "List of supplies code is not in the list of materials");

					b = false;
				}
			}
			if (ds.Tables.Count > 4)
			{
				if (ds.Tables[4].Rows.Count > 0 && ds.Tables[4].Columns[0].ColumnName == "ma_vt") // có dòng ma_vt không phải vật tư NTXT
				{
					if (DalnoLio.StartupBase.M_LAN.Equals("V"))
						ShowError(ds.Tables[4], "ma_vt:H=Mã vật tư", "Danh sách mã vật không phải vật tư NTXT");
					else
						ShowError(ds.Tables[4], "ma_vt:H=Item code", "Code list is not material objects first in first out");

					b = false;
				}
			}
			if (ds.Tables.Count > 5)
			{
				if (ds.Tables[5].Rows.Count > 0 && ds.Tables[5].Columns[0].ColumnName == "ma_nt") // có dòng ma_nt bỏ trống hoặc không có trong danh mục  ngoại tệ
				{
					if (DalnoLio.StartupBase.M_LAN.Equals("V"))
						ShowError(ds.Tables[5], "ma_nt:H=Mã ngoại tệ", "Danh sách mã ngoại tệ không có trong danh mục ngoại tệ");
					else
						ShowError(ds.Tables[5], "ma_nt:H=Foreign currency code", "Currency code list is not in the list of foreign currencies");
					b = false;
				}
			}
			#endregion
			return b;
		}
		/// <summary>
		/// Checks staff import results. ShowTrung gets the whole DataSet plus two layouts: one for
		/// staff IDs and one for staff ID pairs with nested IDs. Its result becomes the starting
		/// value of b, and the position checks here begin at index 2.
		/// </summary>
		private static bool ShowError_TN01(DataSet ds)
		{
			#region[TN01]
			bool b = true;
			// Assigning b from ShowTrung replaces the initial true, so a duplicate reported there
			// already makes the method return false.
			if (DalnoLio.StartupBase.M_LAN.Equals("V"))
				b = ShowTrung(ds, "ma_ns:H=Mã nhân viên", "ma_ns_imex:H=Mã nhân viên;ma_ns_long:H=Mã nhân viên lồng");
			else
				b = ShowTrung(ds, "ma_ns:H=Staff ID", "ma_ns_imex:H=Staff ID;ma_ns_long:H=Nested Staff ID");
			if (ds.Tables.Count > 2)
			{
				// Table 2 lists department codes that are empty or not found in the department
				// list.
				if (ds.Tables[2].Rows.Count > 0) // có dòng bộ phận không trùng bỏ trống hoặc không có trong bảng nsdmbophan
				{
					if (DalnoLio.StartupBase.M_LAN.Equals("V"))
						ShowError(ds.Tables[2], "ma_bpns:H=Mã bộ phận", "Danh sách mã bộ phận không có trong danh mục bộ phận");
					else
						ShowError(ds.Tables[2], "ma_bpns:H=Department ID", "The department code is not in the parts list");
					b = false;
				}
			}
			if (ds.Tables.Count > 3)
			{
				if (ds.Tables[3].Rows.Count > 0) // có dòng DVCS bỏ trống hoặc không có trong dmdvcs
				{
					if (DalnoLio.StartupBase.M_LAN.Equals("V"))
						ShowError(ds.Tables[3], "ma_dvcs:H=Mã ĐVCS", "Danh sách mã ĐVCS không có trong danh mục ĐVCS");
					else
						ShowError(ds.Tables[3], "ma_dvcs:H=Unit code", "Unit code list is not in the list of unit code");
					b = false;
				}
			}
			if (ds.Tables.Count > 4)
			{
				if (ds.Tables[4].Rows.Count > 0) // Đối tượng cư trú không hợp lệ
				{
					if (DalnoLio.StartupBase.M_LAN.Equals("V"))
						ShowError(ds.Tables[4], "dt_cu_tru:H=Đối tượng cư trú", "Đối tượng cư trú không hợp lệ");
					else
						ShowError(ds.Tables[4], "dt_cu_tru:H=Resident", "Resident is not valid");
					b = false;
				}
			}
			if (ds.Tables.Count > 5)
			{
				if (ds.Tables[5].Rows.Count > 0) // Tính thuế TNCN không hợp lệ
				{
					if (DalnoLio.StartupBase.M_LAN.Equals("V"))
						ShowError(ds.Tables[5], "thue_ck:H=Tính thuế TNCN", "Tính thuế TNCN không hợp lệ");
					else
						ShowError(ds.Tables[5], "thue_ck:H=Taxable personal income", "Personal income tax is invalid");
					b = false;
				}
			}
			if (ds.Tables.Count > 6)
			{
				if (ds.Tables[6].Rows.Count > 0) // Ủy quyền quyết toán không hợp lệ
				{
					if (DalnoLio.StartupBase.M_LAN.Equals("V"))
						ShowError(ds.Tables[6], "uq_qt_ck:H=Ủy quyền quyết toán", "Ủy quyền quyết toán không hợp lệ");
					else
						ShowError(ds.Tables[6], "uq_qt_ck:H=Authorizing settlement", "Authorizing settlement invalid");
					b = false;
				}
			}
			if (ds.Tables.Count > 7)
			{
				if (ds.Tables[7].Rows.Count > 0) // Ký hợp đồng lao động hơn 3 tháng không hợp lệ
				{
					if (DalnoLio.StartupBase.M_LAN.Equals("V"))
						ShowError(ds.Tables[7], "hdld3thang:H = Ký hdld hơn 3 tháng", "Ký hợp đồng lao động hơn 3 tháng không hợp lệ");
					else
						ShowError(ds.Tables[7], "hdld3thang:H = Signing the contract to more than 3 months", "Signed labor contract is not valid for more than 3 months");
					b = false;
				}
			}
			if (ds.Tables.Count > 8)
			{
				if (ds.Tables[8].Rows.Count > 0) // Trạng thái không hợp lệ
				{
					if (DalnoLio.StartupBase.M_LAN.Equals("V"))
						ShowError(ds.Tables[8], "status:H=Trạng thái", "Trạng thái không hợp lệ");
					else
						ShowError(ds.Tables[8], "status:H=Status", "Invalid status");
					b = false;
				}
			}
			// DmIsOverWrite is on the left of the && operator, so it runs even when earlier checks
			// have already failed. If it returns false the result is false, whatever b held.
			b = DmIsOverWrite(ds) && b;
			#endregion
			return b;
		}
		/// <summary>
		/// Checks staff deduction import results using three tables read by position: unknown staff
		/// IDs, unknown deduction codes, and unit codes that are empty or not in the unit list.
		/// </summary>
		private static bool ShowError_TN02(DataSet ds)
		{
			#region[TN02]
			bool b = true;
			if (ds.Tables.Count > 0)
			{
				if (ds.Tables[0].Rows.Count > 0) // Không tìm được mã nhân viên
				{
					if (DalnoLio.StartupBase.M_LAN.Equals("V"))
						ShowError(ds.Tables[0], "ma_ns:H=Mã nhân viên", "Danh sách mã nhân viên không có trong danh mục nhân viên");
					else
						ShowError(ds.Tables[0], "ma_ns:H=Staff ID", "The code does not have staff in the staff list");
					b = false;
				}
			}
			// Each table is checked on its own, so more than one error list can be shown for the
			// same import before the method returns false.
			if (ds.Tables.Count > 1)
			{
				if (ds.Tables[1].Rows.Count > 0) // Không tìm được mã giảm trừ
				{
					if (DalnoLio.StartupBase.M_LAN.Equals("V"))
						ShowError(ds.Tables[1], "ma_gt:H=Mã giảm trừ", "Danh sách mã giảm trừ không có trong danh mục giảm trừ");
					else
						ShowError(ds.Tables[1], "ma_gt:H=Deduction code", "The losers in the portfolio but no reduction");
					b = false;
				}
			}
			if (ds.Tables.Count > 2)
			{
				if (ds.Tables[2].Rows.Count > 0) // có dòng DVCS bỏ trống hoặc không có trong dmdvcs
				{
					if (DalnoLio.StartupBase.M_LAN.Equals("V"))
						ShowError(ds.Tables[2], "ma_dvcs:H=Mã ĐVCS", "Danh sách mã ĐVCS không có trong danh mục ĐVCS");
					else
						ShowError(ds.Tables[2], "ma_dvcs:H=Unit code", "Unit code list is not in the list of unit code");
					b = false;
				}
			}
			#endregion
			// Returns true only when none of the three tables exists with rows. Unlike the lot
			// import, nothing here asks the user or writes to the database.
			return b;
		}
		#endregion
	}
	#endregion
}

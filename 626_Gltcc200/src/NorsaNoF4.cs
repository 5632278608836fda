/*
 * Imports an Excel sheet of report-line definitions into dmmaubcct for the report template in the
 * row given to the constructor. On OK, the chosen file is copied to a temp folder and read through
 * the Jet OLE DB provider into a table named DataExcel. Blank rows and unnamed columns are dropped
 * and columns are renamed from their headers, then the table is paired with the column schema of
 * imexdmmaubcct as StrucImex. Dates are reformatted and, when the code box holds 2, text cells are
 * remapped character by character. Check validates codes and accounts; UploadTable replaces the
 * template's rows and, if any insert fails, removes them all and lists the failed rows.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using SmErrorLib;
using LorlaNor;
using SmReport;
using JalroTra;
using System.Data.SqlTypes;
using Microsoft.Win32;
using static JalroTra.StartupBase;

namespace Gltcc200
{
	public partial class NorsaNoF4 : FormFilter
	{
		private bool bResult = false;
		/// <summary>
		/// Its file_maubc value keys both the delete of old rows and the mau_bc column written into
		/// every inserted row.
		/// </summary>
		public DataRowView _rowInfo = null;
		/// <summary>
		/// Copied from txtBANGMA on OK; GetData reads the text box itself rather than this field.
		/// </summary>
		public string bangma = "";
		public string Ten_file = "";

		/// <summary>
		/// The two strings are index-aligned: the character at position n of TCNV3String is
		/// replaced by the character at position n of UnicodeString, so both must keep the same
		/// length and order.
		/// </summary>
		public static string TCNV3String = "ÊÈèÉÌéÐÒÕúóÓÔíÝáãìõâêòµ¸¶·¹¨»¾¼½Æ©ÇË®ÎÏÑªÖ×ØÜÞßäôù«åæç¬ëîïñ\u00ADøö÷ýûüþ¡¢§£¤¥¦";
		public static string UnicodeString = "ấẩốẫèộéềếỳúểễớíỏóỡừõờũàáảãạăằắẳẵặâầậđẻẽẹêệìỉĩịòọụựôồổỗơởợùủưứửữýỷỹỵĂÂĐÊÔƠƯ";
		
		public NorsaNoF4(DataRowView drv)
		{
			this.InitializeComponent();
			this.txtFileName.Focus();
			_rowInfo = drv;
			SysFunc.LoadIcon(this);
		}
		
		#region Event

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            if (txtFileName.Text.Trim() == "")
            {
                ExMessageBox.Show(615, SysObj, string.Format("Chưa chọn file excel!", txtFileName.Text),
                     "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtFileName.Focus();
                return;
            }
            if (!File.Exists(txtFileName.Text))
            {
                ExMessageBox.Show(620, SysObj, string.Format("Tập tin [{0}] không tồn tại!", txtFileName.Text),
                    "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtFileName.Focus();
                return;
            }
            // CreateDirectory does nothing when the folder already exists, so repeated imports
            // reuse it.
            Directory.CreateDirectory(Environment.GetEnvironmentVariable("Temp") + "\\" + "ExcelImport" + "\\");
            // The copy takes its file name from the path in the text box, whether that path was
            // picked with the browse button or typed by hand.
            string TempPath = Environment.GetEnvironmentVariable("Temp") + "\\" + "ExcelImport" + "\\" + Path.GetFileName(txtFileName.Text).Trim();
            string strPatch = txtFileName.Text;
            // Overwrites any earlier copy with the same file name, so the import always reads the
            // current contents of the chosen file.
            File.Copy(strPatch, TempPath, true);
            if (File.Exists(TempPath))
            {
                FileInfo fileInfo = new FileInfo(TempPath);
                // File.Copy keeps the source attributes, so a read-only source gives a read-only
                // copy; the flag is cleared on the copy only.
                if (fileInfo.IsReadOnly)
                    fileInfo.IsReadOnly = false;
            }
                bangma = txtBANGMA.Text.Trim();
                // GetData returns null when the sheet, its headers or the schema cannot be read;
                // for most of these a more specific message has already been shown.
                DataSet ds = GetData(TempPath);
                if (ds == null)
                {
                    ExMessageBox.Show(620, SysObj, "Không thể tải file excel!", "",
                                     MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return;
                }
                // Check shows its own message and stops at the first bad row, so nothing is
                // deleted or inserted unless every row passes.
                if (!Check(ds)) return;
                
                // The form closes only on success; on failure it stays open with the same path so
                // the file can be corrected and loaded again.
                bool iRet = UploadTable("dmmaubcct", ds, "");
                if (!iRet)
                    ExMessageBox.Show(621, SysObj, "Không thể đưa dữ liệu vào chương trình!", "",
                                     MessageBoxButton.OK, MessageBoxImage.Asterisk);
                else
                {
                    ExMessageBox.Show(622, SysObj, "Chương trình đã thực hiện xong!", "",
                                     MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    this.Close();
                }
        }

        /// <summary>
        /// Walks DataExcel rows in order and returns false at the first broken rule, naming the row
        /// by ma_so. in_ck, bold and giam_tru must parse as 0 or 1, kind as 1, 2 or 3, and an empty
        /// cell fails. tk_no and tk_co, when not empty, are comma lists where each entry must match
        /// at least one dmtk.tk under LIKE, so one query runs per entry. Every column read here
        /// must exist in DataExcel, since indexing a missing column throws.
        /// </summary>
        public bool Check(DataSet ds)
        {
            string[] ArrTk;

            foreach (DataRow dr in ds.Tables["DataExcel"].Rows)
            {
                // tk dinh khoan

                if (!IsCode(dr["in_ck"], 0, 1))
                {
                    ExMessageBox.Show(624, SysObj, string.Format("Khai báo sai 'In báo cáo' cho chỉ tiêu: [{0}]!", dr["ma_so"]),
                        "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return false;
                }
                if (!IsCode(dr["bold"], 0, 1))
                {
                    ExMessageBox.Show(626, SysObj, string.Format("Khai báo sai 'Kiểu chữ đậm' cho chỉ tiêu: [{0}]!", dr["ma_so"]),
                        "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return false;
                }
                if (!IsCode(dr["kind"], 1, 2, 3))
                {
                    ExMessageBox.Show(629, SysObj, string.Format("Khai báo sai 'Cách tính' cho chỉ tiêu: [{0}]!", dr["ma_so"]),
                        "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return false;
                }
                if (!IsCode(dr["giam_tru"], 0, 1))
                {
                    ExMessageBox.Show(671, SysObj, string.Format("Khai báo sai 'Trừ đi giảm trừ' cho chỉ tiêu: [{0}]!", dr["ma_so"]),
                        "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return false;
                }
                if (dr["tk_no"] != DBNull.Value && !string.IsNullOrEmpty(dr["tk_no"].ToString()))
                {
                
                    // Entries are not trimmed, so "111, 112" queries "111" and " 112" with its
                    // leading space.
                    ArrTk = dr["tk_no"].ToString().Split(new char[] { ',' });
                    foreach (string tk_ in ArrTk)
                    {
                        string tk= tk_;
                        SqlCommand cmd = new SqlCommand("SELECT 1 FROM dmtk WHERE tk LIKE @tk");
                        cmd.Parameters.AddWithValue("@tk", tk);
                        if (SysObj.ExcuteReader(cmd).Tables[0].Rows.Count == 0)
                        {
                            ExMessageBox.Show(672, SysObj, string.Format("Khai báo sai 'Các tk nợ' cho chỉ tiêu: [{0}]!", dr["ma_so"]),
                            "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            return false;
                        }
                    }
                }
                if (dr["tk_co"] != DBNull.Value && !string.IsNullOrEmpty(dr["tk_co"].ToString()))
                {

                    ArrTk = dr["tk_co"].ToString().Split(new char[] { ',' });
                    foreach (string tk_ in ArrTk)
                    {
                        string tk = tk_;
                        SqlCommand cmd = new SqlCommand("SELECT 1 FROM dmtk WHERE tk LIKE @tk");
                        cmd.Parameters.AddWithValue("@tk", tk);
                        if (SysObj.ExcuteReader(cmd).Tables[0].Rows.Count == 0)
                        {
                            ExMessageBox.Show(672, SysObj, string.Format("Khai báo sai 'Các tk có' cho chỉ tiêu: [{0}]!", dr["ma_so"]),
                            "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            return false;
                        }
                    }
                }
             }
            return true;
        }

		/// <summary>
		/// Example: value "2" with codes {0, 1} parses to 2, which is not listed, so false; DBNull,
		/// "x" and "1.0" also give false because short.TryParse rejects them.
		/// </summary>
		private static bool IsCode(object value, params short[] codes)
		{
			short code;
			return value != DBNull.Value && short.TryParse(value.ToString(), out code) && codes.Contains(code);
		}

		/// <summary>
		/// Deletes the template's existing rows, stamps each DataExcel row and inserts it;
		/// strbrowse is appended to the column spec of the error grid.
		/// </summary>
		public bool UploadTable(string tableName, DataSet db, string strbrowse)
		{
			string strMess = "";

			//Xóa dữ liệu mẫu ở table mục đích
			DeleteTableOld(tableName);

			// phat sinh cot
			db.Tables["DataExcel"].Columns.Add("mau_bc");
			// Adding a name that already exists throws, so the sheet must not already carry
			// mau_bc, user_id, date, time, user_id0, date0 or time0 columns.
			db.Tables["DataExcel"].Columns.Add("user_id", typeof(int));
			db.Tables["DataExcel"].Columns.Add("date", typeof(DateTime));
			db.Tables["DataExcel"].Columns.Add("time");
			db.Tables["DataExcel"].Columns.Add("user_id0", typeof(int));
			db.Tables["DataExcel"].Columns.Add("date0", typeof(DateTime));
			db.Tables["DataExcel"].Columns.Add("time0");

			// Tao bang luu tru du lieu dong loi
			DataTable tbError = db.Tables["DataExcel"].Clone();
			// The clone has the same columns in the same order, so copying ItemArray fills all but
			// ly_do, which is then set to the server message.
			tbError.Columns.Add("ly_do");

			foreach (DataRow dr in db.Tables["DataExcel"].Rows)
			{
				// Each row gets its own connection, closed in finally, and each insert takes
				// effect at once; rows stored before a failure stay until the cleanup delete
				// below.
				SqlConnection connection = new SqlConnection(GetConnectionString(10000));
				connection.Open();

				try
				{
					// phat sinh gia tri cot
					dr["mau_bc"] = _rowInfo["file_maubc"];
					dr["date"] = DateTime.Now.Date;
					dr["time"] = DateTime.Now.ToString("HH:mm:ss");
					// The user id comes from the first row of UserInfo, and the creator and
					// modifier stamps get the same date, time and user.
					dr["user_id"] = int.Parse(SysObj.UserInfo.Rows[0]["user_id"].ToString()); ;
					dr["date0"] = DateTime.Now.Date;
					dr["time0"] = DateTime.Now.ToString("HH:mm:ss");
					dr["user_id0"] = int.Parse(SysObj.UserInfo.Rows[0]["user_id"].ToString());

					//Tra ve doi tuong thuc thi
					SqlCommand cmd = GetUploadCommand(tableName, dr);
					cmd.Connection = connection;
					//Thuc thi cau lenh
					cmd.ExecuteNonQuery();
				}
				catch (SqlException sqlEx)
				{
					// Only SqlException rows are collected for display; other exceptions are only
					// logged, so such a row is neither inserted nor listed.
					strMess += sqlEx.Message + "\n";
					DataRow row = tbError.NewRow();
					row.ItemArray = dr.ItemArray;
					row["ly_do"] = sqlEx.Message;
					tbError.Rows.Add(row);
				}
				catch (Exception ex)
				{
					ErrorLog.CatchMessage(ex);
				}
				finally
				{
					connection.Close();
				}
			}

			if (tbError.Rows.Count > 0)
			{
				// Deleting the template's rows again removes the inserts that did succeed, so a
				// failed import leaves no rows for this template.
				DeleteTableOld(tableName);

				LorlaNor.SM.FormBrowse.FormBrowse fg = new
                LorlaNor.SM.FormBrowse.FormBrowse(
                     SysObj,
                     tbError.DefaultView,
                     ((M_LAN.Equals("V") ? "ly_do:H=Lý do lỗi:300;" : 
                     "ly_do:H=Error description:300;") + strbrowse));
                // The title and the ly_do header follow M_LAN, with V choosing the Vietnamese
                // text.
                fg.frmBrw.Title = M_LAN.Equals("V") ? "So lieu loi" : "The data errors";
				((JalroTra.Form)fg.frmBrw).LanguageID = "WelroTorCt_5";
				fg.ShowDialog();
				return false;
			}
			else
				return true;
		}

		private SqlCommand GetUploadCommand(string tableName, DataRow row)
		{
			string strField = "";
			string strParam = "";
			SqlCommand cmd = new SqlCommand();


			for (int i = 0; i < row.Table.Columns.Count; i++)
			{
				string field = row.Table.Columns[i].ColumnName.Trim();
				string column = "[" + field.Replace("]", "]]") + "]";
				string param = string.Format("@p{0}", i);

				if (strField == "")
				{
					strField = column;
					strParam = param;
				}
				else
				{
					strField += "," + column;
					strParam += "," + param;
				}
				cmd.Parameters.Add(new SqlParameter(param, row[field]));

				cmd.CommandText = string.Format("INSERT INTO {0} ({1}) VALUES ({2})", tableName, strField, strParam);
			}

			return cmd;
		}
		/// <summary>
		/// Removes every row of tableName whose mau_bc equals the template's file_maubc, on its own
		/// connection.
		/// </summary>
		private void DeleteTableOld(string tableName)
		{
			SqlConnection connection = new SqlConnection(GetConnectionString(10000));
			connection.Open();
			SqlCommand cmd1 = new SqlCommand();
			cmd1.CommandText = string.Format("Delete from {0} " +
			" WHERE mau_bc = @mau_bc", tableName);
			cmd1.Parameters.AddWithValue("@mau_bc", _rowInfo["file_maubc"]);
			cmd1.Connection = connection;
			cmd1.ExecuteNonQuery();
			connection.Close();
		}
		/// <summary>
		/// Appends a Connect Timeout in seconds only when the stored string has no timeout; 10000
		/// adds ";Connect Timeout = 10000". Any exception is logged and gives an empty string.
		/// </summary>
		public static string GetConnectionString(int _time)
		{
			string strCon = "";
			DataSet tableCon = new DataSet();
			try
			{
				strCon = SysObj.M_ConnectString;
				if (!strCon.ToUpper().Contains("TIMEOUT"))
					strCon += ";Connect Timeout = " + _time;
			}
			catch (Exception ex)
			{
				ErrorLog.CatchMessage(ex);
				return "";
			}
			return strCon;
		}

		/// <summary>
		/// Returns a DataSet holding DataExcel and StrucImex, or null when either is missing or a
		/// conversion throws, such as a short year in ConverDateTime.
		/// </summary>
		public DataSet GetData(string _tempPath)
		{
			DataSet rs = new DataSet();
			try
			{
				//Lay data tu file excel
                DataTable tbImport = GetDataFromExcel(_tempPath);

				//Lay cau truc cua table dich
                DataTable tbStructTable = GetStructTable("imexdmmaubcct");
				if (tbImport == null || tbStructTable == null)
					return null;
				//Tao ra DataSet voi 2 table: Cau truc va du lieu
				rs.Tables.Add(tbImport.Copy());
				rs.Tables.Add(tbStructTable.Copy());

				//Convert Tcvn3 to Unicode
				ConverDateTime(ref rs);
				// The TCVN3-to-Unicode remap runs only when the code box holds 2; any other value
				// leaves text as read.
				if (txtBANGMA.Text.Trim() == "2")
					ConverFont(ref rs);
			}
			catch (Exception ex)
			{
				ExMessageBox.Show(689, SysObj, "[" + ex.Message + "]", "",
						 MessageBoxButton.OK, MessageBoxImage.Asterisk);
				return null;
			}
			return rs;
		}

		/// <summary>
		/// Converts a cell only when its column appears in StrucImex with a
		/// character_maximum_length that parses and is not -1; columns whose length is empty fail
		/// the parse and are skipped. Converted text is trimmed, and a cell that trims to empty is
		/// left as it was.
		/// </summary>
		public void ConverFont(ref DataSet dtImport)
		{
			for (int iRow = 0; iRow < dtImport.Tables["DataExcel"].Rows.Count; iRow++)
			{
				for (int iCol = 0; iCol < dtImport.Tables["DataExcel"].Columns.Count; iCol++)
				{
					DataRow[] dr = dtImport.Tables["StrucImex"].Select(
					   "column_name = '" + dtImport.Tables["DataExcel"].Columns[iCol] + "'");
					if (dr.Length > 0)
					{
						int length = 0;
						if (int.TryParse(dr[0]["character_maximum_length"].ToString(), out length))
						{
							if (length != -1)
							{
								string text = ConvertTcvn3ToUnicode(dtImport.Tables["DataExcel"].Rows[iRow][iCol].ToString().Trim());
								if (string.IsNullOrEmpty(text))
									continue;
								dtImport.Tables["DataExcel"].Rows[iRow][iCol] = text;
							}
						}                        
					}
				}
			}
		}
		/// <summary>
		/// Collects the distinct mapped characters of the input and replaces every occurrence of
		/// each through the whole string. The order from GetAllChar, ascending table position,
		/// fixes which replacement runs first, which matters if an output character also occurs
		/// later in TCNV3String.
		/// </summary>
		public string ConvertTcvn3ToUnicode(string input)
		{
			input = input.Trim();
			List<char> chars = GetAllChar(input);
			int CharsCount = chars.Count();
			for (int i = 0; i < CharsCount; i++)
			{
				int extraN = TCNV3String.IndexOf(chars[i]);
				if (extraN < 0)
				{
					continue;
				}
				input = input.Replace(TCNV3String[extraN], UnicodeString[extraN]);
			}
			return input;
		}
		/// <summary>
		/// Returns each distinct character of s that occurs in TCNV3String, sorted by its position
		/// there with a swap sort; characters at positions 5, 2, 5 give the list of position 2 then
		/// position 5.
		/// </summary>
		public static List<char> GetAllChar(string s)
		{
			List<char> List = new List<char>();
			int num = s.Length;
			for (int i = 0; i < num; i++)
				if (!List.Contains(s[i]) && TCNV3String.Contains(s[i]))
					List.Add(s[i]);

			int List_count = List.Count;
			for (int i = 0; i < List_count - 1; i++)
			{
				for (int j = i + 1; j < List_count; j++)
					if (TCNV3String.IndexOf(List[i]) > TCNV3String.IndexOf(List[j]))
					{
						char temp = List[i];
						List[i] = List[j];
						List[j] = temp;
					}
			}
			return List;
		}
		/// <summary>
		/// For smalldatetime columns whose cell is not already a DateTime, spaces are stripped, "/"
		/// becomes "-" and the text is split; with three parts it is read as day-month-year and
		/// written as yyyyMMdd. Example: "5/3/2021" splits to 5, 3, 2021 and becomes "20210305". A
		/// DBNull cell yields one part and is left alone; a year part under four characters throws.
		/// </summary>
		private void ConverDateTime(ref DataSet dtImport)
		{
			for (int iRow = 0; iRow < dtImport.Tables["DataExcel"].Rows.Count; iRow++)
			{
				for (int iCol = 0; iCol < dtImport.Tables["DataExcel"].Columns.Count; iCol++)
				{
					DataRow[] dr = dtImport.Tables["StrucImex"].Select(
						"column_name = '" + dtImport.Tables["DataExcel"].Columns[iCol] + "'");
					if (dr.Length > 0)
					{
						//Syvario chuoi thanh ngay thang
						if (dr[0]["data_type"].ToString().Trim() == "smalldatetime" &&
							!dtImport.Tables["DataExcel"].Rows[iRow][iCol].GetType().FullName.Equals("System.DateTime"))
						{
							string[] dateTemp = dtImport.Tables["DataExcel"].Rows[iRow][iCol].ToString().Replace(" ", "")
								.Replace("/", "-").Split('-');
							if (dateTemp.Length == 3)
							{
								dtImport.Tables["DataExcel"].Rows[iRow][iCol] =
									dateTemp[2].Substring(0, 4) +
									(dateTemp[1].Length > 1 ? dateTemp[1] : ("0" + dateTemp[1])) +
									(dateTemp[0].Length > 1 ? dateTemp[0] : ("0" + dateTemp[0]));
							}
						}
					}
				}
			}
		}
		/// <summary>
		/// Matches table_name with LIKE and renames the first result StrucImex; an empty name gives
		/// null. An unknown table gives an empty table, so no column matches and no conversion
		/// happens.
		/// </summary>
		public DataTable GetStructTable(string tableName)
		{
			if (tableName == null || tableName == "")
				return null;
			// lay cau truc bang
			SqlCommand cmd = new SqlCommand();
			cmd.CommandText +=
				"SELECT * FROM information_schema.columns WHERE table_name like @table_name";
			cmd.Parameters.AddWithValue("@table_name", tableName.Trim());

			DataSet ds = SysObj.ExcuteReader(cmd);

			if (ds == null || ds.Tables.Count == 0)
				return null;
			ds.Tables[0].TableName = "StrucImex";
			return ds.Tables[0];
		}
		/// <summary>
		/// Opens the file as Excel 8.0 with HDR=Yes, so the first sheet row becomes column names,
		/// and IMEX=1 for mixed-type columns. Only the first table listed by the schema is read,
		/// because the loop breaks after one fill.
		/// </summary>
		public DataTable GetDataFromExcel(string _fileName)
		{  
			string strHDR = "Yes";
			string strConn = "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + _fileName +
								 ";Extended Properties=\"Excel 8.0;HDR=" + strHDR + ";IMEX=1\"";
			DataSet ds = new DataSet();

			// Khong xac dinh dung ten sheet
			using (OleDbConnection conn = new OleDbConnection(strConn))
			{
				#region Open excel
				try
				{
					conn.Open();
				}
				catch (Exception err)
				{
					ExMessageBox.Show(670, SysObj, "[" + err.Message + "]", "",
						 MessageBoxButton.OK, MessageBoxImage.Asterisk);
					return null;
				}
				#endregion Open excel

				#region Lấy tên sheet
				try
				{
					DataTable dtExcelSchema = conn.GetOleDbSchemaTable(
								OleDbSchemaGuid.Tables, new object[] { null, null, null, "TABLE" });
					string strSheetName;
					OleDbCommand cmd;
					DataTable dt;
					foreach (DataRow dr in dtExcelSchema.Rows)
					{
						strSheetName = dr["TABLE_NAME"].ToString();
						cmd = new OleDbCommand("SELECT * FROM [" + strSheetName + "]", conn);
						cmd.CommandType = CommandType.Text;
						dt = new DataTable(strSheetName);
						ds.Tables.Add(dt);
						OleDbDataAdapter da = new OleDbDataAdapter(cmd);
						da.Fill(dt);
						break;
					}
				}
				catch (Exception err)
				{
					ExMessageBox.Show(675, SysObj, "[" + err.Message + "]", "",
					 MessageBoxButton.OK, MessageBoxImage.Asterisk);
					conn.Close();
					return null;
				}

				conn.Close();
				#endregion Lấy tên sheet
			}
			#region   Xóa Các Dòng Và Cột Thiếu Hay Trống
			// No sheet found means nothing was read, and the caller gets null.
			if (ds.Tables.Count == 0)
				return null;
			DataTable dt1 = XoaDongTrang(ds.Tables[0]);
			XoaCotTrang(ref dt1);
			dt1.TableName = "DataExcel";

			return SetColumnName(dt1);
			#endregion
		}

		/// <summary>
		/// Removes columns named F followed by digits, such as F3, which is what the provider names
		/// a column with an empty header; "F" alone is kept because an empty suffix does not parse.
		/// Setting i to -1 restarts the scan after each removal, since indexes shift.
		/// </summary>
		public static void XoaCotTrang(ref DataTable tbExcel)
		{

			string str = "";
			int iR = 0;
			for (int i = 0; i < tbExcel.Columns.Count; i++)
			{
				str = tbExcel.Columns[i].ColumnName.Trim();
				if (str.IndexOf("F") == 0 && int.TryParse(str.Substring(1, str.Length - 1), out iR))
				{
					tbExcel.Columns.Remove(str);
					i = -1;
				}
			}

		}
		/// <summary>
		/// Copies into a clone only the rows with at least one non-blank cell; blEmty turns true
		/// when such a cell is found.
		/// </summary>
		public static DataTable XoaDongTrang(DataTable tbExcel)
		{

			bool blEmty = false;
			DataTable tb_ = tbExcel.Clone();
			for (int i = 0; i < tbExcel.Rows.Count; i++)
			{
				blEmty = false;
				for (int j = 0; j < tbExcel.Columns.Count; j++)
				{
					if (tbExcel.Rows[i][j].ToString().Trim() != "")
					{
						blEmty = true;
						break;
					}
				}
				if (blEmty)
				{
					tb_.ImportRow(tbExcel.Rows[i]);
				}

			}
			return tb_;
		}

		/// <summary>
		/// Each header must contain parentheses, and the text between the last "(" and the last ")"
		/// becomes the column name, so "Mã số (ma_so)" becomes "ma_so". A header missing either
		/// bracket shows a message and gives null; ")" before "(" makes Substring throw, which is
		/// caught the same way.
		/// </summary>
		private static DataTable SetColumnName(DataTable tb)
		{
			try
			{
				for (int i = 0; i < tb.Columns.Count; i++)
				{
					string colName = tb.Columns[i].ColumnName.ToString();
					int iStr = colName.LastIndexOf('(');
					int iEnd = colName.LastIndexOf(')');

					if (iStr == -1 || iEnd == -1)
					{
						ExMessageBox.Show(680, SysObj, string.Format("Tên cột << [{0}] >> trong file  excel " +
							"không đúng định dạng!", colName), "",
						 MessageBoxButton.OK, MessageBoxImage.Asterisk);
						return null;
					}
					string ColName = colName.Substring(iStr + 1, iEnd - iStr - 1).Trim();
					tb.Columns[i].ColumnName = ColName;
				}
			}
			catch (Exception e)
			{
				ExMessageBox.Show(687, SysObj, "[" + e.Message + "]", "",
						 MessageBoxButton.OK, MessageBoxImage.Asterisk);

				return null;
			}

			return tb;
		}

		/// <summary>
		/// Hien thi Dialog
		/// </summary>
		/// <returns>Tra ve True neu click vao button Ok, nguoc lai False</returns>
		public bool ShowDialog()
		{
			base.ShowDialog();
			return bResult;
		}

		/// <summary>
		/// Lay tieu de cua Template Excel
		/// </summary>
		private string TemplateTitle
		{
			get
			{
				DataRowView dr = this.DataContext as DataRowView;
				// Chooses ten when M_LAN is V and ten2 otherwise, from the row bound as
				// DataContext.
				return M_LAN.Equals("V") ? dr["ten"].ToString().Trim() : dr["ten2"].ToString().Trim();
			}
		}



		#endregion

		#region Event control

		/// <summary>
		/// Temporarily sets the current directory to the folder of a typed path so the dialog opens
		/// there, and restores it afterward. Cancelling leaves the text box unchanged, and Ten_file
		/// is set only when a file is picked.
		/// </summary>
		private void btnOpen_Click(object sender, RoutedEventArgs e)
		{
			//Thiết lập đường dẫn file tương đối
			string path = Environment.CurrentDirectory;

			string strPathName = txtFileName.Text;
			string strFileName = ""; //tên file nếu có
			//Lay tu path nguoi xai
			if (strPathName.Trim() != "")
			{
				strPathName = Path.GetDirectoryName(txtFileName.Text);
				if (strPathName.Trim() != "" && Directory.Exists(strPathName))
					Environment.CurrentDirectory = strPathName;
				strFileName = Path.GetFileName(txtFileName.Text);
			}

			Microsoft.Win32.OpenFileDialog fileDialog = new Microsoft.Win32.OpenFileDialog();
			fileDialog.FileName = strFileName;
			fileDialog.Filter = "Microsoft excel (*.Xls)|*.xls";
			if (fileDialog.ShowDialog() == true)
			{
				txtFileName.Text = fileDialog.FileName;
                Ten_file = fileDialog.SafeFileName;
			}
			Environment.CurrentDirectory = path;

		}

		/// <summary>
		/// Refreshes the template into Excel-Mau under the startup path, copies it to the chosen
		/// location and opens the copy; cancelling leaves saveUrl empty, so nothing opens.
		/// </summary>
		private void btnXuatMau_Click(object sender, RoutedEventArgs e)
		{
            SysObj.SynchroFile(".\\Excel-Mau", "GLTCC200.xls");
            string filePath = SysObj.M_StartUp_Path + "Excel-Mau\\GLTCC200.xls";

            SaveFileDialog saveFileDialog = new SaveFileDialog();
            saveFileDialog.Filter = "Excel 2003 (.xls)|*.xls";
            string saveUrl = "";
            if (saveFileDialog.ShowDialog() == true)
            {
                saveUrl = saveFileDialog.FileName;
                try
                {
                    File.Copy(filePath, saveUrl, true);
                }
                catch (Exception e1) //neu view khong duoc
                {
                    ExMessageBox.Show(125, SysObj, "[" + e1.Message + "]", "",
                             MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return;
                }
            }
            if (File.Exists(saveUrl)) Process.Start(saveUrl);
		}

		private void btnXemMau_Click(object sender, RoutedEventArgs e)
		{
            // Refreshes the sample and opens it in place with the program the system associates
            // with .xls.
            SysObj.SynchroFile(".\\Excel-Mau", "GLTCB200.xls");
            string filePath = SysObj.M_StartUp_Path + "Excel-Mau\\GLTCB200.xls";
			if (File.Exists(filePath)) Process.Start(filePath);
		}

		private void btnView_Click(object sender, RoutedEventArgs e)
		{
			// Opens the chosen file with its associated program, only when the path in the box
			// exists.
			if (File.Exists(txtFileName.Text)) Process.Start(txtFileName.Text); //view file
		}

		#endregion

	}
}

/*
 * A WPF window that gathers a feedback report, checks it, stores it through `StartUp.fastfb` and
 * e-mails it as HTML. The report holds a feedback kind, a usage level, free text, an optional
 * attachment and contact details. The constructor first tests name resolution; if that fails, the
 * window closes as soon as it loads. Otherwise it builds the SMTP client and hooks `Loaded`, which
 * reads the company name and the user's contact row from the database. Sending runs `CheckValid`,
 * then `sent_mail`, which calls `insert_feedback` before building one message per recipient;
 * `get_mess` relies on the attachment name that `insert_feedback` generates. The history action
 * opens a URL signed with a SHA-1 hash of the hashed company name, a random code and `privatekey`.
 */
using Microsoft.Win32;
using JalroTra;
using LorlaNor;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Mail;
using System.Security.Cryptography;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Navigation;

namespace SMFeedBack
{
	public partial class frmFeedBack : Form
	{
		/// <summary>
		/// Backing store for `description`, registered with an empty-string default.
		/// </summary>
		public static DependencyProperty DesProperty = DependencyProperty.Register("description", typeof(string), typeof(frmFeedBack), new UIPropertyMetadata(""));

		private string title_;

		private SmtpClient Smtp;

		private FrmWaiting wait;

		/// <summary>
		/// `privatekey` and `link` are set only when the connection check passes; `xemlichsu`
		/// combines them into the history URL.
		/// </summary>
		private string privatekey;

		private string link;

		/// <summary>
		/// Stays empty until `SMFeedBack_Loaded` reads row 1 of the registration table. It then
		/// feeds the mail body, the Reply-To display name and the MD5 company id.
		/// </summary>
		private string M_TEN_CTY;

		private string M_DIA_CHI;

		private Random random;

		/// <summary>
		/// `strchucnang` and `strgopy` are filled by `get_mess` from the checked radio button's
		/// caption; if none is checked, they keep their earlier value.
		/// </summary>
		private string strchucnang;

		private string strgopy;

		private string menunameDefaule;

		/// <summary>
		/// Generated upload name, written by `insert_feedback` and read by `get_mess` to build the
		/// attachment link.
		/// </summary>
		private string ten_fileAtt;

		/// <summary>
		/// Fallback user name for the history URL when the name box is blank.
		/// </summary>
		private string userFeed;

		/// <summary>
		/// Set when Escape goes down and read on the following key release.
		/// </summary>
		private bool isEsc;

		public string description
		{
			get
			{
				return (string)GetValue(DesProperty);
			}
			set
			{
				SetValue(DesProperty, value);
			}
		}

		public frmFeedBack()
		{
			title_ = "Gửi phản hồi lỗi hoặc yêu cầu cải tiến phần mềm Vendora Ledger cho VENDORA";
			M_TEN_CTY = string.Empty;
			M_DIA_CHI = string.Empty;
			random = new Random();
			strchucnang = string.Empty;
			strgopy = string.Empty;
			menunameDefaule = "Màn hình chính";
			ten_fileAtt = string.Empty;
			userFeed = string.Empty;
			isEsc = false;
			InitializeComponent();
			// On a failed lookup, `Close` is deferred to `Loaded`, so the window closes as soon as
			// it is shown. The early return leaves `Smtp`, `privatekey` and `link` unset, and
			// `SMFeedBack_Loaded` is never attached.
			if (!HasConnection())
			{
				ExMessageBox.Show(-1, StartupBase.SysObj, "Vui lòng kiểm tra kết nối internet!", "Vendora Ledger 11 .NET", MessageBoxButton.OK, MessageBoxImage.Asterisk);
				base.Loaded += delegate
				{
					Close();
				};
				return;
			}
			privatekey = "<FEEDBACK_PRIVATE_KEY>";
			link = "http://feedback.vendora.example/feedback/index.php";
			// Host code 1 or 2 selects a server; any other code leaves `Smtp` null.
			Smtp = CreateSmtp(Info.fromAddress, Info.fromPass, Info.host);
			base.Title = SysFunc.Cat_Dau(title_);
			base.Loaded += SMFeedBack_Loaded;
			SysFunc.LoadIcon(this);
		}

		private void txtContent_PreviewKeyDown(object sender, KeyEventArgs e)
		{
			// Only Enter pressed while Alt is held is intercepted; plain Enter keeps its default
			// behaviour.
			if ((Keyboard.IsKeyDown(Key.LeftAlt) || Keyboard.IsKeyDown(Key.RightAlt)) && Keyboard.IsKeyDown(Key.Return))
			{
				TextBox textBox = sender as TextBox;
				textBox.SelectedText = Environment.NewLine;
				textBox.SelectionStart += Environment.NewLine.Length;
				textBox.SelectionLength = 0;
				e.Handled = true;
			}
		}

		private void btnGui_Click(object sender, RoutedEventArgs e)
		{
			if (CheckValid())
			{
				sent_mail();
			}
		}

		private void btnDong_Click(object sender, RoutedEventArgs e)
		{
			Close();
		}

		/// <summary>
		/// Checks run in on-screen order and stop at the first failure, which shows a message and
		/// focuses the control at fault. The attachment is optional: its path is checked for
		/// existence only when the box is not empty.
		/// </summary>
		private bool CheckValid()
		{
			if (rdbYCT.IsChecked == false && rdbTTN.IsChecked == false && rdbTBL.IsChecked == false && rdbDNHT.IsChecked == false)
			{
				ExMessageBox.Show(11, StartupBase.SysObj, "Bạn cần đánh dấu lựa chọn loại góp ý, thông tin gửi cho VENDORA ở mục 1.", "Vendora Ledger 11 .NET", MessageBoxButton.OK, MessageBoxImage.Asterisk);
				rdbYCT.Focus();
				return false;
			}
			string text = new TextRange(txtContent.Document.ContentStart, txtContent.Document.ContentEnd).Text.Trim();
			if (text == string.Empty)
			{
				ExMessageBox.Show(20, StartupBase.SysObj, "Chưa vào nội dung góp ý!", "Vendora Ledger 11 .NET", MessageBoxButton.OK, MessageBoxImage.Asterisk);
				txtContent.Focus();
				return false;
			}
			if (txtfile.Text != "" && !File.Exists(txtfile.Text))
			{
				ExMessageBox.Show(21, StartupBase.SysObj, $"Tập tin [{Path.GetFileName(txtfile.Text)}] không tồn tại!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
				txtfile.Focus();
				return false;
			}
			if (rdbTX.IsChecked == false && rdbTT.IsChecked == false && rdbKSD.IsChecked == false)
			{
				ExMessageBox.Show(10, StartupBase.SysObj, "Bạn chưa trả lời câu hỏi \"Mức độ sử dụng chức năng này?\" ", "Vendora Ledger 11 .NET", MessageBoxButton.OK, MessageBoxImage.Asterisk);
				rdbTX.Focus();
				return false;
			}
			if (string.IsNullOrEmpty(txthoten.Text.Trim()))
			{
				ExMessageBox.Show(12, StartupBase.SysObj, "Họ và tên không được bỏ trống!", "Vendora Ledger 11 .NET", MessageBoxButton.OK, MessageBoxImage.Asterisk);
				txthoten.Focus();
				return false;
			}
			if (string.IsNullOrEmpty(txtemail.Text.Trim()))
			{
				ExMessageBox.Show(13, StartupBase.SysObj, "Email không được bỏ trống!", "Vendora Ledger 11 .NET", MessageBoxButton.OK, MessageBoxImage.Asterisk);
				txtemail.Focus();
				return false;
			}
			// The `MailAddress` constructor throws on a malformed address, so any address it
			// accepts passes this check.
			try
			{
				new MailAddress(txtemail.Text);
			}
			catch
			{
				ExMessageBox.Show(40, StartupBase.SysObj, "Email không hợp lệ!", "Vendora Ledger 11 .NET", MessageBoxButton.OK, MessageBoxImage.Asterisk);
				txtemail.Focus();
				return false;
			}
			if (string.IsNullOrEmpty(txtdienthoai.Text.Trim()))
			{
				ExMessageBox.Show(14, StartupBase.SysObj, "Điện thoại không được bỏ trống!", "Vendora Ledger 11 .NET", MessageBoxButton.OK, MessageBoxImage.Asterisk);
				txtdienthoai.Focus();
				return false;
			}
			return true;
		}

		/// <summary>
		/// Maps a numeric host code to a server: 1 gives port 25, 2 gives port 587, and anything
		/// else gives null. Both servers use SSL and explicit credentials.
		/// </summary>
		private static SmtpClient CreateSmtp(string fromAddress, string fromPassword, int host)
		{
			switch (host)
			{
			case 1:
				return CreateSmtp(fromAddress, fromPassword, "mail.vendora.example", 25);
			case 2:
				return CreateSmtp(fromAddress, fromPassword, "smtp.gmail.com", 587);
			default:
				return null;
			}
		}

		private static SmtpClient CreateSmtp(string fromAddress, string fromPassword, string host, int port)
		{
			return new SmtpClient
			{
				Host = host,
				Port = port,
				EnableSsl = true,
				DeliveryMethod = SmtpDeliveryMethod.Network,
				UseDefaultCredentials = false,
				Credentials = new NetworkCredential(fromAddress, fromPassword)
			};
		}

		/// <summary>
		/// An empty `Info.fromName` is replaced with the sender address; this changes the shared
		/// `Info` value, not just this message. Reply-To is the address the user typed, shown under
		/// the company name. The body is rebuilt by `get_mess` for every recipient.
		/// </summary>
		private MailMessage CreateEmail(string mailNhan)
		{
			if (string.IsNullOrEmpty(Info.fromName))
			{
				Info.fromName = Info.fromAddress;
			}
			MailAddress from = new MailAddress(Info.fromAddress, Info.fromName, Encoding.UTF8);
			MailAddress to = new MailAddress(mailNhan);
			MailMessage mailMessage = new MailMessage(from, to);
			mailMessage.From = from;
			mailMessage.SubjectEncoding = Encoding.UTF8;
			mailMessage.ReplyTo = new MailAddress(txtemail.Text, M_TEN_CTY);
			mailMessage.Subject = Info.subject;
			mailMessage.IsBodyHtml = true;
			mailMessage.Body = get_mess();
			return mailMessage;
		}

		/// <summary>
		/// Each condition is true only when `IsChecked` is exactly true. Within each group, the
		/// first checked button in the listed order supplies the caption.
		/// </summary>
		private string get_mess()
		{
			if (rdbTX.IsChecked.GetValueOrDefault() && rdbTX.IsChecked.HasValue)
			{
				strchucnang = rdbTX.Content.ToString();
			}
			else if (rdbTT.IsChecked.GetValueOrDefault() && rdbTT.IsChecked.HasValue)
			{
				strchucnang = rdbTT.Content.ToString();
			}
			else if (rdbKSD.IsChecked.GetValueOrDefault() && rdbKSD.IsChecked.HasValue)
			{
				strchucnang = rdbKSD.Content.ToString();
			}
			if (rdbYCT.IsChecked.GetValueOrDefault() && rdbYCT.IsChecked.HasValue)
			{
				strgopy = rdbYCT.Content.ToString();
			}
			else if (rdbTTN.IsChecked.GetValueOrDefault() && rdbTTN.IsChecked.HasValue)
			{
				strgopy = rdbTTN.Content.ToString();
			}
			else if (rdbTBL.IsChecked.GetValueOrDefault() && rdbTBL.IsChecked.HasValue)
			{
				strgopy = rdbTBL.Content.ToString();
			}
			else if (rdbDNHT.IsChecked.GetValueOrDefault() && rdbDNHT.IsChecked.HasValue)
			{
				strgopy = rdbDNHT.Content.ToString();
			}
			string text = "";
			// The attachment row appears only when a path was chosen; its link uses `ten_fileAtt`,
			// so it is correct only after `insert_feedback` has run. The feedback text here is
			// taken untrimmed, with its newlines as typed.
			if (!string.IsNullOrEmpty(txtfile.Text))
			{
				text = "<tr>           <td colspan='2' style='border: 1px solid black;'><strong>File đính kèm:</strong><a href='http://feedback.vendora.example/feedback/file_attach/" + ten_fileAtt + "'>link</a></td>       </tr>";
			}
			return "<table class='mce-item-table' data-mce-selected='1'><tbody>   <tr>      <td><strong>Tên công ty:</strong></td>       <td>" + M_TEN_CTY + "<br></td>   </tr>   <tr>       <td><strong>Tên khách hàng:</strong></td>       <td>" + txthoten.Text.Trim() + "</td>   </tr>   <tr>       <td><strong>Email:</strong></td>       <td>" + txtemail.Text.Trim() + "</td>   </tr>   <tr>       <td><strong>Chức vụ:</strong></td>       <td>" + txtchucvu.Text.Trim() + "</td>  </tr>   <tr>      <td><strong>SĐT:</strong></td>      <td>" + txtdienthoai.Text.Trim() + "</td>  </tr></tbody></table><table style='border: 1px solid black;border-collapse: collapse;'>   <tbody>       <tr>           <td style='border: 1px solid black;' ><strong>menu_id</strong></td>           <td style='border: 1px solid black;'>" + StartupBase.Menu_Id + "<br></td>       </tr>       <tr>           <td style='border: 1px solid black;'><strong>Bạn có cần tính năng này không? </strong></td>           <td style='border: 1px solid black;'>" + strchucnang + "</td>       </tr>       <tr>           <td style='border: 1px solid black;'><strong>Bạn muốn góp ý với VENDORA điều gì?</strong></td>           <td style='border: 1px solid black;'>" + strgopy + "<br></td>       </tr>       <tr>           <td colspan='2' style='border: 1px solid black;'><strong>Góp ý:</strong><br>" + new TextRange(txtContent.Document.ContentStart, txtContent.Document.ContentEnd).Text + "</td>       </tr>" + text + "       </tbody>   </table>";
		}

		/// <summary>
		/// Progress runs on a 0–600 scale. `insert_feedback` sets 100 and 150 around the upload;
		/// 500 follows the database insert and 600 follows the mail.
		/// </summary>
		private void sent_mail()
		{
			wait = new FrmWaiting(600.0);
			wait.pgStatus = "Đang gửi phản hồi ...";
			wait.Show();
			try
			{
				double num = 0.0;
				insert_feedback();
				num = 500.0;
				wait.Set(num);
				// Mail is sent only when both the sender and recipient settings are non-blank;
				// otherwise only the insert happens before the thank-you message.
				if (Info.fromAddress.Trim() != string.Empty && Info.toAddress.Trim() != string.Empty)
				{
					// Recipients are split on ';' with empty entries dropped, so "a@x;;b@y;"
					// yields two separate messages.
					string[] array = Info.toAddress.Split(new string[1]
					{
						";"
					}, StringSplitOptions.RemoveEmptyEntries);
					foreach (string mailNhan in array)
					{
						MailMessage message = CreateEmail(mailNhan);
						Smtp.Send(message);
					}
				}
				num = 600.0;
				wait.Set(num);
				ExMessageBox.Show(140, StartupBase.SysObj, "Xin chân thành cảm ơn!\n\rGóp ý và đánh giá của bạn đã được gửi thành công tới chúng tôi.", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
				wait.Close();
				Close();
			}
			catch (Exception ex)
			{
				wait.Close();
				MessageBox.Show("Could not end email\n\n" + ex.ToString());
			}
		}

		/// <summary>
		/// Produces 32 lowercase hex characters. `Encoding.ASCII` turns each non-ASCII character
		/// into '?' before hashing, so changing the encoding would change the id for such names.
		/// </summary>
		private string EncryptMD5(string input)
		{
			MD5 mD = MD5.Create();
			byte[] bytes = Encoding.ASCII.GetBytes(input);
			byte[] array = mD.ComputeHash(bytes);
			StringBuilder stringBuilder = new StringBuilder();
			for (int i = 0; i < array.Length; i++)
			{
				stringBuilder.Append(array[i].ToString("x2"));
			}
			return stringBuilder.ToString();
		}

		/// <summary>
		/// Hashes the UTF-8 bytes and returns 40 lowercase hex characters.
		/// </summary>
		private static string EncryptSha1(string input)
		{
			using (SHA1Managed sHA1Managed = new SHA1Managed())
			{
				byte[] array = sHA1Managed.ComputeHash(Encoding.UTF8.GetBytes(input));
				StringBuilder stringBuilder = new StringBuilder(array.Length * 2);
				byte[] array2 = array;
				foreach (byte b in array2)
				{
					stringBuilder.Append(b.ToString("x2"));
				}
				return stringBuilder.ToString();
			}
		}

		/// <summary>
		/// Each character is drawn independently from the 36-character alphabet using the form's
		/// shared `Random`; a length of 0 gives an empty string.
		/// </summary>
		public string RandomString(int length)
		{
			return new string((from s in Enumerable.Repeat("abcdefghijklmnopqrstuvwxyz0123456789", length)
			select s[random.Next(s.Length)]).ToArray());
		}

		/// <summary>
		/// If the stored procedure returns no row for the current menu, all three menu names stay
		/// at the main-screen default.
		/// </summary>
		private void insert_feedback()
		{
			string text = menunameDefaule;
			string text2 = menunameDefaule;
			string fmenu_cap = menunameDefaule;
			SqlCommand sqlCommand = new SqlCommand("smfeedback");
			sqlCommand.CommandType = CommandType.StoredProcedure;
			sqlCommand.Parameters.Add("@menu_id", SqlDbType.VarChar).Value = StartupBase.Menu_Id;
			if (StartupBase.SysObj.ExcuteReader(sqlCommand).Tables[0].Rows.Count > 0)
			{
				text = StartupBase.SysObj.ExcuteReader(sqlCommand).Tables[0].DefaultView[0]["phan_he"].ToString();
				text2 = StartupBase.SysObj.ExcuteReader(sqlCommand).Tables[0].DefaultView[0]["man_hinh"].ToString();
				fmenu_cap = StartupBase.SysObj.ExcuteReader(sqlCommand).Tables[0].DefaultView[0]["menu_cap2"].ToString();
			}
			string email = txtemail.Text.Trim();
			string fcongty = M_TEN_CTY;
			string fdiachi = M_DIA_CHI;
			// The MD5 of the company name serves as the company id; `xemlichsu` computes the same
			// value for its `id` parameter.
			string fma_cty = EncryptMD5(fcongty);
			string fcan_bo = txthoten.Text.Trim();
			string fdien_thoai = txtdienthoai.Text.Trim();
			string fchuc_vu = txtchucvu.Text.Trim();
			// Usage level codes: `rdbKSD` gives 1, `rdbTT` gives 2 and `rdbTX` gives 3; it
			// defaults to 1 when none is checked.
			int num = 1;
			if (rdbKSD.IsChecked.GetValueOrDefault() && rdbKSD.IsChecked.HasValue)
			{
				num = 1;
			}
			else if (rdbTT.IsChecked.GetValueOrDefault() && rdbTT.IsChecked.HasValue)
			{
				num = 2;
			}
			else if (rdbTX.IsChecked.GetValueOrDefault() && rdbTX.IsChecked.HasValue)
			{
				num = 3;
			}
			// Feedback kind codes: `rdbTBL` gives 1, `rdbTTN` gives 2, `rdbYCT` gives 3 and
			// `rdbDNHT` gives 0; it defaults to 1.
			int fytkien = 1;
			if (rdbTBL.IsChecked.GetValueOrDefault() && rdbTBL.IsChecked.HasValue)
			{
				fytkien = 1;
			}
			else if (rdbTTN.IsChecked.GetValueOrDefault() && rdbTTN.IsChecked.HasValue)
			{
				fytkien = 2;
			}
			else if (rdbYCT.IsChecked.GetValueOrDefault() && rdbYCT.IsChecked.HasValue)
			{
				fytkien = 3;
			}
			else if (rdbDNHT.IsChecked.GetValueOrDefault() && rdbDNHT.IsChecked.HasValue)
			{
				fytkien = 0;
			}
			string text3 = new TextRange(txtContent.Document.ContentStart, txtContent.Document.ContentEnd).Text.Trim();
			// Only CR-LF pairs become `<br>`, after trimming the whole text.
			text3 = text3.Replace(Environment.NewLine, "<br>");
			string fversion = StartupBase.SysObj.VersionInfo.DefaultView[0]["release"].ToString();
			string fmenuid = StartupBase.Menu_Id;
			string filename = "";
			// The stored name is five random characters, '_' and the original file name, for
			// example "k3x9a_log.txt". It is saved in `ten_fileAtt` before the upload, and an
			// upload failure propagates, so `InsertFeedback` is then never reached.
			if (!string.IsNullOrEmpty(txtfile.Text))
			{
				wait.Set(100.0);
				filename = RandomString(5) + "_" + Path.GetFileName(txtfile.Text.Trim());
				ten_fileAtt = filename;
				uploadFile(filename);
				wait.Set(150.0);
			}
			string user = Environment.UserName;
			string machine = Environment.MachineName;
			string unserver = StartupBase.SysObj.UserInfo.Rows[0]["user_name"].ToString();
			StartUp.fastfb.InsertFeedback(fma_cty, fcongty, fdiachi, fcan_bo, fchuc_vu, email, fdien_thoai, num, fytkien, text3, fversion, fmenuid, text, text2, fmenu_cap, filename, user, machine, unserver);
		}

		private void btnXem_Click(object sender, RoutedEventArgs e)
		{
			xemlichsu();
		}

		/// <summary>
		/// Builds a URL from four values: `id` is the MD5 company id, `code` is 8 random
		/// characters, and `hash` is the SHA-1 of id + code + `privatekey`. `uid` is the typed
		/// name, or `userFeed` when that is blank. Shell execution opens the URL with the system's
		/// default handler.
		/// </summary>
		private void xemlichsu()
		{
			string input = EncryptMD5(M_TEN_CTY);
			string code = RandomString(8);
			string arg = EncryptSha1(input + code + privatekey);
			string arg2 = ((txthoten.Text.Trim() == string.Empty) ? userFeed : txthoten.Text.Trim());
			Process process = new Process();
			process.StartInfo.UseShellExecute = true;
			process.StartInfo.FileName = $"{link}?id={input}&code={code}&hash={arg}&uid={arg2}";
			process.Start();
		}

		/// <summary>
		/// Marking the event handled keeps the hyperlink from navigating inside the window after
		/// the shell has opened it.
		/// </summary>
		private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
		{
			Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri));
			e.Handled = true;
		}

		private void btnfile_Click(object sender, RoutedEventArgs e)
		{
			string currentDirectory = Environment.CurrentDirectory;
			string text = txtfile.Text;
			// The size limit is read in megabytes: a value of 20 allows up to 20 × 1,048,576 =
			// 20,971,520 bytes.
			double num = Convert.ToDouble(StartupBase.SysObj.GetSysVar("M_FILE_ATTACH_SIZE").ToString());
			// Converts the comma-separated allowed types into a dialog pattern, so "pdf, jpg"
			// becomes "*.pdf;*.jpg".
			string text2 = string.Join(";", ((((object)StartupBase.SysObj.GetSysVar("M_FILE_ATTACH_TYPE")).ToString().Split(','))).Select((string x) => "*." + x.ToString().Trim()).ToArray());
			string text3 = "";
			// When a path is already entered, the dialog opens in its folder by changing the
			// process's current directory temporarily. The original directory is restored after
			// the dialog closes, whatever the user chose.
			if (text.Trim() != "")
			{
				text = Path.GetDirectoryName(txtfile.Text);
				if (text.Trim() != "" && Directory.Exists(text))
				{
					Environment.CurrentDirectory = text;
				}
				text3 = Path.GetFileName(txtfile.Text);
			}
			OpenFileDialog openFileDialog = new OpenFileDialog();
			openFileDialog.FileName = text3;
			openFileDialog.Filter = "File đính kèm|" + text2;
			bool? dialogResult = openFileDialog.ShowDialog();
			if (dialogResult.GetValueOrDefault() && dialogResult.HasValue)
			{
				FileInfo fileInfo = new FileInfo(openFileDialog.FileName);
				// An oversized file clears the box rather than keeping the earlier path.
				if ((double)fileInfo.Length > num * 1048576.0)
				{
					txtfile.Clear();
					ExMessageBox.Show(15, StartupBase.SysObj, "Kích thước file vượt quá 20M!", "Vendora Ledger 11 .NET", MessageBoxButton.OK, MessageBoxImage.Asterisk);
					txtfile.Focus();
				}
				else
				{
					txtfile.Text = openFileDialog.FileName;
				}
			}
			Environment.CurrentDirectory = currentDirectory;
		}

		/// <summary>
		/// Registration rows 1 and 4 supply the company name and address; the mail subject and
		/// sender name follow from the name.
		/// </summary>
		private void SMFeedBack_Loaded(object sender, RoutedEventArgs e)
		{
			DataTable registerInfor = StartupBase.SysObj.GetRegInfo();
			M_TEN_CTY = registerInfor.Rows[1]["content"].ToString();
			M_DIA_CHI = registerInfor.Rows[4]["content"].ToString();
			Info.subject = "[Feedback] " + M_TEN_CTY;
			Info.fromName = M_TEN_CTY;
			string text = "";
			SqlCommand sqlCommand = new SqlCommand("select bar from command where menu_id=@menu_id");
			sqlCommand.Parameters.Add("@menu_id", SqlDbType.VarChar).Value = StartupBase.Menu_Id;
			// With no command row, the label gets an empty bold run.
			if (StartupBase.SysObj.ExcuteReader(sqlCommand).Tables[0].Rows.Count > 0)
			{
				text = "2. Mức độ bạn sử dụng chức năng \"" + StartupBase.SysObj.ExcuteReader(sqlCommand).Tables[0].DefaultView[0]["bar"].ToString() + "\"?";
			}
			lbltenMenu.Inlines.Add(new Bold(new Run(text)));
			// The Alt shortcuts are attached only here, so they are active only after the window
			// has loaded.
			PreviewKeyDown += SMFeedBack_PreviewKeyDown;
			sqlCommand = new SqlCommand("select comment,e_mail,chuc_vu,dien_thoai from userinfo where user_name=@user_name");
			sqlCommand.Parameters.Add("@user_name", SqlDbType.VarChar).Value = StartupBase.SysObj.UserInfo.Rows[0]["user_name"].ToString();
			// The first userinfo row is bound to the contact grid. `userFeed` takes its `comment`
			// value, or the login name when that comment is empty; this assumes at least one row
			// exists.
			DataTable dataTable = StartupBase.SysObj.ExcuteReader(sqlCommand).Tables[0];
			grdUserInfor.DataContext = dataTable.DefaultView;
			userFeed = ((!(dataTable.DefaultView[0]["comment"].ToString() == string.Empty)) ? dataTable.DefaultView[0]["comment"].ToString() : StartupBase.SysObj.UserInfo.Rows[0]["user_name"].ToString());
		}

		/// <summary>
		/// While Alt is held: H closes, G validates and sends, and X opens the history. H is tested
		/// first, so it wins when several keys are down.
		/// </summary>
		private void SMFeedBack_PreviewKeyDown(object sender, KeyEventArgs e)
		{
			if (!Keyboard.IsKeyDown(Key.LeftAlt) && !Keyboard.IsKeyDown(Key.RightAlt))
			{
				return;
			}
			if (Keyboard.IsKeyDown(Key.H))
			{
				Close();
				return;
			}
			if (Keyboard.IsKeyDown(Key.G))
			{
				if (CheckValid())
				{
					sent_mail();
				}
			}
			else if (Keyboard.IsKeyDown(Key.X))
			{
				xemlichsu();
			}
		}

		/// <summary>
		/// Stores the file over FTP in binary mode, copying 16 KB chunks until `Read` returns 0.
		/// `ContentLength` is set from the file size, and `KeepAlive` is false so the connection is
		/// not reused. Exceptions go back to `sent_mail`.
		/// </summary>
		public void uploadFile(string filename)
		{
			string text = "feedback.vendora.example/public_html/app/feedback/file_attach/";
			string userName = "<FTP_USER>";
			string password = "<FTP_PASSWORD>";
			FileInfo fileInfo = new FileInfo(txtfile.Text.Trim());
			FtpWebRequest ftpWebRequest = (FtpWebRequest)WebRequest.Create(new Uri("ftp://" + text + "/" + filename));
			ftpWebRequest.Credentials = new NetworkCredential(userName, password);
			ftpWebRequest.KeepAlive = false;
			ftpWebRequest.UseBinary = true;
			ftpWebRequest.ContentLength = fileInfo.Length;
			ftpWebRequest.Method = "STOR";
			int num = 16384;
			byte[] array = new byte[num];
			FileStream fileStream = fileInfo.OpenRead();
			try
			{
				Stream requestStream = ftpWebRequest.GetRequestStream();
				int count;
				while ((count = fileStream.Read(array, 0, num)) != 0)
				{
					requestStream.Write(array, 0, count);
				}
				requestStream.Close();
				fileStream.Close();
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}

		protected override void OnClosing(CancelEventArgs e)
		{
		}

		/// <summary>
		/// Success of a DNS lookup for a fixed host counts as being online; any exception counts as
		/// offline. Only name resolution is tested, not the mail or FTP servers.
		/// </summary>
		private bool HasConnection()
		{
			try
			{
				Dns.GetHostEntry("www.vendora.example");
				return true;
			}
			catch
			{
				return false;
			}
		}

		private void frmFeedBack_PreviewKeyDown(object sender, KeyEventArgs e)
		{
			if (Keyboard.IsKeyDown(Key.Escape))
			{
				isEsc = true;
			}
		}

		/// <summary>
		/// Once Escape has been pressed, the next key release of any key closes the window, because
		/// the flag is never cleared.
		/// </summary>
		private void frmFeedBack_PreviewKeyUp(object sender, KeyEventArgs e)
		{
			if (isEsc)
			{
				Close();
			}
		}
	}
}

/*
 * Part of the application class: static helpers for a password-change check, password verification
 * and hashing, a file-backed key/value config table, an account-state check and a login-time
 * device report. CheckPasswordChange reads the current user's record and, when settings call for
 * it, shows a message and launches an external program with the password. It then asks
 * VerifyPassword whether the stored hash moved. The config helpers share ConfigTable2.
 * LoadConfigTable must run before GetConfigValue or SetConfigValue, because only it creates or
 * reads the table's columns. SaveConfigTable writes it back to the same DataFolder/DataFileName
 * path.
 */
using System;
using System.Windows;
using System.Data;
using System.Data.SqlClient;
using JalroTra;
namespace App
{
	public partial class MainApplication : System.Windows.Application
	{
		#region Methods

		/// <summary>
		/// The catch is empty, so any failure in the query, lookup or launch ends the check
		/// silently with no message.
		/// </summary>
		private static void CheckPasswordChange(string password)
		{
			try
			{
				// Nothing happens unless at least one of the two change-password settings is
				// nonzero.
				if((SingletonHolder053.Call().ChangePassAfter != 0) || (SingletonHolder053.Call().ChangePassLogin != 0))
				{
					string changePassProgram = StringTable.ReadString(12046);
					// The query is built from a format string and a field of the first
					// CurrentUserTable row. userData is read again below for the password state.
					SqlCommand command = SingletonHolder120.Call(SingletonHolder07.Call(StringTable.ReadString(12079), InstanceHolder1302.Invoke(SingletonHolder143.Invoke(InstanceHolder026.Invoke(ServiceProxy114.Invoke(CurrentUserTable), 0), StringTable.ReadString(7156)))));
					System.Data.DataSet userData = InstanceHolder1092.Call(command);
					// A zero count from the first table of userData ends the check here.
					if(ServiceProxy130.Invoke(ServiceProxy114.Invoke(SingletonHolder37.Invoke(RampartVault.Invoke(userData), 0))) != 0)
					{
						DataTable programTable = SingletonHolder37.Invoke(RampartVault.Invoke(InstanceHolder1092.Call(
							SingletonHolder120.Call(SingletonHolder59.Call(StringTable.ReadString(12124),
							changePassProgram, StringTable.ReadString(1648))))), 0);
						if(ServiceProxy130.Invoke(ServiceProxy114.Invoke(programTable)) != 0)
						{
							string programKey = SingletonHolder057.Invoke(InstanceHolder1302.Invoke(SingletonHolder143.Invoke(InstanceHolder026.Invoke(ServiceProxy114.Invoke(programTable), 0), StringTable.ReadString(4601))));
							// The program key comes from the first row of programTable, and the
							// comparison with "" decides whether the launch branch runs.
							if(!ServiceProxy141.Call(programKey, ""))
							{
								string passwordState = SingletonHolder057.Invoke(InstanceHolder1302.Invoke(SingletonHolder143.Invoke(InstanceHolder026.Invoke(ServiceProxy114.Invoke(SingletonHolder37.Invoke(RampartVault.Invoke(userData), 0)), 0), StringTable.ReadString(12272))));
								object lastChange = SingletonHolder143.Invoke(InstanceHolder026.Invoke(ServiceProxy114.Invoke(SingletonHolder37.Invoke(RampartVault.Invoke(userData), 0)), 0), StringTable.ReadString(12289));
								bool appState = ServiceProxy113.Invoke(SingletonHolder123.Invoke(SingletonHolder60.Call()));
								// If the state field matches and ChangePassLogin is exactly 1,
								// message 1203 is shown. Otherwise ChangePassAfter must be at
								// least 3: with 5, message 1204 is formatted with 5; with 2, the
								// method returns before launching.
								if(ServiceProxy141.Call(passwordState, StringTable.ReadString(2984)) &&
								(SingletonHolder053.Call().ChangePassLogin == 1))
								{
									MessageBoxResult result = ArchiveWriter.Call(1203, StringTable.ReadString(12314), System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
								}
								else
								{
									if(SingletonHolder053.Call().ChangePassAfter >= 3)
									{
										MessageBoxResult result = ArchiveWriter.Call(1204, 
											InstanceHolder1152.Call(StringTable.ReadString(12405), (object)(SingletonHolder053.Call().ChangePassAfter)),
											System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
									}
									else return;
								}
								InstanceHolder0792.Invoke(JalroTra.StartupBase.SysObj, StringTable.ReadString(5914), changePassProgram);
								System.Diagnostics.Process process = EmberSignal.Call();
								UpdateChannel.Invoke(InstanceHolder001.Invoke(process), changePassProgram);
								// The arguments are formatted from programKey and the plain
								// password passed in, the same password VerifyPassword checks
								// afterwards.
								SingletonHolder111.Invoke(InstanceHolder001.Invoke(process), SingletonHolder073.Call(StringTable.ReadString(12535), programKey, password));
								bool started = TetherSignal.Invoke(process);
								InstanceHolder0122.Invoke(process);
								// IsRunning is cleared only when VerifyPassword returns true.
								if(VerifyPassword(password))
								{
									IsRunning = false;
									GatewaySignal.Invoke(SingletonHolder60.Call());
								}
							}
						}
					}
				}
			}
			catch(Exception)
			{
			}
		}


		/// <summary>
		/// Hashes the password both ways. It picks the stored field and hash variant from
		/// IsNewPassword, returns false when the comparison call on storedHash and passwordHash
		/// returns true, and otherwise re-runs the user query and returns whether its first table
		/// has a nonzero count.
		/// </summary>
		private static bool VerifyPassword(string password)
		{
			string passwordHash = ComputeHash(password);
			string legacyHash = ComputeLegacyHash(password);

			string storedHash = InstanceHolder1302.Invoke(SingletonHolder143.Invoke(InstanceHolder026.Invoke(ServiceProxy114.Invoke(JalroTra.StartupBase.SysObj.UserInfo), 0), StringTable.ReadString(10697)));
			ServiceProxy031.Call();
			// With IsNewPassword set, the legacy hash is compared instead. The alternative stored
			// field replaces the main one only when its comparison with "" returns true.
			if(SingletonHolder053.Call().IsNewPassword)
			{
				string alternativePass = InstanceHolder1302.Invoke(SingletonHolder143.Invoke(InstanceHolder026.Invoke(ServiceProxy114.Invoke(JalroTra.StartupBase.SysObj.UserInfo), 0), StringTable.ReadString(10714)));
				if (InstanceHolder024.Call(alternativePass, "")) storedHash = alternativePass;
				passwordHash = legacyHash;
			}
			if (InstanceHolder024.Call(storedHash, passwordHash)) return false;
			SqlCommand command = SingletonHolder120.Call(SingletonHolder07.Call(StringTable.ReadString(12079), InstanceHolder1302.Invoke(SingletonHolder143.Invoke(InstanceHolder026.Invoke(ServiceProxy114.Invoke(CurrentUserTable), 0), StringTable.ReadString(7156)))));
			System.Data.DataSet userData = InstanceHolder1092.Call(command);
			return (ServiceProxy130.Invoke(ServiceProxy114.Invoke(SingletonHolder37.Invoke(RampartVault.Invoke(userData), 0))) != 0);
		}


		/// <summary>
		/// Applies QuarrySignal to the text, encodes it, hashes the bytes with the algorithm named
		/// by the string table entry, and converts the hash to a string.
		/// </summary>
		private static string ComputeHash(string text)
		{
			text = QuarrySignal.Invoke(text);
			var bytes = InstanceHolder121.Invoke(InstanceHolder136.Call(), text);
			var hash = ServiceProxy150.Invoke(PathResolver.Call(StringTable.ReadString(10975)), bytes);
			return ServiceProxy069.Call(hash);
		}


		/// <summary>
		/// Same as ComputeHash except the QuarrySignal step runs only when Level is 0. At any other
		/// Level the untransformed text is hashed, so the two results can differ for the same
		/// password.
		/// </summary>
		private static string ComputeLegacyHash(string text)
		{
			if (SingletonHolder053.Call().Level == 0) text = QuarrySignal.Invoke(text);
			var bytes = InstanceHolder121.Invoke(InstanceHolder136.Call(), text);
			var hash = ServiceProxy150.Invoke(PathResolver.Call(StringTable.ReadString(10975)), bytes);
			return ServiceProxy069.Call(hash);
		}


		/// <summary>
		/// When the file at DataFolder/DataFileName is absent, the table is named and given two
		/// columns, the key and the value. Otherwise it is read from the file.
		/// </summary>
		private void LoadConfigTable()
		{
			if (!OrbitRelay.Call(SingletonHolder07.Call(DataFolder, DataFileName)))
			{
				ServiceProxy121.Invoke(ConfigTable2, StringTable.ReadString(12558));
				ServiceProxy048.Invoke(SingletonHolder024.Invoke(ConfigTable2), StringTable.ReadString(3061));
				System.Data.DataColumn valueColumn = ServiceProxy048.Invoke(SingletonHolder024.Invoke(ConfigTable2), StringTable.ReadString(8072));
			}
			else InstanceHolder0142.Invoke(ConfigTable2, SingletonHolder07.Call(DataFolder, DataFileName));
			// The key column is applied to the table's view here, before any lookup by key goes
			// through that view.
			SingletonHolder082.Invoke(SingletonHolder102.Invoke(ConfigTable2), StringTable.ReadString(3061));
		}


		public static void SaveConfigTable()
		{
			SingletonHolder088.Invoke(ConfigTable2);
			// Writing with WriteSchema stores the column definitions too, so a later
			// LoadConfigTable read restores the same key and value columns.
			InstanceHolder057.Invoke(ConfigTable2, SingletonHolder07.Call(DataFolder, DataFileName), System.Data.XmlWriteMode.WriteSchema);
		}


		/// <summary>
		/// Returns "" when no row matches key. When several rows match, only the first is read.
		/// </summary>
		public static string GetConfigValue(string key)
		{
			string value = "";
			SingletonHolder082.Invoke(SingletonHolder102.Invoke(ConfigTable2), StringTable.ReadString(3061));
			DataRowView[] rows = SingletonHolder036.Invoke(SingletonHolder102.Invoke(ConfigTable2), key);
			if (rows.Length > 0) value = InstanceHolder1302.Invoke(ServiceProxy077.Invoke(rows[0], StringTable.ReadString(8072)));
			return value;
		}


		public static void SetConfigValue(string key, string value)
		{
			// The view is reset to the key column before each lookup, so the search does not
			// depend on earlier view changes.
			SingletonHolder082.Invoke(SingletonHolder102.Invoke(ConfigTable2), StringTable.ReadString(3061));
			DataRowView[] rows = SingletonHolder036.Invoke(SingletonHolder102.Invoke(ConfigTable2), key);
			// An existing key has its first matching row updated in place. Otherwise one new row
			// is added, so calling this repeatedly with the same key yields one row.
			if (rows.Length > 0) SingletonHolder039.Invoke(rows[0], StringTable.ReadString(8072), value);
			else
			{
				System.Data.DataRow newRow = SingletonHolder034.Invoke(ConfigTable2);
				SingletonHolder038.Invoke(newRow, StringTable.ReadString(3061), key);
				SingletonHolder038.Invoke(newRow, StringTable.ReadString(8072), value);
				SingletonHolder017.Invoke(ServiceProxy114.Invoke(ConfigTable2), newRow);
			}
		}
		/// <summary>
		/// Returns early when ServiceProxy149 reports true. Otherwise a nonzero count from the
		/// query shows error message 602 before the final call, and exceptions go to
		/// SingletonHolder002 instead of propagating.
		/// </summary>
		private void CheckAccountState()
		{
			try
			{
				if(ServiceProxy149.Call()) return;
				SqlCommand command = SingletonHolder120.Call(StringTable.ReadString(12583));
				if(ServiceProxy130.Invoke(ServiceProxy114.Invoke(SingletonHolder37.Invoke(RampartVault.Invoke(InstanceHolder1092.Call(command)), 0))) != 0)
				{
					MessageBoxResult result = ArchiveWriter.Call(602, StringTable.ReadString(13503), System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Hand);
					GatewaySignal.Invoke(SingletonHolder60.Call());
				}
			}
			catch(Exception ex)
			{
				SingletonHolder002.Call(ex);
			}
		}


		private void ReportDeviceInfo()
		{
			try
			{
				// The device fields are taken from the login window's selected database only when
				// its database list has a nonzero count.
				if(ServiceProxy130.Invoke(ServiceProxy114.Invoke(loginWindow.databases)) > 0)
				{
					// The selected item is cast with as, so an item that is not a DataRowView
					// gives null here. Any resulting exception is swallowed by the empty catch.
					InstanceHolder0362.Invoke(JalroTra.StartupBase.SysObj, InstanceHolder1302.Invoke(ServiceProxy077.Invoke(SpoolManager.Invoke(loginWindow.cmbDatabase) as System.Data.DataRowView, StringTable.ReadString(4049))),
						InstanceHolder1302.Invoke(ServiceProxy077.Invoke(SpoolManager.Invoke(loginWindow.cmbDatabase) as System.Data.DataRowView, StringTable.ReadString(4157))),
						InstanceHolder1302.Invoke(ServiceProxy077.Invoke(SpoolManager.Invoke(loginWindow.cmbDatabase) as System.Data.DataRowView, StringTable.ReadString(4138))));
					LedgerSignal.Invoke(ServiceProxy146.Call(), StringTable.ReadString(7936), JalroTra.StartupBase.SysObj.M_ma_dvcs);
				}
				MainWindow.LaunchProcess(StringTable.ReadString(8335));
				// When this check on the current user's field returns false, every row the lookup
				// returns from DmdmInfo gets a value formatted from that user field.
				if(!InstanceHolder087.Call(SingletonHolder057.Invoke(InstanceHolder1302.Invoke(SingletonHolder143.Invoke(InstanceHolder026.Invoke(ServiceProxy114.Invoke(CurrentUserTable), 0), StringTable.ReadString(4049))))))
				{
					DataRow[] rows = VaultCarrier.Invoke(JalroTra.StartupBase.SysObj.DmdmInfo, StringTable.ReadString(13727));
					foreach(DataRow row in rows)
					{
						SingletonHolder038.Invoke(row, StringTable.ReadString(13756),
							InstanceHolder1152.Call(StringTable.ReadString(13769),
							SingletonHolder143.Invoke(InstanceHolder026.Invoke(ServiceProxy114.Invoke(CurrentUserTable), 0), StringTable.ReadString(4049))));
					}
				}
			}
			catch(Exception)
			{
			}
		}

		#endregion
	}
}

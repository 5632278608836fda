/*
 * Reads and writes application options in a SQL database through JalroTra.Sql, and after each
 * successful write also updates the shared StartupBase.SysObj, so SysObj must be set before any
 * query runs. GetData runs the getoptions procedure for the current user and unit, keeps the raw
 * table in dt, adjusts two rows in it, then returns rows with attribute 1 as Option objects.
 * Update stores one option and then calls UpdateRound, which turns M_SCALE decimal counts into
 * Sysvar rounding values and a number-format option. Most failures are shown in a message box and
 * swallowed, so callers get null, an empty list or no change rather than an exception.
 */
namespace SmOptions
{
    internal class OptionManager
    {
        /// <summary>
        /// Every query of this class goes through StartupBase.SysObj, so the SysObject given here
        /// becomes it.
        /// </summary>
        public OptionManager(SysLib.SysObject sysObj)
        {
            // A null argument leaves any SysObj that is already set in place.
            if (sysObj != null) JalroTra.StartupBase.SysObj = sysObj;
        }
        /// <summary>
        /// Holds the full table from the last GetData call, rows of every attribute included;
        /// UpdateByLan reads and edits this field.
        /// </summary>
        private System.Data.DataTable _dt;
        public System.Data.DataTable dt
        {
            get
            {
                return this._dt;
            }
            set
            {
                this._dt = value;
            }
        }
        /// <summary>
        /// Looks in dt for the M_MAU_TT_QD and M_MAU_TT_QD2 rows and replaces the second one's
        /// value with a template read from table ttqd. Nothing happens unless both rows exist.
        /// There is no try here, so any exception goes to GetData's catch.
        /// </summary>
        private void UpdateByLan(System.Data.DataTable tbl)
        {
            string text = "";
            System.Data.DataRow[] array = System.Linq.Enumerable.ToArray<System.Data.DataRow>(System.Linq.Enumerable.Cast<System.Data.DataRow>(this.dt.Rows));
            System.Data.DataRow dataRow = System.Linq.Enumerable.FirstOrDefault<System.Data.DataRow>(array, (System.Data.DataRow x) => x["name"].ToString().Trim() == "M_MAU_TT_QD");
            System.Data.DataRow dataRow2 = System.Linq.Enumerable.FirstOrDefault<System.Data.DataRow>(array, (System.Data.DataRow x) => x["name"].ToString().Trim() == "M_MAU_TT_QD2");
            if (dataRow != null && dataRow2 != null)
            {
                // The value needs at least two ';'-separated parts: "A;B" queries ttqd = 'A' and
                // nhom_bc = 'B'. Any parts after the second are ignored.
                string[] array2 = dataRow["value"].ToString().Trim().Split(new char[]
                {
                    ';'
                });
                text = "SELECT * FROM ttqd WHERE ttqd = @Value AND nhom_bc = @nhom_bc";
                System.Data.SqlClient.SqlCommand sqlCommand = new System.Data.SqlClient.SqlCommand(text);
                sqlCommand.Parameters.Add("@Value", System.Data.SqlDbType.NVarChar).Value = array2[0];
                sqlCommand.Parameters.Add("@nhom_bc", System.Data.SqlDbType.NVarChar).Value = array2[1];
                System.Data.DataSet dataSet = JalroTra.Sql.ExcuteReader(sqlCommand);
                // Only the first matching row is used. With no match, M_MAU_TT_QD2 keeps the value
                // that getoptions returned.
                if (dataSet != null && dataSet.Tables.Count > 0 && dataSet.Tables[0].Rows.Count > 0)
                {
                    // Language "V" takes column mau and any other language takes mau2. The return
                    // only skips the mau2 assignment.
                    if (JalroTra.StartupBase.M_LAN == "V")
                    {
                        dataRow2["value"] = dataSet.Tables[0].Rows[0]["mau"].ToString().Trim();
                        return;
                    }
                    dataRow2["value"] = dataSet.Tables[0].Rows[0]["mau2"].ToString().Trim();
                }
            }
        }
        /// <summary>
        /// Returns the visible options ordered by stt. Errors inside the try give an empty list
        /// after a message box, but the projection at the end runs outside the try, so its
        /// exceptions reach the caller.
        /// </summary>
        public System.Collections.Generic.List<Option> GetData()
        {
            System.Collections.Generic.List<Option> result;
            try
            {
                System.Data.SqlClient.SqlCommand sqlCommand = new System.Data.SqlClient.SqlCommand("exec getoptions @user_id, @ma_dvcs");
                // The user comes from the first row of SysObj.UserInfo, so an empty UserInfo
                // throws and lands in the catch.
                sqlCommand.Parameters.Add(new System.Data.SqlClient.SqlParameter("@user_id", JalroTra.StartupBase.SysObj.UserInfo.Rows[0]["user_id"]));
                sqlCommand.Parameters.Add(new System.Data.SqlClient.SqlParameter("@ma_dvcs", JalroTra.StartupBase.SysObj.M_ma_dvcs));
                // A null result or a result with no tables throws here and lands in the catch,
                // leaving dt as it was before.
                this.dt = JalroTra.Sql.ExcuteReader(sqlCommand).Tables[0];
                // Must come after dt is assigned, because UpdateByLan works on dt.
                this.UpdateByLan(this.dt);
                // This name match ignores case and surrounding spaces. Any M_SD_TOKEN value other
                // than "1" becomes "2" for display, so "0" or "" both show as "2". Update maps it
                // back.
                System.Data.DataRow dataRow = System.Linq.Enumerable.FirstOrDefault<System.Data.DataRow>(System.Linq.Enumerable.Cast<System.Data.DataRow>(this.dt.Rows), (System.Data.DataRow x) => x["name"].ToString().Trim().ToUpper() == "M_SD_TOKEN");
                if (dataRow != null && dataRow["value"].ToString().Trim() != "1")
                {
                    dataRow["value"] = "2";
                }
            }
            catch (System.Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
                result = new System.Collections.Generic.List<Option>();
                return result;
            }
            // Sorts by stt converted to int, so "10" comes after "9". A non-numeric stt throws
            // FormatException, while a null stt counts as 0. Only rows whose attribute is 1 are
            // kept. Field throws InvalidCastException unless attribute is decimal, user_option and
            // dvcs_option are int, and the other columns are strings. The query is deferred and
            // runs in ToList, outside the try.
            System.Collections.Generic.List<Option> list = System.Linq.Enumerable.ToList<Option>(System.Data.EnumerableRowCollectionExtensions.Select<System.Data.DataRow, Option>(System.Data.EnumerableRowCollectionExtensions.Where<System.Data.DataRow>(System.Data.EnumerableRowCollectionExtensions.OrderBy<System.Data.DataRow, int>(System.Data.DataTableExtensions.AsEnumerable(this.dt), (System.Data.DataRow o) => System.Convert.ToInt32(System.Data.DataRowExtensions.Field<string>(o, "stt"))), (System.Data.DataRow o) => System.Data.DataRowExtensions.Field<decimal>(o, "attribute") == 1m), (System.Data.DataRow o) => new Option
            {
                Stt = System.Data.DataRowExtensions.Field<string>(o, "stt"),
                SubSytem = System.Data.DataRowExtensions.Field<string>(o, "ma_phan_he"),
                Attribute = System.Data.DataRowExtensions.Field<decimal>(o, "attribute"),
                Name = System.Data.DataRowExtensions.Field<string>(o, "name"),
                Type = System.Data.DataRowExtensions.Field<string>(o, "type"),
                Descript = System.Data.DataRowExtensions.Field<string>(o, "descript"),
                Descript2 = System.Data.DataRowExtensions.Field<string>(o, "descript2"),
                Value = System.Data.DataRowExtensions.Field<string>(o, "value"),
                Default = System.Data.DataRowExtensions.Field<string>(o, "default"),
                FormatType = System.Data.DataRowExtensions.Field<string>(o, "formattype"),
                InputMask = System.Data.DataRowExtensions.Field<string>(o, "inputmask"),
                User_option = System.Data.DataRowExtensions.Field<int>(o, "user_option"),
                Dvcs_option = System.Data.DataRowExtensions.Field<int>(o, "dvcs_option")
            }));
            result = list;
            return result;
        }
        /// <summary>
        /// Reads one column of the options row with the given name. The column name is
        /// bracket-quoted with ']' doubled, so it is always treated as one identifier. A null
        /// column becomes "[]", which fails and returns null after a message box.
        /// </summary>
        public object GetOptionValue(string name, string column)
        {
            object result = null;
            try
            {
                // Only the column name is put into the SQL text; name goes in as a parameter.
                System.Data.SqlClient.SqlCommand sqlCommand = new System.Data.SqlClient.SqlCommand("select [" + (column ?? "").Replace("]", "]]") + "] from options where name=@name");
                sqlCommand.Parameters.Add("@name", System.Data.SqlDbType.Char).Value = name;
                result = JalroTra.Sql.ExcuteScalar(sqlCommand);
            }
            catch (System.Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
            return result;
        }
        /// <summary>
        /// Returns the first table of options2, or null when the reader gives back a data set with
        /// no tables.
        /// </summary>
        public System.Data.DataTable GetOption2Value()
        {
            System.Data.DataSet dataSet = new System.Data.DataSet();
            try
            {
                System.Data.SqlClient.SqlCommand cmd = new System.Data.SqlClient.SqlCommand("select * from options2");
                dataSet = JalroTra.Sql.ExcuteReader(cmd);
                if (dataSet.Tables.Count <= 0)
                {
                    return null;
                }
            }
            catch (System.Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
            return dataSet.Tables[0];
        }
        /// <summary>
        /// Same pattern as GetOption2Value, applied to options2ct.
        /// </summary>
        public System.Data.DataTable GetOption2ctValue()
        {
            System.Data.DataSet dataSet = new System.Data.DataSet();
            try
            {
                System.Data.SqlClient.SqlCommand cmd = new System.Data.SqlClient.SqlCommand("select * from options2ct");
                dataSet = JalroTra.Sql.ExcuteReader(cmd);
                if (dataSet.Tables.Count <= 0)
                {
                    return null;
                }
            }
            catch (System.Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
            return dataSet.Tables[0];
        }
        /// <summary>
        /// Like GetOptionValue for any table: both the table name and the column name are
        /// bracket-quoted with ']' doubled, and the row is matched on its name column.
        /// </summary>
        public object GetValue(string table_name, string name, string _value)
        {
            object result = null;
            try
            {
                System.Data.SqlClient.SqlCommand sqlCommand = new System.Data.SqlClient.SqlCommand("select [" + (_value ?? "").Replace("]", "]]") + "] from [" + (table_name ?? "").Replace("]", "]]") + "] where name=@name");
                sqlCommand.Parameters.Add("@name", System.Data.SqlDbType.Char).Value = name;
                result = JalroTra.Sql.ExcuteScalar(sqlCommand);
            }
            catch (System.Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
            return result;
        }
        /// <summary>
        /// Writes an integer value to options2. Unlike the other update methods, it leaves the
        /// SysObj copy unchanged.
        /// </summary>
        public void UpdateOptions2(string name, int value)
        {
            try
            {
                System.Data.SqlClient.SqlCommand sqlCommand = new System.Data.SqlClient.SqlCommand("Update [options2] set value = @value where name=@name");
                sqlCommand.Parameters.Add("@name", System.Data.SqlDbType.Char).Value = name;
                sqlCommand.Parameters.Add("@value", System.Data.SqlDbType.Int).Value = value;
                JalroTra.Sql.ExcuteNonQuery(sqlCommand);
            }
            catch (System.Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Saves one option for the current user and unit, in this order: normalize M_SD_TOKEN,
        /// write to the database, update the SysObj copy, apply rounding. If name or value is null,
        /// Trim throws and only a message box results.
        /// </summary>
        public void Update(string name, string value)
        {
            try
            {
                // Reverses GetData's display mapping: anything but "1" is stored as "0", so "2"
                // becomes "0".
                if (name.Trim().ToUpper() == "M_SD_TOKEN" && value.Trim() != "1")
                {
                    value = "0";
                }
                System.Data.SqlClient.SqlCommand sqlCommand = new System.Data.SqlClient.SqlCommand("EXEC [UpdateOption] @name, @value, @user_id, @ma_dvcs");
                sqlCommand.Parameters.Add("@name", System.Data.SqlDbType.Char).Value = name;
                sqlCommand.Parameters.Add("@value", System.Data.SqlDbType.NVarChar).Value = value;
                sqlCommand.Parameters.Add("@user_id", System.Data.SqlDbType.VarChar).Value = JalroTra.StartupBase.SysObj.UserInfo.Rows[0]["user_id"];
                sqlCommand.Parameters.Add("@ma_dvcs", System.Data.SqlDbType.VarChar).Value = JalroTra.StartupBase.SysObj.M_ma_dvcs;
                JalroTra.Sql.ExcuteNonQuery(sqlCommand);
                // Runs only when the database write did not throw, so the in-memory option never
                // gets ahead of the stored one.
                JalroTra.StartupBase.SysObj.SetOption(name.Trim(), value);
                // Gets the untrimmed name, and UpdateRound checks the M_SCALE prefix before
                // trimming, so a name with leading spaces skips rounding.
                this.UpdateRound(name, value);
            }
            catch (System.Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// For an M_SCALE option listed by ScaleName in StartUp.DicRound, stores the raw value
        /// under the item's RoundName in Sysvar and a matching number format under its IpName in
        /// options. Empty values and unknown names return with no change.
        /// </summary>
        public void UpdateRound(string name, string value)
        {
            if (!name.StartsWith("M_SCALE") || string.IsNullOrEmpty(value))
            {
                return;
            }
            name = name.Trim();
            value = value.Trim();
            RoundItem roundItem = System.Linq.Enumerable.FirstOrDefault<RoundItem>(SmOptions.StartUp.DicRound, (RoundItem x) => x.ScaleName == name);
            if (roundItem == null)
            {
                return;
            }
            int num = 0;
            // A non-numeric, zero or negative value leaves the integer format "#,0;-#,0", yet the
            // raw text is still written to Sysvar.
            int.TryParse(value, out num);
            string roundName = roundItem.RoundName;
            string text = value;
            string option_name = roundItem.IpName;
            string format = "#,0;-#,0";
            if (num > 0)
            {
                // Builds a format with num decimal places: "2" gives "#,0.00", which the join
                // below turns into "#,0.00;-#,0.00" (positive and negative sections).
                format = "#,0." + new string('0', num);
                format = string.Join(";", new string[]
                {
                    format,
                    "-" + format
                });
            }
            try
            {
                // Each database write is followed by its SysObj update. An exception partway
                // through keeps the earlier writes and skips the later ones.
                System.Data.SqlClient.SqlCommand sqlCommand = new System.Data.SqlClient.SqlCommand("UPDATE Sysvar SET value = @value WHERE name = @name");
                sqlCommand.Parameters.Add("@name", System.Data.SqlDbType.Char).Value = roundName;
                sqlCommand.Parameters.Add("@value", System.Data.SqlDbType.NVarChar).Value = text;
                JalroTra.Sql.ExcuteNonQuery(sqlCommand);
                JalroTra.StartupBase.SysObj.SetSysvar(roundName.Trim(), text);
                // M_ROUND_GIA_NT is also copied to M_ROUND_GIA_NT0 with the same value.
                if (roundName == "M_ROUND_GIA_NT")
                {
                    roundName = "M_ROUND_GIA_NT0";
                    sqlCommand = new System.Data.SqlClient.SqlCommand("UPDATE Sysvar SET value = @value WHERE name = @name");
                    sqlCommand.Parameters.Add("@name", System.Data.SqlDbType.Char).Value = roundName;
                    sqlCommand.Parameters.Add("@value", System.Data.SqlDbType.NVarChar).Value = text;
                    JalroTra.Sql.ExcuteNonQuery(sqlCommand);
                    JalroTra.StartupBase.SysObj.SetSysvar(roundName.Trim(), text);
                }
                sqlCommand = new System.Data.SqlClient.SqlCommand("UPDATE options SET value = @value WHERE name = @name");
                sqlCommand.Parameters.Add("@name", System.Data.SqlDbType.Char).Value = option_name;
                sqlCommand.Parameters.Add("@value", System.Data.SqlDbType.NVarChar).Value = format;
                JalroTra.Sql.ExcuteNonQuery(sqlCommand);
                JalroTra.StartupBase.SysObj.SetOption(option_name.Trim(), format);
            }
            catch (System.Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Generic update of the value column for a name in any table, with the table name
        /// bracket-quoted. Unlike the two-argument Update, it does not normalize M_SD_TOKEN and
        /// does not call UpdateRound.
        /// </summary>
        public void Update(string table_name, string name, string value)
        {
            try
            {
                System.Data.SqlClient.SqlCommand sqlCommand = new System.Data.SqlClient.SqlCommand("Update [" + (table_name ?? "").Replace("]", "]]") + "] set value=@value where name=@name");
                sqlCommand.Parameters.Add("@name", System.Data.SqlDbType.Char).Value = name;
                sqlCommand.Parameters.Add("@value", System.Data.SqlDbType.NVarChar).Value = value;
                JalroTra.Sql.ExcuteNonQuery(sqlCommand);
                // Only "options", in any case, updates the option copy; every other table,
                // including options2, goes to SetSysvar.
                if (table_name.ToUpper().Equals("OPTIONS"))
                {
                    JalroTra.StartupBase.SysObj.SetOption(name.Trim(), value);
                }
                else
                {
                    JalroTra.StartupBase.SysObj.SetSysvar(name.Trim(), value);
                }
            }
            catch (System.Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Builds a new collection on each access. Keys are subsystem codes, some of them
        /// comma-joined groups such as "GL,GP,GR", plus "#" and "*"; values are display names in
        /// Vietnamese when M_LAN is "V" and in English otherwise. Both branches add the same keys
        /// in the same order.
        /// </summary>
        public static OptionManager.SubSystemCollection SubSystem
        {
            get
            {
                OptionManager.SubSystemCollection subSystemCollection = new OptionManager.SubSystemCollection();
                if (JalroTra.StartupBase.M_LAN.Equals("V"))
                {
                    subSystemCollection.Add("CT", "Công ty");
                    subSystemCollection.Add("SM", "Hệ thống");
                    subSystemCollection.Add("#", "Báo cáo");
                    subSystemCollection.Add("GL,GP,GR", "Tổng hợp");
                    subSystemCollection.Add("CA", "Tiền");
                    subSystemCollection.Add("AR,PRA,GP,GR", "Phải thu");
                    subSystemCollection.Add("AP,PRA,GP", "Phải trả");
                    subSystemCollection.Add("IN", "Kho");
                    subSystemCollection.Add("ZC", "Dự án");
                    subSystemCollection.Add("FA", "Tài sản");
                    subSystemCollection.Add("TX", "Thuế TNCN");
                    subSystemCollection.Add("US", "Người dùng");
                    subSystemCollection.Add("DV", "Đơn vị");
                    subSystemCollection.Add("*", "Tất cả");
                }
                else
                {
                    subSystemCollection.Add("CT", "Company");
                    subSystemCollection.Add("SM", "System");
                    subSystemCollection.Add("#", "Report");
                    // The non-breaking space keeps text wrapping from splitting the two words.
                    subSystemCollection.Add("GL,GP,GR", "General\u00A0Ledger");
                    subSystemCollection.Add("CA", "Cash");
                    subSystemCollection.Add("AR,PRA,GP,GR", "Receivable");
                    subSystemCollection.Add("AP,PRA,GP", "Payable");
                    subSystemCollection.Add("IN", "Site");
                    subSystemCollection.Add("ZC", "Project");
                    subSystemCollection.Add("FA", "Assets");
                    subSystemCollection.Add("TX", "Personal Income Tax");
                    subSystemCollection.Add("US", "User");
                    subSystemCollection.Add("DV", "Unit");
                    subSystemCollection.Add("*", "All");
                }
                return subSystemCollection;
            }
        }
        /// <summary>
        /// Maps subsystem keys to display names. Dictionary.Add throws on a repeated key, so each
        /// key appears only once.
        /// </summary>
        public class SubSystemCollection : System.Collections.Generic.Dictionary<string, string>
        {
            /// <summary>
            /// Puts ';' before every key, so keys "CT" and "SM" give ";CT;SM" with a leading ';',
            /// and an empty collection gives "". Group keys keep their inner commas.
            /// </summary>
            public override string ToString()
            {
                string text = "";
                foreach (string current in base.Keys)
                {
                    text = text + ";" + current;
                }
                return text;
            }
        }
    }
}

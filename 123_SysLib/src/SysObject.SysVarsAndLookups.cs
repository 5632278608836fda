/*
 * Loads per-code settings from in-memory DataTables into configuration values and exposes keyed
 * lookups over several cached tables. LoadSysVars pulls one code's rows through GetDmctInfo and
 * GetFreeCodeInfo and writes selected columns into configuration through GetRowString, which falls
 * back to the current value. The lookup getters mostly return a schema-preserving empty clone when
 * nothing matches, so callers can read Rows without a null check. Two name-keyed stores,
 * sessionFlags and sessionCache, are reached through trimmed names, and IsAvailable caches a
 * queried database name after its first call.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using App;

namespace SysLib
{
    public partial class SysObject : MarshalByRefObject, IDisposable
    {
        /// <summary>
        /// Any exception ends the method silently, so configuration values written before the
        /// failure stay as they are.
        /// </summary>
        void LoadSysVars(string ma_ct)
        {
            try
            {
                if (string.IsNullOrEmpty(ma_ct)) return;
                ma_ct = ma_ct.ToString().Trim();

                DataTable dmctInfo = GetDmctInfo(ma_ct);
                if (dmctInfo == null) return;

                // Row index 22 exists only when there are at least 23 rows; the value at row 26
                // can then blank it out so nothing is written.
                if (dmctInfo.Rows.Count > 22)
                {
                    string str = dmctInfo.Rows[22][StringTable.ReadString(3210)].ToString().Trim();

                    if (dmctInfo.Rows.Count > 26)
                    {
                        var gc = dmctInfo.Rows[26][StringTable.ReadString(3210)].ToString().Trim();
                        if (gc.Equals(StringTable.ReadString(3225))) str = "";
                    }
                    if (str != "") 
                        CLJ.SetConfigValue(this, StringTable.ReadString(3240), str);
                }

                // Only the first matching row is used; each of the lines below keeps the current
                // configuration value when that row's column is blank or absent.
                DataTable freeCodeInfo = GetFreeCodeInfo(ma_ct);
                if (freeCodeInfo == null || freeCodeInfo.Rows.Count == 0) return;

                DataRow rowInfo = freeCodeInfo.Rows[0];
                // The current value is read first as the fallback; if it is null, ToString throws
                // and the remaining assignments are skipped by the outer catch.
                CLJ.SetConfigValue(this, StringTable.ReadString(3259), GetRowString(rowInfo, StringTable.ReadString(3274), CLJ.GetConfigValue(this, StringTable.ReadString(3259)).ToString()));
                CLJ.SetConfigValue(this, StringTable.ReadString(3295), GetRowString(rowInfo, StringTable.ReadString(3310), CLJ.GetConfigValue(this, StringTable.ReadString(3295)).ToString()));
                CLJ.SetConfigValue(this, StringTable.ReadString(3321), GetRowString(rowInfo, StringTable.ReadString(3330), CLJ.GetConfigValue(this, StringTable.ReadString(3321)).ToString()));
                CLJ.SetConfigValue(this, StringTable.ReadString(3343), GetRowString(rowInfo, StringTable.ReadString(3358), CLJ.GetConfigValue(this, StringTable.ReadString(3343)).ToString()));
                CLJ.SetConfigValue(this, StringTable.ReadString(3371), GetRowString(rowInfo, StringTable.ReadString(3382), CLJ.GetConfigValue(this, StringTable.ReadString(3371)).ToString()));
                CLJ.SetConfigValue(this, StringTable.ReadString(3399), GetRowString(rowInfo, StringTable.ReadString(3418), CLJ.GetConfigValue(this, StringTable.ReadString(3399)).ToString()));
                CLJ.SetConfigValue(this, StringTable.ReadString(3439), GetRowString(rowInfo, StringTable.ReadString(3460), CLJ.GetConfigValue(this, StringTable.ReadString(3439)).ToString()));
                CLJ.SetConfigValue(this, StringTable.ReadString(3483), GetRowString(rowInfo, StringTable.ReadString(3500), CLJ.GetConfigValue(this, StringTable.ReadString(3483)).ToString()));
                CLJ.SetConfigValue(this, StringTable.ReadString(3529), GetRowString(rowInfo, StringTable.ReadString(3548), CLJ.GetConfigValue(this, StringTable.ReadString(3529)).ToString()));
                CLJ.SetConfigValue(this, StringTable.ReadString(3579), GetRowString(rowInfo, StringTable.ReadString(3598), CLJ.GetConfigValue(this, StringTable.ReadString(3579)).ToString()));
                CLJ.SetConfigValue(this, StringTable.ReadString(3625), GetRowString(rowInfo, StringTable.ReadString(3646), CLJ.GetConfigValue(this, StringTable.ReadString(3625)).ToString()));
                CLJ.SetConfigValue(this, StringTable.ReadString(3675), GetRowString(rowInfo, StringTable.ReadString(3694), CLJ.GetConfigValue(this, StringTable.ReadString(3675)).ToString()));
                CLJ.SetConfigValue(this, StringTable.ReadString(3721), GetRowString(rowInfo, StringTable.ReadString(3742), CLJ.GetConfigValue(this, StringTable.ReadString(3721)).ToString()));
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Returns the trimmed field text, or defaultValue when the column is missing (the indexer
        /// throws and the throw is caught) or the text is empty or whitespace; for example "  "
        /// gives defaultValue.
        /// </summary>
        static string GetRowString(DataRow row, string field, string defaultValue)
        {
            try
            {
                string str = "";
                str = row[field].ToString().Trim();
                if (str != "") return str;
            }
            catch
            {
            }
            return defaultValue;
        }
        public DataTable GetPostInfo(string ma_ct)
        {
            // FindRows searches on the DefaultView's sort key, so that view must have a Sort set
            // on the matching column.
            DataRowView[] rows = DmPostInfo.DefaultView.FindRows(ma_ct);
            if (rows.Length == 0) return DmPostInfo.Clone();
            return rows.Select(row => row.Row).CopyToDataTable();
        }
        public object GetSysVar(string SysName)
        {
            // The lambda assigns the trimmed name back to SysName, so the indexer below uses the
            // trimmed key; a missing name yields "" rather than null.
            if (!sessionFlags.Any(kp => kp.Key == (SysName = SysName.Trim()))) return "";
            return sessionFlags[SysName];
        }
        public object GetSysVar2(string SysName)
        {
            if (!sessionCache.Any(kp => kp.Key == (SysName = SysName.Trim()))) return "";
            return sessionCache[SysName];
        }
        public void AddSysvar(string SysName, object value)
        {
            // The key is trimmed here so that GetSysVar, which also trims, finds it.
            sessionFlags.Add(SysName.Trim(), value);
        }
        public void SetSysvar(string SysName, object value)
        {
            sessionFlags[SysName.Trim()] = value;
        }
        public void AddSysvar2(string SysName, object value)
        {
            sessionCache.Add(SysName.Trim(), value);
        }

        /// <summary>
        /// Unlike the add and set methods, the name is not trimmed, so " x" will not remove a key
        /// stored as "x".
        /// </summary>
        public void RemoveSysvar(string name)
        {
            if (sessionFlags.Any(kp => kp.Key == name))
                sessionFlags.Remove(name);
        }

        public void RemoveSysvar(string[] names)
        {
            foreach (var name in names)
            {
                if (sessionFlags.Any(kp => kp.Key == name))
                    sessionFlags.Remove(name);
            }
        }

        public void SetSysvar2(string SysName, object value)
        {
            sessionCache[SysName.Trim()] = value;
        }
        public DataTable GetDmdmInfo(string Ma_dm)
        {
            // This getter returns null for an unloaded table, whereas the other getters return a
            // cloned empty table.
            if (DmdmInfo == null) return null;
            DataRowView[]rows=DmdmInfo.DefaultView.FindRows(Ma_dm);
            return rows.Length > 0 ? rows.Select(row => row.Row).CopyToDataTable() : DmdmInfo.Clone();
        }
        public DataTable GetDmctInfo(string Ma_ct)
        {
            DataTable result = DmctInfo.Clone();
            // Select()[0] throws when no row matches, so the result always holds exactly one row,
            // the first match; LoadSysVars relies on its catch for the no-match case.
            result.Rows.Add(DmctInfo.Select(StringTable.ReadString(3771) + Ma_ct + StringTable.ReadString(3790))[0].ItemArray);
            return result;
        }
        public DataTable GetFreeCodeInfo(string Ma_ct)
        {
            DataRowView[] rows = FreeCodeInfo.DefaultView.FindRows(Ma_ct);
            return rows.Length > 0 ? rows.Select(row => row.Row).CopyToDataTable() : FreeCodeInfo.Clone();
        }
        public DataTable GetDmfileInfo(string path,string file_name)
        {
            // Every row matching both path and file_name is copied into a clone with the same
            // schema.
            var rows = DmfileInfo.Select(string.Format(StringTable.ReadString(3793), path, file_name));
            DataTable result = DmfileInfo.Clone();
            for (int i = 0; i < rows.Count(); i++)
                result.Rows.Add(rows[i].ItemArray);
            return result;
        }
        public int GetDatabaseFieldLength(string Field)
        {
            DataRowView[] rows = DatabaseFieldLength.DefaultView.FindRows(Field);
            // Returns 0 when the field is not listed; the cast requires the stored column value to
            // be a boxed int, or it throws InvalidCastException.
            return rows.Length == 0 ? 0 : (int)rows[0][StringTable.ReadString(3862)];
        }

        public void RegisterClientID(int ID)
        {
            SysClient.Add(ID);
        }

        public void UnRegisterClientID(int ID)
        {
            // The boolean from Remove is discarded, so unregistering an unknown ID raises no error
            // here.
            bool b = SysClient.Remove(ID);
        }

        public void SetMainWindowHandle(IntPtr ptr)
        {
            MainWindowHandle = ptr;
        }

        private bool IsAvailable
        {
            get
            {
                // An empty cachedDbName means the query has not run yet; after the first call the
                // result is answered from the cache.
                if (cachedDbName != "")
                {
                    return cachedDbName == StringTable.ReadString(3883);
                }
                SqlCommand sqlCommand = new SqlCommand(StringTable.ReadString(3886));
                DataTable dt = CDataBase.ExecuteReturnDataSet(this, sqlCommand).Tables[0];
                if (dt.Rows.Count > 0) cachedDbName = dt.Rows[0][StringTable.ReadString(603)].ToString().Trim();
                // A fallback name is stored when the query returns nothing, so the query is not
                // repeated on later calls.
                if (cachedDbName == "") cachedDbName = StringTable.ReadString(3979);
                return cachedDbName == StringTable.ReadString(3883);
            }
        }

        public string Database
        {
            get
            {
                // The catalog is parsed from the connection string on every access and not cached.
                var sqlBuilder = new SqlConnectionStringBuilder(CDataBase.GetConnectionString(this));
                string str = sqlBuilder.InitialCatalog;
                str = str.Replace(StringTable.ReadString(3790), StringTable.ReadString(3982));
                return str;
            }
        }

        public DataTable GetRegInfoOf(string ma_dvcs)
        {
            // Delegates to LoadStoredTable with the unit code passed through unchanged.
            return LoadStoredTable(ma_dvcs);  
        }
    }
}

/*
 * Loads a common-code table from the database and decrypts it only if a stored MD5 matches a
 * version fingerprint. It also decodes registration rows in even/odd pairs, keeps local files in
 * line with server copies by comparing MD5 hashes, and sets password fields on the first user row.
 * File paths are resolved against the startup path in one shared way: "Default" means the startup
 * path itself, and a leading backslash means a folder under it. Most failures are swallowed or
 * shown in a message box rather than rethrown.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Windows;


namespace SysLib
{
    public partial class SysObject : MarshalByRefObject, IDisposable
    {
        #region ========== LoadStoredTable ==========
        /// <summary>
        /// 공통코드 정보 리턴
        /// </summary>
        private DataTable LoadStoredTable(string CommonGrp)
        {
            try
            {
                string sQuery = "";
                // When IsAvailable is false, a different resource query is used, but it is given
                // the same @CommonGrp parameter.
                if (IsAvailable) sQuery = ComFunction.GetSqlQuerySM(SqlResource.GetCommonInfo, this.GetType(), Properties.Resources.GetCommonInfo);
                else sQuery = Properties.Resources.GetCommonData;

                SqlCommand cmd = new SqlCommand(sQuery);

                cmd.Parameters.Add("@CommonGrp", SqlDbType.VarChar).Value = CommonGrp;

                DataSet ds          = ExecSql(cmd);
                // The query must return two result sets: the data rows and a version row. With
                // fewer, the method gives up. If the version table has no rows, the exception is
                // caught below and the method also returns null.
                if( ds.Tables.Count < 2 )
                {
                    return null;
                }
                DataTable dt        = ds.Tables[0];
                DataTable dt2       = ds.Tables[1];

                if( dt.Rows.Count == 0 )
                {
                    return null;
                }

                // The version timestamp becomes a Windows file time (100-ns ticks since 1601 UTC)
                // before it is encoded into the fingerprint, so a changed timestamp changes the
                // hash.
                DateTime dtLatestVersion    = (DateTime)dt2.Rows[0]["CdClnm"];
                long lLatestVersion         = dtLatestVersion.ToFileTime();
                string sVersion             = SmEncrypt.ToAlphabetString(lLatestVersion);
                string sAppVersion          = dt2.Rows[0][0].ToString();

                // The fingerprint combines the app version, the encoded timestamp and the runtime
                // type name. After MD5 hashing, it must equal the lower-cased CmnProc of the first
                // data row, or no table is returned.
                string sInfo =  string.Format("Provider=System.Xml;Data Source=SMDB;Extended Properties=\"{0},{1},{2}\"",
                                                        sAppVersion, sVersion, this.GetType()).Trim();
                sInfo   = SmEncrypt.ComputeMd5Hex(Encoding.UTF8.GetBytes(sInfo));

                if( sInfo != dt.Rows[0]["CmnProc"].ToString().ToLower() )
                {
                    return null;
                }

                // Only the first data row's MandhState bytes are decrypted; any other rows are
                // ignored.
                Byte[] databyte     = (Byte[])dt.Rows[0]["MandhState"];
                DataTable dtResult  = DecryptToTable(databyte);

                return dtResult;
            }
            catch(Exception)
            {
            }
            return null;
        }
        #endregion

        public DataTable GetRegInfo()
        {
            // RegInfo is decoded on every call, so each caller gets a fresh copy, or null when the
            // pair check fails.
            return(DecodeTable(RegInfo));
        }

        static private DataTable DecodeTable(DataTable dt)
        {
            if( dt == null ) return  null;

            DataTable dt2 = new DataTable();        // 임시

            try
            {
                // The work is done on a copy, so the source table keeps its CmnProc column and
                // stays untouched.
                dt2 = dt.Copy();

                dt2.Columns.Add("TABERROR", typeof(string));

                bool Err1 = true;
                string sID = BuildFirstKey();
                string sPWD = BuildSecondKey();

                int nAlid   = GetCycleFiveValue();
                int nHash   = GetCycleThreeValue();

                byte[] temp2            = null;
                byte[] databyte         = null;

                // Even rows use the first key and the five-cycle value, and odd rows use the
                // second key and the three-cycle value. A row that cannot be transformed gets an
                // empty string in TABERROR.
                for( int i = 0; i < dt2.Rows.Count; i++ )
                {
                    temp2   = (byte[])dt2.Rows[i]["CmnProc"];

                    if( i%2 == 0 )
                    {
                        databyte = SmEncrypt.Transform(temp2, SmEncrypt.GetUtf8Bytes(sID), nAlid, 1);
                        if( databyte == null  )
                        {
                            dt2.Rows[i]["TABERROR"] = "";
                        }
                        else
                        {
                            dt2.Rows[i]["TABERROR"] = SmEncrypt.DecodeUtf8(databyte);
                        }
                    }
                    else
                    {
                        databyte = SmEncrypt.Transform(temp2, SmEncrypt.GetUtf8Bytes(sPWD), nHash, 1);
                     
						if (databyte == null)
						{
							dt2.Rows[i]["TABERROR"] = "";
						}
						else
						{
							dt2.Rows[i]["TABERROR"] = SmEncrypt.DecodeUtf8(databyte);
						}

                        // Each odd row must decode to the same text as the even row before it. For
                        // example, rows 0 and 1 both decoding to "A" passes, but "A" against "B"
                        // nulls the whole result. With an odd row count, the last even row is not
                        // checked.
                        if (dt2.Rows[i]["TABERROR"].ToString() != dt2.Rows[i - 1]["TABERROR"].ToString()) Err1 = false;
                    }
                }
                // The encrypted column is removed only on success. If an exception occurs, the
                // partly filled copy is returned with CmnProc still present.
                dt2.Columns.Remove("CmnProc");

                if (!Err1) dt2 = null;
            }
            catch( Exception ex )
            {
                DetailMessageBox.Show(ex.Message);
            }

            return dt2;
        }
        #region ==========  파일 동기화 ==========
        /// <summary>
        /// 클라이언트와 서버의 파일 정보를 가져와 비교해 파일이 없는 경우 새로 내려받는다.
        /// </summary>
        public void SynchroFile(string sPath, string sFileName)
        {
            try
            {
                SqlCommand cmd  = new SqlCommand(string.Format(Properties.Resources.GetUpdate_File));
                cmd.Parameters.Add("sPath", SqlDbType.NVarChar).Value           = sPath;
                cmd.Parameters.Add("sFileName", SqlDbType.NVarChar).Value       = sFileName;
                
                // A null scalar means the server has nothing for this path and name, so nothing is
                // downloaded.
                object obj  = ExecFileScalar(cmd);
                if (obj == null) return;

                DownFile(sPath, sFileName, obj.ToString());
            }
            catch (Exception)
            {
                
            }
        }

        public void SynchroFile(string[] paths, string[] filenames)
        {
            try
            {
                // Builds one parameter name per path. Three paths give @File0,@File1,@File2, which
                // are appended to the query text as a comma list.
                string[] sPath = paths.Select((p, index) => ("@File" + index)).ToArray();
                string ar_Path      = SqlResource.GetUpdate_File + string.Join(",", sPath);

                SqlCommand  cmd     = new SqlCommand(ar_Path);
                for (int i = 0; i < sPath.Length; i++)
                {
                    // Each value is path + "/" + file name. This assumes filenames is at least as
                    // long as paths; otherwise the exception is swallowed and nothing is
                    // downloaded.
                    cmd.Parameters.AddWithValue(sPath[i], paths[i] + "/" + filenames[i]);
                }
                DataSet     ds      = ExecSql(cmd);

                foreach (DataRow dr in ds.Tables[0].Rows)
                {
                    // Every row returned is downloaded, using its PATH, FILENAME and FILE columns.
                    DownFile(dr["PATH"].ToString(), dr["FILENAME"].ToString(), dr["FILE"].ToString());
                }
            }
            catch (Exception)
            {

            }
        }

        public void SynchroFile(string sPath, string sFileName, string HashCode)
        {
            try
            {
                // Without a server hash there is nothing to compare against, so no download is
                // attempted.
                if ( string.IsNullOrEmpty(HashCode) )
                {
                    return;
                }

                string str = sPath;
                if (str.Equals("Default") )    str = this.M_StartUp_Path;
                else
                {
                    // The leading backslashes are dropped before combining with the startup path.
                    if (str.Length > 1 && str.StartsWith("\\"))
                    {
                        // A path such as \Plugins becomes <startup path>\Plugins. A lone backslash
                        // and paths without one are left as given.
                        str = Path.Combine(this.M_StartUp_Path, str.TrimStart('\\'));
                    }
                }
                string FileInfo = Path.Combine(str, sFileName);

                if (File.Exists(FileInfo))
                {
                    string File_Hash_Code = ComputeMd5Hash(FileInfo);
                    // The comparison is case-sensitive, and ComputeMd5Hash returns lowercase hex,
                    // so the server hash must also be lowercase to skip the download.
                    if (HashCode.Equals(File_Hash_Code)) return;
                }

                SqlCommand cmd = new SqlCommand(Properties.Resources.GetUpdate_File);

                // The query receives the caller's original sPath, not the resolved directory.
                cmd.Parameters.Add("sPath", SqlDbType.NVarChar).Value           = sPath;
                cmd.Parameters.Add("sFileName", SqlDbType.NVarChar).Value       = sFileName;

                DirectoryInfo m_DirInfo = new DirectoryInfo(str);
                EnsureDirectory(m_DirInfo);

                if( File.Exists(FileInfo) ) 
                {
                    // Clearing read-only or hidden attributes lets FileMode.Create truncate and
                    // overwrite the existing file.
                    File.SetAttributes(FileInfo, FileAttributes.Normal);
                }

                // If no data comes back, this is null and an exception is thrown into the catch
                // below before the file is opened.
                Byte[] bmpdata = (Byte[])ExecFileScalar(cmd);
                if (bmpdata == null) throw new ArgumentNullException("bmpdata");
                using (FileStream fs = new FileStream(FileInfo, FileMode.Create, FileAccess.ReadWrite))
                {
                    fs.Write(bmpdata, 0, bmpdata.Length);
                    fs.Close();
                }
            }
            catch (Exception e)
            {
                MessageBoxResult result = DetailMessageBox.Show(@"파일을 내려받을 수 없습니다." + "\r\n호출함수: SynchroFile \r\n"+ e.Message);
            }
        }

        public bool IsLatestVersion(string sPath, string sFileName)
        {
            // Finds the row whose first column equals sPath and whose FILENAME equals sFileName.
            // If there is no match, HashCode is null and the file counts as up to date.
            string HashCode = DmfileInfo.AsEnumerable().Where(row => row.ItemArray[0].Equals(sPath) && (row.Field<string>("FILENAME")).Equals(sFileName))
                            .Select(row => row.Field<string>("FILESHECCODE")).FirstOrDefault();
            return IsLatestVersion(sPath, sFileName, HashCode);
        }

        public bool IsLatestVersion(string sPath, string sFileName, string HashCode)
        {
            bool result = true;
            // Without a hash the result stays true, so unknown files are never reported as
            // outdated.
            if ( string.IsNullOrEmpty(HashCode) == false)
            {
                string sDir = sPath;
                if (sDir.Equals("Default")) sDir = this.M_StartUp_Path;
                else if (sDir.Length > 1 && sDir.StartsWith("\\")) sDir = Path.Combine(this.M_StartUp_Path, sDir.TrimStart('\\'));
                else sDir = Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, sDir);
                if (File.Exists(Path.Combine(sDir, sFileName)) )
                {
                    try
                    {
                        string sHashCode = ComputeMd5Hash(Path.Combine(sDir, sFileName));
                        if (!HashCode.Equals(sHashCode)) result = false;
                    }
                    catch (Exception e)
                    {
                        // If hashing fails, the message is shown and the result stays true.
                        MessageBoxResult rst = DetailMessageBox.Show(@"파일을 내려받을 수 없습니다." + "\r\n호출함수: SynchroFile \r\n" + e.Message);
                    }
                }
                else result = false;
            }

            return result;
        }

        string ComputeMd5Hash(string sFileName)
        {
            FileStream rfs      = new FileStream(sFileName, FileMode.Open, FileAccess.Read);
            MD5 rFileCheck      = MD5.Create();
            rFileCheck.ComputeHash(rfs);

            rfs.Close();

            // MD5 yields 16 bytes, formatted as 32 lowercase hex characters. For example, byte
            // 0x0A becomes "0a".
            byte[] Filebytes    = rFileCheck.Hash;
            StringBuilder sb    = new StringBuilder();

            for (int i = 0; i < Filebytes.Length; i++)
            {
                sb.Append(Filebytes[i].ToString("x2"));
            }

            string str          = sb.ToString();
            return str;
        }

        void EnsureDirectory(DirectoryInfo DirInfo)
        {
            // Recursing to the root first means directories are created from the top down, so each
            // parent exists before its child is created.
            if (DirInfo.Parent != null) EnsureDirectory(DirInfo.Parent);
            if (!DirInfo.Exists) DirInfo.Create();
        }
        #endregion

        #region ==========  기타 함수들 ==========
        public void SetUserPassword(string pass)
        {
            // Only the first row is changed. A null or empty UserInfo is a no-op.
            if ( UserInfo != null && UserInfo.Rows.Count > 0 ) UserInfo.Rows[0]["PWD"] = pass;
        }

        public void SetUserPassword2(string pass)
        {
            // Same as SetUserPassword but writes the PWD2 column.
            if (UserInfo != null && UserInfo.Rows.Count > 0 ) UserInfo.Rows[0]["PWD2"] = pass;
        }
        #endregion
    }
}

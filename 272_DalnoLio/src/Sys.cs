/*
 * Holds the application-wide state and helpers reached through the static Sys class. It keeps
 * per-session caches of login user data, system variables, user options, registration details and
 * local settings, and adds conversion, hashing, lookup-filter and small database helpers. Most
 * cached values are read from StartupBase.SysObj on first access and kept in private fields, where
 * a sentinel ("", "NONE", -1 or null) means "not read yet". Sys.Reset runs from the static
 * constructor and can be called again: it returns those caches to their sentinels, clears the Data
 * lookup caches and reapplies the thread culture and date separator. LocalSetting stores its
 * values as an XML DataSet file and rewrites the whole file on every write.
 */
using System.Reflection;
using System.IO;
using System.Text;
using System;
using System.Collections.Generic ;
using System.Data;
using System.Data.SqlClient ;
using System.Globalization ;
using System.Linq;
using System.Threading;
using System.Windows ;
using System.Security.Cryptography;

namespace DalnoLio {
    /// <summary>
    /// Tổng hợp các phương thức có hàm static hữu dụng dùng trong ứng dụng
    /// </summary>
    public sealed class Sys{
        /// <summary>
        /// Static field initializers run before the static constructor, so all six singletons exist
        /// when the constructor calls Reset. Each is created once and reused for the whole run;
        /// Reset clears their contents and never replaces the objects.
        /// </summary>
        private static UserInfo _userinfo = new UserInfo() ;
        private static Sysvar _sysvar = new Sysvar();
        private static Sysvar2 _sysvar2 = new Sysvar2();
        private static UserOption _option = new UserOption();
        private static RegInfo _reg = new RegInfo() ;
        private static LocalSetting setting = new LocalSetting() ;
        /// <summary>
        /// A fixed en-US culture with "." as decimal and "," as group separator, independent of the
        /// user's number options. Text formatted with it reads the same on any machine: 1234.5 with
        /// format "N1" gives "1,234.5".
        /// </summary>
        public static readonly CultureInfo StdCultureInfo;
        /// <summary>
        /// Lấy giá trị thông tin người dùng được ghi nhận khi đăng nhập.
        /// </summary>
        public static UserInfo User { get { return _userinfo;} }
        /// <summary>
        /// Lấy giá trị tham số của SmErp.
        /// </summary>
        public static Sysvar Var { get { return _sysvar; } }
        /// <summary>
        /// Lấy giá trị tham số của SmErp.
        /// </summary>
        public static Sysvar2 Var2 { get { return _sysvar2; } }
        /// <summary>
        /// Lấy giá trị tùy chọn của người dùng.
        /// </summary>
        public static UserOption Option { get { return _option; } }
        public static RegInfo Reg { get { return _reg; } }
        /// <summary>
        /// Lấy giá trị thiết lập cục bộ.
        /// </summary>
        public static LocalSetting Setting { get { return setting; } }

        /// <summary>
        /// Builds StdCultureInfo first and then calls Reset. Reset can rely on the singleton fields
        /// because their initializers have already run.
        /// </summary>
        static Sys(){
            StdCultureInfo = new CultureInfo("en-US");
            StdCultureInfo.NumberFormat.NumberDecimalSeparator = ".";
            StdCultureInfo.NumberFormat.NumberGroupSeparator = ",";
            Reset();
        }

        /// <summary>
        /// Text of a value; "" for null or DBNull.
        /// </summary>
        internal static string GetStr(object value) {
            return value == null || value == DBNull.Value ? "" : value.ToString();
        }

        /// <summary>
        /// Khởi tạo lại đầu diễn lại thông tin
        /// </summary>
        public static void Reset() {
            // One catch covers every step and swallows any exception. If Var.Reset throws, Option,
            // Reg, Setting and the Data caches keep their old contents and the culture is not
            // applied.
            try{
                User.Reset() ;
                Var.Reset() ;
                Var2.Reset();
                Option.Reset() ;
                Reg.Reset() ;
                Setting.Reset() ;
                
                // These Data caches are class-level statics, separate from the singletons above.
                // Clearing them makes account, catalogue and process lookups hit the database
                // again for the new session.
                Sys.Data.Dmtk.Reset() ;
                Sys.Data.Dmdm.Reset() ;
                Sys.Data.Dmprocess.Reset();
                // The SQL error-message language follows StartupBase.M_LAN. This runs before the
                // SysObj check, so it is applied even before login.
                SysLib.SqlErrMsg.SetLan(StartupBase.M_LAN);
                // With no SysObj there is no culture and no option to read, so the thread culture
                // stays as it is. The caches above are still cleared.
                if (StartupBase.SysObj == null) return ;
                // Only the calling thread's culture changes. Threads that are already running keep
                // their own culture.
                Thread.CurrentThread.CurrentCulture = StartupBase.SysObj.SysCultureInfo;
                 // Takes only the first character of the date-separator option, so "-" turns
                 // ShortDatePattern into "dd-MM-yyyy" and "." turns it into "dd.MM.yyyy". An empty
                 // option makes Substring throw; the outer catch absorbs this and the date
                 // patterns stay unchanged.
                 string datesep = Option["M_DATE_SEPARATOR"].ToString().Substring(0, 1) ;
                if ( datesep!= "" ) {
                    Thread.CurrentThread.CurrentCulture.DateTimeFormat.DateSeparator = datesep ;
                    Thread.CurrentThread.CurrentCulture.DateTimeFormat.ShortDatePattern = "dd/MM/yyyy".Replace("/", datesep) ;
                    Thread.CurrentThread.CurrentCulture.DateTimeFormat.FullDateTimePattern = "dd-MM-yyyy HH:mm:ss".Replace("/", datesep) ;
                }
            }
            catch (Exception){}
        }

        #region Local Setting
        /// <summary>
        /// Cho phép đọc/ghi dữ liệu cục bộ phục vụ cho ứng dụng.
        /// </summary>
        public class LocalSettingCollection
        {
            /// <summary>
            /// Folder that holds every ".info" file in this collection. It is set once by the
            /// private constructor that Create calls.
            /// </summary>
            private string Path { get; set; }
            private LocalSettingCollection() { }
            private LocalSettingCollection(string path) { Path = path; }

            /// <summary>
            /// Builds "&lt;name&gt;.info" inside Path and returns a new LocalSetting every time,
            /// with no caching. Two fetches of the same name give separate objects, and each loads
            /// the file on its first read. An empty name, or an exception while combining the path,
            /// gives null.
            /// </summary>
            public LocalSetting this[string name]
            {
                get
                {
                    try
                    {
                        if (string.IsNullOrEmpty(name))
                            return null;
                        string settingfile = System.IO.Path.Combine(Path, string.Format("{0}.info", name));
                        LocalSetting setting = new LocalSetting(settingfile);
                        return setting;
                    }
                    catch (Exception)
                    {
                    }
                    return null;
                }
            }

            /// <summary>
            /// Returns null for an empty path or when the folder cannot be created, so callers such
            /// as App.Settings must check for null before indexing it.
            /// </summary>
            internal static LocalSettingCollection Create(string path)
            {
                if (string.IsNullOrEmpty(path)) return null;
                try {
                    if (!System.IO.Directory.Exists(path))
                        System.IO.Directory.CreateDirectory(@path);
                    // Checks existence again after CreateDirectory. A folder that still does not
                    // exist yields null instead of a collection whose files cannot be written.
                    if (!System.IO.Directory.Exists(path)) return null;
                }
                catch (Exception){
                        return null;
                }
                return new LocalSettingCollection(path);
            }
        }
        /// <summary>
        /// Cho phép đọc/ghi dữ liệu cục bộ phục vụ cho ứng dụng.
        /// </summary>
        public class LocalSetting
        {
            /// <summary>
            /// Settings table loaded by OpenTable on first use and kept until Reset. It has string
            /// columns Name and Value, and its default view is sorted by Name so FindRows can look
            /// up a key.
            /// </summary>
            private DataTable tblData = null ;
            /// <summary>
            /// Selector for Create. 1 is the only value with its own case; any other value gives an
            /// instance whose file name comes from the connection string.
            /// </summary>
            internal const int AppData = 1 ;

            /// <summary>
            /// An empty string means "not derived yet". SettingFileName fills it on first use, and
            /// Reset empties it again.
            /// </summary>
            string _filename = "" ;
            public LocalSetting(string filename) { _filename = filename ; }
            /// <summary>
            /// Cho phép QTHT tạo sẵn 1 đường dẫn data
            /// </summary>
            internal LocalSetting() { }
            /// <summary>
            /// If no file name was given, derives one from the MD5 of the connection string: 32
            /// lowercase hex digits plus ".fls", placed in the user's temp folder. Each database
            /// connection therefore gets its own file. Before SysObj exists the result is "", and
            /// OpenTable then returns null.
            /// </summary>
            string SettingFileName {
                get {
                    if ( _filename != "" ) return _filename ;
                    if ( StartupBase.SysObj == null ) return "" ;
                    _filename = Sys.Data.GetMd5Hash(StartupBase.SysObj.M_ConnectString) ;
                    _filename = System.IO.Path.Combine(System.IO.Path.GetTempPath(), string.Format("{0}.fls", _filename)) ;
                    return _filename ;
                }
            }

            /// <summary>
            /// Only the AppData selector gets a fixed per-user file. Sys.App.Data is created this
            /// way; Sys.Setting uses the parameterless constructor instead.
            /// </summary>
            internal static LocalSetting Create(int init) {
                switch (init)
                {
                    case LocalSetting.AppData:
                        {
                            String apppath = "";
                            // The file name is the MD5 hex of a fixed text plus ".fls". It is the
                            // same on every machine and does not depend on the connection string.
                            String settingfile = String.Format("{0}.fls", Sys.Data.GetMd5Hash("FA11_R09"));
                            try {
                                // The path is the per-user ApplicationData folder plus a "FA11"
                                // subfolder, created when it is missing.
                                apppath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                                apppath = System.IO.Path.Combine(apppath, "FA11");
                                if (!System.IO.Directory.Exists(apppath)) System.IO.Directory.CreateDirectory(apppath);
                                settingfile = System.IO.Path.Combine(apppath, settingfile);
                            }
                            catch (Exception) {
                                // If resolving or creating the ApplicationData folder throws, the
                                // same file name is placed in the executable's folder instead.
                                settingfile = System.IO.Path.Combine(Sys.Env.AppPath, settingfile);
                            }
                            return new LocalSetting(settingfile);
                        }
                }
                return new LocalSetting();
            }
            public void Reset()
            {
                // Also clears a file name given to the constructor. After Reset this instance
                // derives its name from the connection string instead.
                _filename = "" ;
                // Dropping the table forces the next read to load the file again, so values
                // written by another instance become visible.
                tblData = null ;
            }
            /// <summary>
            /// Đọc hoặc ghi giá trị hiện tại cho ứng dụng 
            /// </summary>
            /// <param name="name">Tên của giá trị cục bộ</param>
            public string this[string name]{
                get {return GetValue(name);}
                set {SetValue(name,value);}
            }
            /// <summary>
            /// True when the settings hold a row with that name.
            /// </summary>
            public bool IsHas(string name)
            {
                // Relies on the Name sort set by OpenTable. A missing file table and any exception
                // both count as "not present".
                try {
                    DataTable tbl = OpenTable() ;
                    return tbl != null && tbl.DefaultView.FindRows(name).Length > 0 ;
                }
                catch (Exception) {}
                return false ;
            }
            /// <summary>
            /// Đọc giá trị hiện tại cho ứng dụng 
            /// </summary>
            /// <param name="name">Tên của giá trị cục bộ</param>
            /// <returns>Giá trị kiểu chuỗi</returns>
            string GetValue(string name) {
                // Looks the name up in the sorted view and returns the Value of the first match. A
                // missing table, a missing name and any exception all return "".
                try{
                    DataTable tbl = OpenTable() ;
                    if ( tbl == null ) return "" ;
                    DataRowView[] rows = tbl.DefaultView.FindRows(name) ;
                    if (rows.Length > 0 ) 
                        return rows[0]["Value"].ToString() ;
                    // A missing name is added to the table as an empty row in memory only. It
                    // reaches the file the next time SetValue writes the whole DataSet.
                    tbl.Rows.Add(new object[] { name, ""});
                    return "" ;
                }
                catch (Exception) {}
                return "" ;              
            }
            /// <summary>
            /// Ghi dữ liệu cục bộ phục vụ cho ứng dụng.
            /// </summary>
            /// <param name="name">Tên của giá trị cục bộ</param>
            /// <param name="value">Giá trị ghi vào</param>
            void SetValue(string name, string value) {
                // Updates the first row with that name or appends a new one, then saves. Any
                // failure is swallowed, so the caller cannot tell whether the write reached disk.
                try {
                    DataTable tbl = OpenTable() ;
                    if (tbl == null ) return ;
                    DataRowView[] rows = tbl.DefaultView.FindRows(name) ;
                    if (rows.Length > 0 )
                        rows[0]["Value"]=value ;  
                    else 
                        tbl.Rows.Add(name, value) ;
                    // The table always belongs to the DataSet created or read in OpenTable. The
                    // whole set is written back, replacing the file on every call.
                    DataSet tabledata = tbl.DataSet ;
                    tabledata.WriteXml(SettingFileName) ;
                }catch (Exception) {}
            }

            DataTable OpenTable() {
                // A loaded table is returned as it is. Changes made to the file by other code
                // after the first load are not seen until Reset.
                if ( tblData != null) return tblData ;
                // No file name means SysObj is missing or no name was given, so there is nothing
                // to read or create.
                if (SettingFileName == "" ) return null ;
                try {
                    // Reads whatever XML is in the file and keeps its first table. A file with no
                    // tables falls through to the creation branch below.
                    if ( System.IO.File.Exists(SettingFileName) ){
                        DataSet tabledata = new DataSet("Setting");
                        tabledata.ReadXml(SettingFileName) ;
                        if ( tabledata.Tables.Count > 0 ) tblData = tabledata.Tables[0] ;
                    }
                    // Nếu không tồn tại thì tạo vào lưu
                    if ( tblData == null ) {
                        DataSet tabledata = new DataSet("Setting");
                        tblData = new System.Data.DataTable("tbl") ;
                        tabledata.Tables.Add(tblData) ;
                        tblData.Columns.Add("Name");
                        tblData.Columns.Add("Value") ;
                        tabledata.WriteXml(SettingFileName) ;
                    }
                    // FindRows in IsHas, GetValue and SetValue needs this sort on Name. If a
                    // loaded table has no Name column, setting it throws and the catch returns
                    // null.
                    tblData.DefaultView.Sort = "Name" ;
                    return tblData ;
                }
                catch (Exception){tblData = null ;}
                return null ;
            }
        }

        #region ISysItem
        /// <summary>
        /// Chứa giá trị kiểu chuỗi được đọc ra từ SysVar 
        /// </summary>
        public struct SysItem
        {
            /// <summary>
            /// The item holds its source and a variable name; the value is fetched from Parent each
            /// time a typed property is read, never stored.
            /// </summary>
            ISysItem Parent;
            string Name;
            /// <summary>
            /// Without a name, every typed property returns its empty value: "", 0, or
            /// default(DateTime).
            /// </summary>
            internal SysItem(ISysItem parent)
            {
                this.Parent = parent; this.Name = "";
            }
            internal SysItem(ISysItem parent, string name)
            {
                this.Parent = parent; this.Name = name;
            }
            /// <summary>
            /// Returns a new item with the same parent and the given name. Sys.Var.Val["M_ROUND"]
            /// reads nothing until Str, Int, Dec or Date is used.
            /// </summary>
            public SysItem this[string name]
            {
                get
                {
                    return new SysItem(Parent, name);
                }
            }
            /// <summary>
            /// Giá trị dạng string được đọc ra từ SysVar.
            /// </summary>
            public string Str
            {
                get
                {
                    // Null or DBNull becomes "", and other values are trimmed: a stored " ABC "
                    // reads as "ABC".
                    if (Parent == null || string.IsNullOrEmpty(this.Name)) return "";
                    object obj = Parent.GetValue(this.Name);
                    if (obj == null || obj == DBNull.Value) return "";
                    return obj.ToString().Trim();
                }
            }
            public override string ToString()
            {
                return Str;
            }
            public int Int
            {
                get
                {
                    // Sys.Data.ToInt turns null and DBNull into 0 but uses Convert.ToInt32 for
                    // everything else, so non-numeric text such as "x" throws.
                    if (Parent == null || string.IsNullOrEmpty(this.Name)) return 0;
                    object obj = Parent.GetValue(this.Name);
                    return Sys.Data.ToInt(obj);
                }
            }
            public decimal Dec
            {
                get
                {
                    // Null and DBNull give 0. Other values go through Convert.ToDecimal, which
                    // parses strings with the thread's current culture.
                    if (Parent == null || string.IsNullOrEmpty(this.Name)) return 0;
                    object obj = Parent.GetValue(this.Name);
                    return Sys.Data.ToDec(obj);
                }
            }
            public DateTime Date
            {
                get
                {
                    // With no parent or name this gives default(DateTime). A name whose value is
                    // null or DBNull gives today's date through ToDate, and a value that is not a
                    // DateTime throws on the cast.
                    if (Parent == null || string.IsNullOrEmpty(this.Name)) return default(DateTime);
                    object obj = Parent.GetValue(this.Name);
                    return Sys.Data.ToDate(obj);
                }
            }
        }

        /// <summary>
        /// Lets SysItem read from both Sysvar and UserOption through one GetValue call.
        /// </summary>
        internal interface ISysItem
        {
            Object GetValue(string name);
        }
        #endregion

        /// <summary>
        /// Thông tin người dùng được ghi nhận khi đăng nhập
        /// </summary>
        public class UserInfo
        {
            /// <summary>
            /// Cached login fields. Null, "#NONAME", "#UNSET" and a null list mean "not read yet";
            /// Reset restores exactly these sentinels.
            /// </summary>
            int? _is_admin = null;
            int? _user_id = null;
            string _user_name = "#NONAME";
            string _user_dvcs = "#UNSET";
            List<string> _rights = null;
            internal UserInfo() { }
            internal void Reset()
            {
                _user_id = null;
                _is_admin = null;
                _user_name = "#NONAME";
                _user_dvcs = "#UNSET";
                _rights = null;
            }
            /// <summary>
            /// Every property here reads row 0 of StartupBase.SysObj.UserInfo directly, so it
            /// assumes login has filled that table.
            /// </summary>
            public int Is_admin
            {
                get
                {
                    if (_is_admin != null) return _is_admin.Value;
                    object value = StartupBase.SysObj.UserInfo.Rows[0]["is_admin"];
                    // A null or DBNull admin flag is cached as 1.
                    if (value == null || value == DBNull.Value) _is_admin = 1;
                    else
                    {
                        int admin = 1;
                        // TryParse writes 0 into admin when the text is not a whole number, so the
                        // preset 1 only survives for null. "1" gives 1 and "abc" gives 0.
                        int.TryParse(value.ToString(), out admin);
                        _is_admin = admin;
                    }
                    return _is_admin.Value;
                }
            }
            public bool La_nguoi_lap_phieu
            {
                get
                {
                    // The column is optional. Without it, or with a null value, the result is
                    // false; only a stored 1 gives true. Nothing here is cached.
                    if (!StartupBase.SysObj.UserInfo.Columns.Contains("la_nguoi_lap_phieu")) return false;
                    object value = StartupBase.SysObj.UserInfo.Rows[0]["la_nguoi_lap_phieu"];
                    if (value == null || value == DBNull.Value) return false;
                    int flag = 0;
                    int.TryParse(value.ToString(), out flag);
                    return flag == 1;
                }
            }
            public string Comment
            {
                // Read afresh on every access. There is no DBNull check, so the text form of
                // whatever is stored is trimmed and returned.
                get { return StartupBase.SysObj.UserInfo.Rows[0]["comment"].ToString().Trim(); }
            }
            public int M_User_Id
            {
                get
                {
                    if (_user_id != null) return _user_id.Value;
                    // Convert.ToInt32 parses the text form of the value, so an empty or
                    // non-numeric user_id throws. A successful value is cached until Reset.
                    _user_id = Convert.ToInt32(StartupBase.SysObj.UserInfo.Rows[0]["user_id"].ToString());
                    return _user_id.Value;
                }
            }
            public string M_User_Name
            {
                get
                {
                    // The name is cached after the first read. A stored name equal to the sentinel
                    // "#NONAME" would be read again on every access.
                    if (_user_name != "#NONAME") return _user_name;
                    _user_name = StartupBase.SysObj.UserInfo.Rows[0]["user_name"].ToString();
                    return _user_name;
                }
            }
            public string Ma_dvcs
            {
                get
                {
                    if (_user_dvcs != "#UNSET") return _user_dvcs;
                    _user_dvcs = StartupBase.SysObj.UserInfo.Rows[0]["ma_dvcs"].ToString().Trim();
                    return _user_dvcs;
                }
            }
            public List<string> M_Rights
            {
                get
                {
                    if (_rights != null) return _rights;
                    // Splits the rights text on '/', so "R1/R2/" gives ["R1","R2",""]. The same
                    // List instance is returned every time, so changes a caller makes to it stay
                    // in the cache.
                    _rights = StartupBase.SysObj.UserInfo.Rows[0]["rights"].ToString().Split('/').ToList();
                    return _rights;
                }
            }
            public DateTime Date
            {
                // Evaluated on each call. It gives the current date at midnight, and Time gives
                // the clock as 24-hour "HH:mm:ss".
                get { return DateTime.Now.Date; }
            }
            public string Time
            {
                get { return DateTime.Now.ToString("HH:mm:ss"); }
            }
        }

        /// <summary>
        /// Cho phép truy xuất nhiều loại thông tin khác nhau của sysvar
        /// </summary>
        /// <example>
        /// Sys.Var["M_NGUYEN_TE0"]
        /// </example>
        public class Sysvar:ISysItem
        {
            internal Sysvar() {}
            /// <summary>
            /// Đọc hoặc ghi giá trị sysvar với biến 'name'.
            /// </summary>
            /// <param name="name">tên biến cần đọc hoặc ghi vào sys var</param>
            public object this[string name] {
                // The indexer delegates to GetValue and SetValue, so it also answers "" and drops
                // writes when SysObj is missing.
                get {return GetValue (name);}
                set {SetValue(name, value) ;}
            }
            /// <summary>
            /// Đọc giá trị tham số của SmErp với biến 'name'.
            /// </summary>
            /// <param name="name">Tên của tham số cần đọc giá trị</param>
            public object GetValue(string name) {
                // Returns "" when SysObj is missing, so getters that call ToString on the result
                // do not throw.
                if (StartupBase.SysObj == null) return "" ;
                return StartupBase.SysObj.GetSysVar(name);
            }
            /// <summary>
            /// Ghi giá trị vào tham số hệ thống SmErp.
            /// </summary>
            /// <param name="name">Tên của tham số cần ghi giá trị</param>
            /// <param name="value">Giá trị cần ghi</param>
            public void SetValue(string name, Object value)
            {
                if (StartupBase.SysObj == null) return;
                // Goes through SysObj. The typed cache fields in this class are not updated here,
                // except by the round setters that assign their own field.
                StartupBase.SysObj.SetSysvar(name, value);
            }
            public void Update(string name, string value)
            {
                // Writes directly to the sysvar table with parameters, bypassing SetValue and
                // SysObj. Cached properties here keep their old values until Reset.
                SqlCommand cmd = new SqlCommand("UPDATE sysvar SET value = @Val WHERE name = @Name") ;
                cmd.Parameters.Add("@Name", SqlDbType.VarChar).Value = name ;
                cmd.Parameters.Add("@Val", SqlDbType.NVarChar).Value = value;
                Sql.ExcuteScalar(cmd);
            }
            public void Update2(string name, string value2)
            {
                // The same kind of direct update as Update, but for the value2 column of the named
                // row.
                SqlCommand cmd = new SqlCommand("UPDATE sysvar SET value2 = @Val WHERE name = @Name") ;
                cmd.Parameters.Add("@Name", SqlDbType.VarChar).Value = name ;
                cmd.Parameters.Add("@Val", SqlDbType.NVarChar).Value = value2;
                Sql.ExcuteScalar(cmd);
            }
            public Sys.SysItem Val
            {
                // Wraps this instance for typed reads. Sys.Var.Val["M_ROUND"].Int goes through
                // GetValue and then Sys.Data.ToInt.
                get {return new Sys.SysItem(this);}
            }
            internal void Reset()
            {
                // Each field returns to the sentinel its getter tests: "" for some, "NONE" for
                // others and null for the nullable numbers and dates. A mismatch would leave a
                // property stuck on its old value.
                _sum_range = "";
                _sum_range_format = "";
                _vc_multi_sel = "";
                _copy_paste = "";
                _ngay_ky1 = null;
                _ngay_dong_so = null;
                _ngay_ks = null;
                _round_ty_gia = null;
                _round_gia = null;
                _round_gia_nt = null;
                _round = null;
                _round_nt = null;
                _round_sl = null;
                _custommsgbox = "NONE";
                _export_sign = "NONE";
                _copy_num_type = "NONE";
                _check_voucher_with_mode = "";
                _ten_cty = "";
                _dia_chi = "";
                _search = "NONE";
                _helproot = "NONE";
                _m_confirm_cancel = "NONE";
                _m_fast_ver = "";
                _format_stt_rec0 = "";
                _check_voucher = "";
                _round_ty_giaf = null;
            }
            public object GetSysVar2(string name)
            {
                // Passes straight through to SysObj with no null check on SysObj.
                return StartupBase.SysObj.GetSysVar2(name);
            }
            public void SetSysVar2(string name, Object value)
            {
                StartupBase.SysObj.SetSysvar2(name, value);
            }
            private object GetString(string name)
            {
                // Returns the trimmed text of a sysvar, typed as object. It calls SysObj directly,
                // so SysObj must exist.
                return StartupBase.SysObj.GetSysVar(name).ToString().Trim();
            }
            private object GetString2(string name)
            {
                return StartupBase.SysObj.GetSysVar2(name).ToString().Trim();
            }
            public string M_COPY_NUM_TYPE
            {
                get
                {
                    // "NONE" marks "not read", so an empty stored value is cached too, after being
                    // replaced by "1".
                    if (_copy_num_type != "NONE") return _copy_num_type;
                    if (StartupBase.SysObj != null)
                        _copy_num_type = this["M_COPY_NUM_TYPE"].ToString();
                    if (_copy_num_type == "")
                        _copy_num_type = "1";
                    return _copy_num_type;
                }
            }
            string _copy_num_type = "NONE" ;

            public string M_SUM_RANGE {
                get {
                    // An empty result is replaced by "1", so the sentinel "" is never left in
                    // place and the option is read only once.
                    if ( _sum_range != "" ) return _sum_range ;
                    _sum_range = this["M_SUM_RANGE"].ToString().Trim() ;
                    if ( _sum_range == "" ) _sum_range = "1" ;
                    return _sum_range ;
                }
            }
            public string M_SUM_RANGE_FORMAT {
                get {
                    if ( _sum_range_format != "" ) return _sum_range_format ;
                    _sum_range_format = this["M_SUM_RANGE_FORMAT"].ToString().Trim() ;
                    // An empty option falls back to "{1} = {0}". With string.Format that turns the
                    // arguments 100 and "Total" into "Total = 100".
                    if ( _sum_range_format == "" ) _sum_range_format = "{1} = {0}" ;
                    return _sum_range_format ;
                }
            }
            private string _sum_range = "";
            private string _sum_range_format = "";
            
            public string M_VC_MULTI_SEL {
                get {
                    if ( _vc_multi_sel != "" ) return _vc_multi_sel ;
                    _vc_multi_sel = this["M_VC_MULTI_SEL"].ToString().Trim() ;
                    if ( _vc_multi_sel == "" ) _vc_multi_sel = "1" ;
                    return _vc_multi_sel ;
                }
            }
            public string M_COPY_PASTE
            {
                get
                {
                    if (_copy_paste != "") return _copy_paste;
                    _copy_paste = this["M_COPY_PASTE"].ToString().Trim();
                    // An empty value becomes "2", so the option is read once per Reset.
                    if (_copy_paste == "") _copy_paste = "2";
                    return _copy_paste;
                }
            }
            private string _vc_multi_sel = "";
            private string _copy_paste = "";

            public string M_CHECK_VOUCHER_WITH_MODE
            {
                get
                {
                    // Uses "" as the sentinel with no default value. An empty stored value is
                    // therefore queried again on every access.
                    if (_check_voucher_with_mode != "") return _check_voucher_with_mode;
                    _check_voucher_with_mode = this["M_CHECK_VOUCHER_WITH_MODE"].ToString().Trim();
                    return _check_voucher_with_mode;
                }
            }
            private string _check_voucher_with_mode = "";

            public string M_TEN_CTY {
                get {
                    if ( _ten_cty != "" ) return _ten_cty ;
                    // Trimmed company text from sysvar. Like M_DIA_CHI it has no fallback, so an
                    // empty value is re-read each time.
                    _ten_cty = this["M_TEN_CTY"].ToString().Trim() ;
                    return _ten_cty ;
                }
            }
            string _ten_cty = "" ;
            public string M_DIA_CHI {
                get {
                    if ( _dia_chi != "" ) return _dia_chi ;
                    _dia_chi = this["M_DIA_CHI"].ToString().Trim() ;
                    return _dia_chi ;
                }
            }	
            string _dia_chi = "" ;
            public string M_EXPORT_SIGN{
                get {
                    // The "NONE" sentinel lets an empty stored value be cached as well. With no
                    // SysObj the getter returns "" and caches nothing, so it reads again once
                    // SysObj is set.
                    if (_export_sign != "NONE") return _export_sign;
                    else if(StartupBase.SysObj == null) return "";
                    _export_sign = this["M_EXPORT_SIGN"].ToString();
                    return _export_sign;
                }
            } 
            string _export_sign = "NONE";

            public string M_SEARCH{
                get {
                    if (_search != "NONE") return _search;
                    else if (StartupBase.SysObj == null) return "";
                    _search = this["M_SEARCH"].ToString();
                    return _search;
                }
            } 
            string _search = "NONE";

            public string HelpRoot {
                get {
                    if ( _helproot != "NONE") return _helproot ;
                    else if ( StartupBase.SysObj == null) return "" ;
                    // Reads the sysvar named M_HELP_ROOT, which differs from the property name,
                    // and caches it once even when it is empty.
                    _helproot = this["M_HELP_ROOT"].ToString();
                    return _helproot;
                }
            }
            string _helproot = "NONE" ;

            public string M_CONFIRM_CANCEL{
                get {
                    if (_m_confirm_cancel != "NONE") return _m_confirm_cancel;
                    // The "NONE" sentinel caches a trimmed empty value as well. There is no SysObj
                    // check, but GetValue returns "" in that case.
                    _m_confirm_cancel = this["M_CONFIRM_CANCEL"].ToString(). Trim();
                    return _m_confirm_cancel;
                }
            } 
            string _m_confirm_cancel = "NONE";
            public string M_FAST_VER{
                get {
                    if (_m_fast_ver != "") return _m_fast_ver;
                    _m_fast_ver = this["M_FAST_VER"].ToString().Trim();
                    // An empty value is replaced by the built-in product label, so the option is
                    // read once.
                    if (_m_fast_ver == "") _m_fast_ver = "Orbis Accounting 11";
                    return _m_fast_ver;
                }
            } 
            string _m_fast_ver = "";
            public string M_FORMAT_STT_REC0{
                get {
                    if (_format_stt_rec0 != "") return _format_stt_rec0;
                    _format_stt_rec0 = this["M_FORMAT_STT_REC0"].ToString().Trim();
                    return _format_stt_rec0;
                }
            } 
            string _format_stt_rec0 = "";
            public string M_CHECK_VOUCHER {
                get {
                    if ( _check_voucher != "" ) return _check_voucher ;
                    _check_voucher = this["M_CHECK_VOUCHER"].ToString().Trim() ;
                    return _check_voucher ;
                }
            }	
            string _check_voucher = "" ;
            
            public DateTime M_NGAY_KY1{
                get {
                    if (_ngay_ky1 != null) return _ngay_ky1.Value;
                    // Convert.ToDateTime parses strings with the current culture. The "" that
                    // GetValue returns without SysObj makes it throw FormatException, and a DBNull
                    // value throws InvalidCastException.
                    _ngay_ky1 = Convert.ToDateTime(this["M_NGAY_KY1"]); 
                    return _ngay_ky1.Value;
                }
            } 
            DateTime ? _ngay_ky1 = null;
            public DateTime M_NGAY_DONG_SO{
                get {
                    if (_ngay_dong_so != null) return _ngay_dong_so.Value;
                    _ngay_dong_so = Convert.ToDateTime(this["M_NGAY_DONG_SO"]);
                    return _ngay_dong_so.Value;
                }
            } 
            DateTime? _ngay_dong_so = null;
            public DateTime M_NGAY_KS{
                get {
                    if (_ngay_ks != null) return _ngay_ks.Value;
                    _ngay_ks = Convert.ToDateTime(this["M_NGAY_KS"]);
                    return _ngay_ks.Value;
                }
            } 
            DateTime? _ngay_ks = null;
            public int M_ROUND_TY_GIA{
                get {
                    if (_round_ty_gia != null) return _round_ty_gia.Value;
                    // Reads through Sys.Var, the same singleton as this when reached as Sys.Var.
                    // Convert.ToInt32 on an empty string throws FormatException, so the sysvar
                    // must be set.
                    _round_ty_gia = Convert.ToInt32(Var["M_ROUND_TY_GIA"]);
                    return _round_ty_gia.Value;
                }
                // The assignment updates the cache and hands the same int to SetValue, so later
                // reads need no database call. Setting 4 makes both the cache and SysObj hold 4.
                set { this["M_ROUND_TY_GIA"] = (_round_ty_gia = value); }
            }
            int? _round_ty_gia = null;
            
            public int M_ROUND_TY_GIAF{
                get {
                    if (_round_ty_giaf != null) return _round_ty_giaf.Value;
                    _round_ty_giaf = Convert.ToInt32(Var["M_ROUND_TY_GIAF"]);
                    return _round_ty_giaf.Value;
                }
                set { this["M_ROUND_TY_GIAF"] = (_round_ty_giaf = value); }
            } 
            int? _round_ty_giaf = null;
            public int M_ROUND_SL{
                get {
                    if (_round_sl != null) return _round_sl.Value;
                    // Same pattern as the other round properties: read once and cached as int; the
                    // setter writes the cache and SysObj together.
                    _round_sl = Convert.ToInt32(Var["M_ROUND_SL"]);
                    return _round_sl.Value;
                }
                set { this["M_ROUND_SL"] = (_round_sl = value); }
            } 
            int? _round_sl = null;
            
            public int M_ROUND {
                get { 
                    if ( _round != null ) return _round.Value ;
                    _round = Convert.ToInt32(Var["M_ROUND"]) ;
                    return _round.Value ;
                }
                // The setter assigns _round and stores the same value through the indexer in one
                // expression.
                set { this["M_ROUND"] = (_round = value);}
            }
            int ? _round = null ;

            public int M_ROUND_GIA {
                get { 
                    if ( _round_gia != null ) return _round_gia.Value ;
                    _round_gia = Convert.ToInt32(Var["M_ROUND_GIA"]) ;
                    return _round_gia.Value ;
                }
                set {this["M_ROUND_GIA"]=(_round_gia=value);}
            }
            int ? _round_gia = null ;
            /// <summary>
            /// Số làm tròn đối số giá nguyên tệ
            /// </summary>
            public int M_ROUND_GIA_NT {
                get {			
                    if ( _round_gia_nt != null ) return _round_gia_nt.Value ;
                    _round_gia_nt = Convert.ToInt32(Var["M_ROUND_GIA_NT"]) ;
                    return _round_gia_nt.Value ;
                }
                set {this["M_ROUND_GIA_NT"]=(_round_gia_nt=value);}
            }
            int ? _round_gia_nt = null ;

            public int M_ROUND_NT{
                get {
                    if (_round_nt != null) return _round_nt.Value;
                    _round_nt = Convert.ToInt32(Var["M_ROUND_NT"]);
                    return _round_nt.Value;
                }
                set { this["M_ROUND_NT"] = (_round_nt = value); }
            } 
            int? _round_nt = null;
           
            public int M_THANG1{
                get {
                   // Not cached. An empty stored month writes the current month back and returns
                   // it, so the first read in month 3 stores and returns 3; a stored "7" returns
                   // 7.
                   int thang = DateTime.Now.Month;
                   object value = this["M_THANG1"];
                   if (value.ToString() == "") this["M_THANG1"] = DateTime.Now.Month;
                   else thang = Convert.ToInt32(value);
                    return thang;
                }
                set { this["M_THANG1"] = value; }
            }
            public int M_THANG2{
                get {
                    int thang = DateTime.Now.Month;
                    object value = this["M_THANG2"];
                    // Same defaulting as M_THANG1: an empty value is written back as the current
                    // month before it is returned.
                    if (value.ToString() == "") this["M_THANG2"] = DateTime.Now.Month;
                    else thang = Convert.ToInt32(value);
                    return thang;
                }
                set { this["M_THANG2"] = value; }
            }
            public int M_KY1 {
                get {
                    int thang = DateTime.Now.Month ;
                    object value = this["M_KY1"] ;
                    // Defaults to the current month exactly as the THANG properties do, writing it
                    // back when the stored value is empty.
                    if ( value.ToString() == "" ) this["M_KY1"] = DateTime.Now.Month ;
                    else thang = Convert.ToInt32(value);
                    return thang ;
                }
                set {this["M_KY1"] = value ;}
            }
            public int M_KY2 {
                get {
                    int thang = DateTime.Now.Month ;
                    object value = this["M_KY2"] ;
                    if ( value.ToString() == "" ) this["M_KY2"] = DateTime.Now.Month ;
                    else thang = Convert.ToInt32(value);
                    return thang ;
                }
                set {this["M_KY2"] = value ;}
            }
            public int M_NAM_KY1 {
                get {
                    int nam = DateTime.Now.Year ;
                    object value = this["M_NAM_KY1"] ;
                    // Year counterpart of the period getters. An empty value stores and returns
                    // DateTime.Now.Year; anything else goes through Convert.ToInt32.
                    if ( value.ToString()== "" ) this["M_NAM_KY1"] = DateTime.Now.Year ;
                    else nam = Convert.ToInt32(value) ;
                    return nam ;
                }
                set {this["M_NAM_KY1"] = value ;}
            }
            public int M_NAM_KY2 {
                get {
                    int nam = DateTime.Now.Year ;
                    object value = this["M_NAM_KY2"] ;
                    if ( value.ToString()== "" ) this["M_NAM_KY2"] = DateTime.Now.Year ;
                    else nam = Convert.ToInt32(value) ;
                    return nam ;
                }
                set {this["M_NAM_KY2"] = value ;}
            }
            public int M_NAM_THANG1 {
                get {
                    int nam = DateTime.Now.Year ;
                    object value = this["M_NAM_THANG1"] ;
                    if ( value.ToString() == "" ) this["M_NAM_THANG1"] = DateTime.Now.Year ;
                    else nam = Convert.ToInt32(value) ;
                    return nam ;
                }
                set {this["M_NAM_THANG1"] = value ;}
            }
            public int M_NAM_THANG2 {
                get {
                    int nam = DateTime.Now.Year ;
                    object value = this["M_NAM_THANG2"] ;
                    // Writes the local nam, which still holds the current year at this point. The
                    // result equals the other getters' DateTime.Now.Year.
                    if ( value.ToString() == "" ) this["M_NAM_THANG2"] = nam ;
                    else nam = Convert.ToInt32(value) ;
                    return nam ;
                }
                set {this["M_NAM_THANG2"] = value ;}
            }
            public string CustomMsgBox {
                get {
                    if ( _custommsgbox != "NONE" ) return _custommsgbox ;
                    else if ( StartupBase.SysObj == null ) return "" ;
                    // Reads the M_CUSTOM_MSGBOX sysvar once and caches it, including an empty
                    // value, because the sentinel is "NONE".
                    _custommsgbox = this["M_CUSTOM_MSGBOX"].ToString() ;
                    return _custommsgbox;
                }
            }
            string _custommsgbox = "NONE" ;
        }

        public class Sysvar2
        {
            internal Sysvar2() { }
            /// <summary>
            /// Đọc hoặc ghi giá trị sysvar2 với biến 'name'.
            /// </summary>
            /// <param name="name">tên biến cần đọc hoặc ghi vào sys var</param>
            public object this[string name]
            {
                // This class has no SysObj checks, so every read and write assumes SysObj is set.
                get { return GetSysVar2(name); }
                set { SetSysVar2(name, value); }
            }
            /// <summary>
            /// Only one cached field exists here. "" is its sentinel, so an empty stored value is
            /// queried on each read.
            /// </summary>
            internal void Reset() { _export_sign = ""; }
            /// <summary>
            /// Đọc giá trị tham số của SmErp2 với biến 'name'.
            /// </summary>
            /// <param name="name">Tên của tham số cần đọc giá trị</param>
            public object GetSysVar2(string name)
            {
                return StartupBase.SysObj.GetSysVar2(name);
            }
            /// <summary>
            /// Ghi giá trị vào tham số hệ thống SmErp2.
            /// </summary>
            /// <param name="name">Tên của tham số cần ghi giá trị</param>
            /// <param name="value">Giá trị cần ghi</param>
            public void SetSysVar2(string name, Object value)
            {
                StartupBase.SysObj.SetSysvar2(name, value);
            }
            public string M_EXPORT_SIGN
            {
                get {
                    if (_export_sign != "") return _export_sign;
                    // Trimmed and cached. This is separate from Sysvar.M_EXPORT_SIGN, which reads
                    // the first sysvar store without trimming.
                    _export_sign = this["M_EXPORT_SIGN"].ToString().Trim();
                    return _export_sign;
                }
            }
            private string _export_sign = "";
        }
        /// <summary>
        /// Truy xuất tùy chọn của thuộc tính
        /// </summary>
        public class UserOption : ISysItem
        {
            internal UserOption() { }

            public object this[string name]
            {
                // Options are read and written straight through SysObj with no null check and no
                // caching. The typed properties below add their own caches.
                get {return StartupBase.SysObj.GetOption(name); }
                set {StartupBase.SysObj.SetOption(name, value); }
            }
            internal void Reset()
            {
                // String caches go back to "" or null, and the integer caches to -1. Each must
                // match the sentinel its getter tests.
                _ql_theo_lo = "";
                _lookup_type = "";
                _ma_nt0 = "";
                _2dvt_ck = "";
                _mst_check = "";
                _ton_kho13_2dvt = "";
                _ton_kho13 = "";
                _muti_tax_hddt ="";
                _talbemex_cl_ck = "";
                _ap_px = "";
                _ap_px_ct = "";
                _sd_token = "";
                _sd_hddt = "";
                _gia_tb_nt = "";
                _ma_thue = "";
                _chk_ton_vt = "";
                _tt_ad_hddt = "";
                _mau_tt_qd = "";
                _kieu_so_am = "";
                _auto_list_num = "";
                _in_hoi_ck = "";
                _ws_id = "";
                _chk_dau_phay = "";
                _read_num_4 = "";
                _ip_ty_gia = "";
                _ip_gia = "";
                _ip_gia_nt = "";
                _ip_tien = "";
                _ip_sl = "";
                _ip_sldm = "";
                _tk_tk_vt = "";
                _ngay_gia_px = null;
                _ma_thue_ck = "";
                _rfontname = "";
                _rsfont = null;
                _rtfont = null;
                _m_form_bg = -1;
                _m_op_da_form = -1;
                _mytheme = -1;
                _cuc_thue = null;
                _cdkh13 = "";
                _ip_tien_nt = "";
                _dd_link_ck = "";
                _brw_maximize = "";
                _chk_date_yn = "";
                _read_num = "";
                _visible_group = "";
                _chk_ton_min = "";
            }

            public  object GetValue(string name)
            {
                // Implements ISysItem so Val can offer typed reads of any option by name.
                return StartupBase.SysObj.GetOption(name);
            }

            public Sys.SysItem Val
            {
                get { return new Sys.SysItem(this); }
            }

            public int M_FORM_BG
            {
                get
                {
                    // -1 means "not read". Without SysObj the getter returns 0 and caches nothing.
                    // A non-numeric option is cached as 0 because TryParse outputs 0 on failure.
                    if (_m_form_bg != -1) return _m_form_bg;
                    if (StartupBase.SysObj == null) return 0;
                    int val = 0;
                    int.TryParse(this["M_FORM_BG"].ToString(), out val);
                    _m_form_bg = val;
                    return _m_form_bg;
                }
            }
            int _m_form_bg = -1;
            
            public string M_UPPER_ADD_REP
            {
                get
                {
                    // Not cached. Every read goes to SysObj and trims the result.
                    return this["M_UPPER_ADD_REP"].ToString().Trim();
                }
            }
            
            public string M_UPPER_CO_REP
            {
                get
                {
                    return this["M_UPPER_CO_REP"].ToString().Trim();
                }
            }
            
            public string M_QL_LOT_CK
            {
                get {
                    if (_ql_theo_lo != "") return _ql_theo_lo ;
                    _ql_theo_lo = this["M_QL_LOT_CK"].ToString().Trim();
                    return _ql_theo_lo;
                }
            }
            string _ql_theo_lo = "";

            public int M_OP_DA_FORM
            {
                get
                {
                    // Same pattern as M_FORM_BG: -1 sentinel, 0 without SysObj, and 0 for text
                    // that is not a whole number.
                    if (_m_op_da_form != -1) return _m_op_da_form;
                    if (StartupBase.SysObj == null) return 0;
                    int val = 0;
                    int.TryParse(this["M_OP_DA_FORM"].ToString(), out val);
                    _m_op_da_form = val;
                    return _m_op_da_form;
                }
            }
            int _m_op_da_form = -1;

            public int M_STYLE {
                get {
                    // Reads the M_STYLE option into the _mytheme cache, using the same -1 sentinel
                    // rules as M_FORM_BG.
                    if (_mytheme != -1) return _mytheme;
                    if (StartupBase.SysObj == null) return 0;
                    int val = 0 ;
                    int.TryParse(this["M_STYLE"].ToString(), out val);
                    _mytheme = val;
                    return _mytheme;
                }
            }
            int _mytheme = -1;

            public string M_LOOKUP_TYPE
            {
                get {
                    if (_lookup_type != "") return _lookup_type;
                    _lookup_type = this["M_LOOKUP_TYPE"].ToString();
                    return _lookup_type;
                }
            }
            string _lookup_type = "";

            public string M_MA_NT0
            {
                get {
                    if (_ma_nt0 != "") return _ma_nt0;
                    // Trimmed and upper-cased, so " usd " is cached as "USD".
                    _ma_nt0 = this["M_MA_NT0"].ToString().Trim().ToUpper();
                    return _ma_nt0;
                }
            }
            string _ma_nt0 = "";
            
            public string M_CUC_THUE {
                get {
                    // Uses IsNullOrEmpty because the sentinel here is null. An empty option is
                    // therefore re-read on every access.
                    if (!string.IsNullOrEmpty(_cuc_thue)) return _cuc_thue;
                    _cuc_thue = this["M_CUC_THUE"].ToString().Trim().ToUpper();
                    return _cuc_thue;
                }
            }
            string _cuc_thue = null;

            public string M_RFONTNAME
            {
                get {
                    // The font options use a null sentinel and re-read when the value is empty, so
                    // only non-empty values stay cached.
                    if (!string.IsNullOrEmpty(_rfontname)) return _rfontname;
                    _rfontname = this["M_RFONTNAME"].ToString().Trim();
                    return _rfontname;
                }
            }
            string _rfontname = null;

            public string M_RTFONT
            {
                get {
                    if (!string.IsNullOrEmpty(_rtfont)) return _rtfont;
                    _rtfont = this["M_RTFONT"].ToString().Trim();
                    return _rtfont;
                }            
            }
            string _rtfont = null;

            public string M_RSFONT
            {
                get {
                    if (!string.IsNullOrEmpty(_rsfont)) return _rsfont;
                    _rsfont = this["M_RSFONT"].ToString().Trim();
                    return _rsfont;
                }
            }
            string _rsfont = null;

            public string M_TK_NH
            {
                get
                {
                    // Not cached, so each access reads the option again.
                    return this["M_TK_NH"].ToString().Trim();
                }
            }

            public string M_2DVT_CK {
                get {
                    // The option getters from here on cache the raw text without trimming and use
                    // "" as the sentinel. An empty option is fetched again on each read.
                    if (_2dvt_ck != "") return _2dvt_ck ;
                    _2dvt_ck = this["M_2DVT_CK"].ToString();
                    return _2dvt_ck;
                }
            }
            string _2dvt_ck = "";

            
            public string M_CDKH13{
                get {
                    if (_cdkh13 != "") return _cdkh13 ;
                    _cdkh13 = this["M_CDKH13"].ToString();
                    return _cdkh13;
                }
            }
            string _cdkh13 = "";
            
            public string M_IP_SL{
                get {
                    if (_ip_sl != "") return _ip_sl ;
                    _ip_sl = this["M_IP_SL"].ToString();
                    return _ip_sl;
                }
            }
            string _ip_sl = "";

            public string M_IP_SLDM{
                get {
                    if (_ip_sldm != "") return _ip_sldm ;
                    _ip_sldm = this["M_IP_SLDM"].ToString();
                    return _ip_sldm;
                }
            }
            string _ip_sldm = "";
            
            public string M_IP_TIEN_NT{
                get {
                    if (_ip_tien_nt != "") return _ip_tien_nt ;
                    _ip_tien_nt = this["M_IP_TIEN_NT"].ToString();
                    return _ip_tien_nt;
                }
            }
            string _ip_tien_nt = "";
            
            public string M_IP_TIEN{
                get {
                    if (_ip_tien != "") return _ip_tien ;
                    _ip_tien = this["M_IP_TIEN"].ToString();
                    return _ip_tien;
                }
            }
            string _ip_tien = "";
            
            public string M_IP_GIA_NT{
                get {
                    if (_ip_gia_nt != "") return _ip_gia_nt ;
                    _ip_gia_nt = this["M_IP_GIA_NT"].ToString();
                    return _ip_gia_nt;
                }
            }
            string _ip_gia_nt = "";
            
            public string M_IP_GIA{
                get {
                    if (_ip_gia != "") return _ip_gia ;
                    _ip_gia = this["M_IP_GIA"].ToString();
                    return _ip_gia;
                }
            }
            string _ip_gia = "";
            public string M_IP_TY_GIA
            {
                get
                {
                    if (_ip_ty_gia != "") return _ip_ty_gia;
                    _ip_ty_gia = this["M_IP_TY_GIA"].ToString();
                    return _ip_ty_gia;
                }
            }
            string _ip_ty_gia = "";
            
            public string M_READ_NUM_4{
                get {
                    if (_read_num_4 != "") return _read_num_4 ;
                    _read_num_4 = this["M_READ_NUM_4"].ToString();
                    return _read_num_4;
                }
            }
            string _read_num_4 = "";
            
            public string M_CHK_DAU_PHAY{
                get {
                    if (_chk_dau_phay != "") return _chk_dau_phay ;
                    _chk_dau_phay = this["M_CHK_DAU_PHAY"].ToString();
                    return _chk_dau_phay;
                }
            }
            string _chk_dau_phay = "";
            
            public string M_DD_LINK_CK{
                get {
                    if (_dd_link_ck != "") return _dd_link_ck ;
                    _dd_link_ck = this["M_DD_LINK_CK"].ToString();
                    return _dd_link_ck;
                }
            }
            string _dd_link_ck = "";
            
            public string M_BRW_MAXIMIZE {
                get {
                    if (_brw_maximize != "") return _brw_maximize ;
                    _brw_maximize = this["M_BRW_MAXIMIZE"].ToString();
                    return _brw_maximize;
                }
            }
            string _brw_maximize = "";
            
            public string M_CHK_DATE_YN {
                get {
                    if ( _chk_date_yn != "" ) return _chk_date_yn;
                    _chk_date_yn = this["M_CHK_DATE_YN"].ToString();
                    return _chk_date_yn ;
                }
            }
            string _chk_date_yn = "" ;

            public string M_READ_NUM {
                get {
                    if ( _read_num != "" ) return _read_num;
                    _read_num = this["M_READ_NUM"].ToString() ;
                    return _read_num ;
                }
            }
            string _read_num = "" ;
            
            public string M_WS_ID {
                get {
                    if (_ws_id != "") return _ws_id ;
                    _ws_id = this["M_WS_ID"].ToString();
                    return _ws_id;
                }
            }
            string _ws_id = "";
            
            public string M_IN_HOI_CK{
                get {
                    if (_in_hoi_ck != "") return _in_hoi_ck ;
                    _in_hoi_ck = this["M_IN_HOI_CK"].ToString();
                    return _in_hoi_ck;
                }
            }
            string _in_hoi_ck = "";

            public string M_AUTO_LIST_NUM {
                get {
                    if (_auto_list_num != "") return _auto_list_num ;
                    _auto_list_num = this["M_AUTO_LIST_NUM"].ToString ();
                    return _auto_list_num;
                }
            }
            string _auto_list_num = "";
            
            public string M_KIEU_SO_AM{
                get {
                    if (_kieu_so_am != "") return _kieu_so_am ;
                    _kieu_so_am = this["M_KIEU_SO_AM"].ToString();
                    return _kieu_so_am;
                }
            }
            string _kieu_so_am = "";
            
            public string M_VISIBLE_GROUP {
                get {
                    if (_visible_group != "") return _visible_group ;
                    _visible_group = this["M_VISIBLE_GROUP"].ToString();
                    return _visible_group ;
                }
            }
            string _visible_group = "";

            public string M_MAU_TT_QD{
                get {
                    if (_mau_tt_qd != "") return _mau_tt_qd ;
                    _mau_tt_qd = this["M_MAU_TT_QD"].ToString();
                    return _mau_tt_qd;
                }
            }
            string _mau_tt_qd = "";
            
            public string M_TT_AD_HDDT {
                get {
                    if (_tt_ad_hddt != "") return _tt_ad_hddt ;
                    _tt_ad_hddt = this["M_TT_AD_HDDT"].ToString() ;
                    return _tt_ad_hddt ;
                }
            }
            string _tt_ad_hddt = "" ;
            
            public string M_CHK_TON_VT{
                get {
                    if (_chk_ton_vt != "") return _chk_ton_vt ;
                    _chk_ton_vt = this["M_CHK_TON_VT"].ToString() ;
                    return _chk_ton_vt;
                }
            }
            string _chk_ton_vt = "";

            public string M_CHK_TON_MIN
            {
                get
                {
                    if (_chk_ton_min != "") return _chk_ton_min;
                    _chk_ton_min = this["M_CHK_TON_MIN"].ToString();
                    return _chk_ton_min;
                }
            }
            string _chk_ton_min = "";
            
            public string M_MA_THUE {
                get {
                    if (_ma_thue != "") return _ma_thue ;
                    _ma_thue = this["M_MA_THUE"].ToString();
                    return _ma_thue ; 
                }
            }
            string _ma_thue = "";
            
            public string M_MA_THUE_CK {
                get {
                    if (_ma_thue_ck != "") return _ma_thue_ck ;
                    _ma_thue_ck = this["M_MA_THUE_CK"].ToString();
                    return _ma_thue_ck ; 
                }
            }
            string _ma_thue_ck = "";

            public string M_PHONE
            {
                // Not cached and not trimmed.
                get { return this["M_PHONE"].ToString(); }
            }

            public string M_GIA_TB_NT{
                get {
                    if (_gia_tb_nt != "") return _gia_tb_nt ;
                    _gia_tb_nt = this["M_GIA_TB_NT"].ToString();
                    return _gia_tb_nt;
                }
            }
            string _gia_tb_nt = "";
            public string M_SD_HDDT {
                get {
                    if (_sd_hddt != "") return _sd_hddt;
                    _sd_hddt = this["M_SD_HDDT"].ToString();
                    // An empty value becomes "0", so the option is read only once per Reset.
                    if (_sd_hddt.Equals(string.Empty)) _sd_hddt = "0";
                    return _sd_hddt;
                }
            }
            string _sd_hddt = "";
            public string M_SD_TOKEN
            {
                get
                {
                    if (_sd_token != "") return _sd_token;
                    _sd_token = this["M_SD_TOKEN"].ToString();
                    // Same rule as M_SD_HDDT: an empty option is cached as "0".
                    if (_sd_token.Equals(string.Empty)) _sd_token = "0";
                    return _sd_token;
                }
            }
            string _sd_token = "";

            public string M_AP_PX_CT{
                get { 
                    if ( _ap_px_ct != "" ) return _ap_px_ct ;
                    _ap_px_ct = this["M_AP_PX_CT"].ToString() ;
                    return _ap_px_ct ;
                }
            }
            string _ap_px_ct = "" ;

            public string M_AP_PX{
                get {
                    _ip_tien_nt = "";
                    if ( _ap_px != "" ) return _ap_px ;
                    _ap_px = this["M_AP_PX"].ToString() ;
                    return _ap_px ;
                }
            }
            string _ap_px = "" ;

            public string M_TALBEMEX_CL_CK{
                get { 
                    if (_talbemex_cl_ck != "") return _talbemex_cl_ck ;
                    _talbemex_cl_ck = this["M_TALBEMEX_CL_CK"].ToString();
                    return _talbemex_cl_ck ;
                }
            }
            string _talbemex_cl_ck = "" ;

            public string M_MUTI_TAX_HDDT
            {
                get {
                    if (_muti_tax_hddt != "") return _muti_tax_hddt;
                    _muti_tax_hddt = this["M_MUTI_TAX_HDDT"].ToString();
                    return _muti_tax_hddt;
                }
            }
            string _muti_tax_hddt = "";

            public string M_TK_TK_VT {
                get {
                    if ( _tk_tk_vt != "" ) return _tk_tk_vt ;
                    _tk_tk_vt = this["M_TK_TK_VT"].ToString() ;
                    return _tk_tk_vt ;
                }
            }
            string _tk_tk_vt = "" ;
            public string M_TON_KHO13
            {
                get {
                    if (_ton_kho13 != "") return _ton_kho13;
                    _ton_kho13 = this["M_TON_KHO13"].ToString();
                    return _ton_kho13;
                }
            }
            string _ton_kho13 = "";
            public string M_TON_KHO13_2DVT
            {
                get {
                    if (_ton_kho13_2dvt != "") return _ton_kho13_2dvt;
                    _ton_kho13_2dvt = this["M_TON_KHO13_2DVT"].ToString();
                    return _ton_kho13_2dvt;
                }
            }
            string _ton_kho13_2dvt = "";

            /// <summary>
            /// Đơn vị kiểm tra mã số thuế
            /// </summary>
            public string M_MST_CHECK {
                get {
                    if (_mst_check != "") return _mst_check;
                    _mst_check = this["M_MST_CHECK"].ToString();
                    return _mst_check;
                } 
            }
            string _mst_check="";

            public DateTime M_NGAY_GIA_PX
            {
                get
                {
                    // Parses with the current culture. When parsing fails the cache stays null, so
                    // the getter returns default(DateTime) and tries again on the next read.
                    if (_ngay_gia_px != null) return _ngay_gia_px.Value;
                    try
                    {
                        _ngay_gia_px = DateTime.Parse(this["M_NGAY_GIA_PX"].ToString());
                    }
                    catch (Exception) { }
                    return _ngay_gia_px.GetValueOrDefault();
                }
            }
            DateTime? _ngay_gia_px = null;
        }

    #region Function
        /// <summary>
        /// Chứa các hàm tiện ích dùng khi viết ứng dụng
        /// </summary>
        public sealed class Func{
            /// <summary>
            /// Chuyển đổi văn bản cần tìm thành mệnh đề where 
            /// </summary>
            /// <param name="searchtype">Loại tìm kiếm</param>
            /// <param name="searchkey">Nội dung cần tìm kiếm</param>
            /// <param name="searchfields">Các trường cần tìm kiếm</param>
            /// <returns>Trả lại mệnh để where thể hiện nội dung tìm kiếm trên form hiện tại.</returns>
            public static string GetLookupFilter(string searchtype, string searchkey, string[] searchfields)
            {
                // An empty key or no fields gives "1=1", a filter that matches every row.
                if (string.IsNullOrEmpty(searchkey)) return "1=1";
                if ((searchfields == null) || (searchfields.Length == 0)) return "1=1";
                // Doubles single quotes so the key stays inside the N'...' literals below: "it's"
                // becomes "it''s".
                searchkey = searchkey.Replace("'", "''");
                // When the lookup-type option is "2", the key is first passed through
                // ControlFunction.Cat_Dau.
                if (Sys.Option.M_LOOKUP_TYPE.Equals("2")) { searchkey = DalnoLio.ControlLib.ControlFunction.Cat_Dau(searchkey); }
                
                // Each character of the M_SEARCH sysvar, after its spaces are removed, becomes a
                // word break. With ",;" as the value, "a,b;c" turns into "a b c".
                string temp_m_search =Sys.Var.M_SEARCH; 
                temp_m_search=temp_m_search.Replace(" ","");
                for(int i=0;i<temp_m_search.Length;i++)
                    searchkey=searchkey.Replace(temp_m_search[i].ToString().Trim(),@" ");
                
                String filter="";
                String[] searchkeywords= new String[0];

                // Types "3" and "4" match word by word; every other type treats the whole key as
                // one term. Doubled spaces give empty words, whose patterns match any non-null
                // value and so do not narrow an AND.
                switch (searchtype)
                {
                    case "3":
                    case "4":
                        searchkeywords = searchkey.Split(' ');
                        break;
                    default:
                        searchkeywords = new String[]{searchkey};
                        break;
                }

                // Fields are always joined by OR. With type "3", key "ab cd" and fields ma and
                // ten, each field gives "(ma LIKE N'ab%' OR ma LIKE N'% ab%') AND (ma LIKE N'cd%'
                // OR ma LIKE N'% cd%')". So every word must start the value or follow a space
                // within one field.
                switch (searchtype)
                {
                    case "1":
                        // Type "1" matches the whole key at the start of the value or after a
                        // space.
                        filter = string.Join(" OR ", searchfields.Select(a => string.Format("({0} LIKE N'{1}%' OR {0} LIKE N'% {1}%')", a, searchkey)).ToArray());
                        break;
                    case "2":
                        // Type "2" matches the whole key anywhere in the value.
                        filter = string.Join(" OR ", searchfields.Select(a => string.Format("{0} LIKE N'%{1}%'", a, searchkey)).ToArray());
                        break;
                    case "3":
                        filter = string.Join(" OR ", searchfields.Select(a => String.Join(" AND ", searchkeywords.Select(b => string.Format("({0} LIKE N'{1}%' OR {0} LIKE N'% {1}%')", a, b)).ToArray())).ToArray());
                        break;
                    case "4":
                        // Type "4" requires every word to occur anywhere in the same field.
                        filter = string.Join(" OR ", searchfields.Select(a => String.Join(" AND ", searchkeywords.Select(b => string.Format("{0} LIKE N'%{1}%'", a, b)).ToArray())).ToArray());
                        break;
                    default:
                        // Any other type, including null, is a plain prefix match of the whole
                        // key: "ma LIKE N'ab%'".
                        filter = string.Join(" OR ", searchfields.Select(a => String.Join(" OR ", searchkeywords.Select(b => string.Format("{0} LIKE N'{1}%'", a, b)).ToArray())).ToArray());
                        break;
                }

                // The outer parentheses let callers AND this filter with other conditions without
                // OR precedence breaking the result.
                filter = "(" + filter + ")";
                return filter;
            }

            public static System.Data.DataTable GetMstInfo(string mst)
            {
                return SysLib.SysUtil.Mst.GetInfo(mst);
            }
            public static void UploadCapt(string svg, string value)
            {
                SysLib.SysUtil.Capt.Upload(svg, value);
            }
            /// <summary>
            /// Counts the digits after the last "." in the last comma group of the first section.
            /// "#,##0.00;(#,##0.00)" gives 2, and "#,##0" gives 0. Split always returns at least
            /// one element, so the length check always passes.
            /// </summary>
            public static int GetFormatDecimal(string formatstring)
            {
                string formatString = formatstring.Trim() ;			
				string[] format= formatString.Split(';') ;
				string[] formatPrice= format[0].Split(',') ;
				int decsl =0 ;
				if ( formatPrice.Length >= 1 ) {
					string[] formatPrice2 = formatPrice[formatPrice.Length - 1].Split('.') ;
					if ( formatPrice2.Length >= 2 ) {
						decsl = formatPrice2[1].Length ;
					}
				}
                return decsl;
            }
        }
        #endregion 

        #region App
		/// <summary>
		/// Cho phép ghi đọc thông tin ứng dụng
		/// </summary>
        public sealed class App
        {
            /// <summary>
            /// Static field initializers run before the static constructor, so Data is set before
            /// Properties and Settings.
            /// </summary>
            public static LocalSetting Data = LocalSetting.Create(LocalSetting.AppData) ;

            public static AppProperties Properties
            {
                get;
                set;
            }

            public static LocalSettingCollection Settings
            {
                get;
                private set;
            }

            /// <summary>
            /// Settings can be null if Create fails, while GetSettingPath runs without a try, so an
            /// exception there would escape from the type initializer.
            /// </summary>
            static App() { Properties = new AppProperties(); Settings = LocalSettingCollection.Create(GetSettingPath()); }
            
            private static string GetSettingPath()
            {
                // The path is the per-user ApplicationData folder plus FA11 and then R09. It is
                // created when missing, and LocalSettingCollection.Create checks it again.
                string apppath = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "FA11");
                apppath = System.IO.Path.Combine(apppath, "R09");
                if (!System.IO.Directory.Exists(apppath)) System.IO.Directory.CreateDirectory(apppath);
                return apppath;
            }

            public sealed class AppProperties
            {
                public object this[string name]
                {
                    get {
                        // Without a running WPF Application, reads return null and writes are
                        // dropped.
                        if (Application.Current == null) return null;
                        return Application.Current.Properties[name];
                    }
                    set {
                        if (Application.Current == null) return;
                        Application.Current.Properties[name] = value;
                    }
                }

                public string GetString(string name)
                {
                    object value = this[name];
                    // A missing key gives "", and any other value gives its ToString text.
                    if (value == null) return "";
                    return value.ToString();
                }
                public void SetString(string name, string value)
                {
                    this[name] = value;
                }

                public bool GetBoolean(string name)
                {
                    object value = this[name];
                    if (value == null) return false;
                    // A missing key gives false. Otherwise Convert.ToBoolean accepts a bool or the
                    // text "True" or "False" in any case; other text throws.
                    return Convert.ToBoolean(value);
                }
                public void SetBoolean(string name, bool value)
                {
                    this[name] = value;
                }

                public int GetInt(string name)
                {
                    object value = this[name];
                    if (value == null) return 0;
                    // A missing key gives 0. Otherwise Convert.ToInt32 is used, so a stored bool
                    // true gives 1 and non-numeric text throws.
                    return Convert.ToInt32(value);
                }
                /// <summary>
                /// This overload takes an int and stores it unchanged, so GetInt can read it back.
                /// </summary>
                public void SetBoolean(string name, int value)
                {
                    this[name] = value;
                }
            }
        }

        #endregion

        #region Data
		/// <summary>
		/// Chứa các hàm tiện ích cho việc xử lý dữ liệu
		/// </summary>
		public sealed class Data {
			/// <summary>
			/// Kiểm tra dữ liệu có bị rỗng hay không?
			/// </summary>
			/// <param name="value">giá trị cần kiểm tra</param>
			/// <returns>Trả về true - rỗng, false - không rỗng</returns>
			public static bool IsNullOrEmpty(Object value){
				// Null and DBNull count as empty. A decimal counts as empty when it is zero, but
				// other numeric types are only tested as text: decimal 0 is empty, int 0 is not,
				// and "  " is empty.
				if (value == null || value == DBNull.Value) return true ;
				Type valType = value.GetType();
				if (valType == typeof(decimal)) return (decimal)value==0 ;
				return value.ToString().Trim() == "";
			}
			
			/// <summary>
			/// Chuẩn hóa dữ liệu
			/// </summary>
			/// <param name="str">Giá trị cần chuẩn mã hóa</param>
			/// <returns>Trả về giá trị </returns>
			public static string GetMd5Hash(string str)
			{
				// Hashes the UTF-8 bytes and writes each of the 16 bytes as two lowercase hex
				// digits, giving a 32-character string. LocalSetting and Env use this to build
				// file and module names.
				MD5 md5Hasher = MD5.Create() ;
                byte[] data = md5Hasher.ComputeHash(Encoding.UTF8.GetBytes(str));
                StringBuilder sBuilder = new StringBuilder();
                for (int i = 0; i < data.Length; i++)
                {
                    sBuilder.Append(data[i].ToString("x2"));
                }

                return sBuilder.ToString();
            }
            /// <summary>
            /// Mã hóa mật khẩu
            /// </summary>
            /// <param name="password">Mật khẩu cần mã hóa</param>
            /// <returns>Dữ liệu đã mã hóa</returns>
            public static string GetPasswordMd5Hash(string password)
            {
                return GetPasswordMd5Hash(password, false);
            }
            public static string GetPasswordMd5Hash(string password,bool strongpassword)
            {
                // Unless strong, the password is lower-cased first, so "Abc" and "abc" give the
                // same hash.
                if(!strongpassword) password = password.ToLower() ;
                // Hashes the UTF-16 little-endian bytes, so the result differs from GetMd5Hash for
                // the same text.
                byte[] buffer = new UnicodeEncoding().GetBytes(password);
                byte[] bytes = ((HashAlgorithm)CryptoConfig.CreateFromName("MD5")).ComputeHash(buffer);
                // BitConverter gives uppercase byte pairs joined by hyphens, 47 characters for 16
                // bytes, in a different form from GetMd5Hash's output.
                return BitConverter.ToString(bytes);
            }

            public static string GetMD5HashFromFile(string fileName)
            {
                if (string.IsNullOrEmpty(fileName)) return "";
                // An empty name gives "". A missing or locked file throws, because the stream is
                // opened outside any try.
                FileStream file = new FileStream(fileName, FileMode.Open, FileAccess.Read);
                MD5 md5 = new MD5CryptoServiceProvider();
                // The whole file is streamed through MD5, and the 16-byte result is written as 32
                // lowercase hex digits.
                byte[] retVal = md5.ComputeHash(file);
                file.Close();
                StringBuilder sb = new StringBuilder();
                for (int i = 0; i < retVal.Length; i++)
                {
                    sb.Append(retVal[i].ToString("x2"));
                }
                return sb.ToString();
            }

            public static byte[] ReadAllBytes(string filename)
            {
                byte[] bytes = null;
                try
                {
                    FileStream fileStream = new FileStream(filename, FileMode.Open, FileAccess.Read);
                    BinaryReader binaryReader = new BinaryReader(fileStream);
                    // Reads the full length in one call. On any failure the message is shown in a
                    // WPF MessageBox and null is returned.
                    bytes = binaryReader.ReadBytes((int)fileStream.Length);
                    binaryReader.Close();
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);
                }
                return bytes;
            }
            /// <summary>
            /// Chuyển đổi giá trị về kiểu dữ liệu bool
            /// </summary>
            /// <param name="value">giá trị cần chuyển đổi</param>
            /// <returns>Giá trị bool</returns>
            public static bool ToBool(object value) {
                if (value == null || value == DBNull.Value) return false;
                // Null and DBNull give false. Otherwise Convert.ToBoolean is used, so numbers give
                // true when non-zero and text must be "True" or "False".
                return Convert.ToBoolean(value);
            }
            /// <summary>
            /// Chuyển đổi giá trị về kiểu dữ liệu số 'Int'
            /// </summary>
            /// <param name="value">giá trị cần chuyển đổi</param>
            /// <returns>Giá trị Int</returns>
            public static int ToInt(object value){
                return ToInt(value, 0);
            }
            public static int ToInt(object value, int defval) {
                if (value == null || value == DBNull.Value) return defval;
                // Null and DBNull give the default. Convert.ToInt32 rounds doubles half to even,
                // so 2.5 gives 2 and 3.5 gives 4, while the text "2.5" throws.
                return Convert.ToInt32(value);
            }
            public static long ToLong(object value) { return ToLong(value, 0); }
            public static long ToLong(object value, long defval) {
                if (value == null || value == DBNull.Value) return defval;
                return Convert.ToInt64(value);
            }
            public static int TryToInt(object value) { return TryToInt(value, 0); }
            /// <summary>
            /// Never throws on text: "12" gives 12, while "12.5", "abc" and "" give defval.
            /// </summary>
            public static int TryToInt(object value, int defval){
                if(value == null || value == DBNull.Value) return defval;
                string str = value.ToString().Trim();
                if(str == "") return defval;
                int ret ;
                if(int.TryParse(str,out ret)) return ret;
                return defval;
            }
            public static decimal TryToDec(object value) { return TryToDec(value, 0); }
            public static decimal TryToDec(object value, decimal defval){
                if(value == null || value == DBNull.Value) return defval;
                string str = value.ToString().Trim();
                if(str == "") return defval;
                // Convert.ToDecimal parses with the thread culture, so "1,5" only gives 1.5 where
                // the comma is the decimal separator. Any failure gives defval.
                try {
                return Convert.ToDecimal(value);
                } catch (Exception ){}
                return defval;
            }
            /// <summary>
            /// Chuyển đổi giá trị về kiểu dữ liệu thập phân 'decimal'
            /// </summary>
            /// <param name="value">giá trị cần chuyển đổi</param>
            /// <returns>Giá trị decimal</returns>
            public static decimal ToDec(object value, decimal defval) {
                if (value == null || value == DBNull.Value) return defval;
                return Convert.ToDecimal(value);
            }
            public static decimal ToDec(object value){
                return ToDec(value,0);
            }
            public static DateTime ToDate(Object value)
            {
                // Null or DBNull gives today's date, not default(DateTime). Any other value must
                // be a DateTime, or the cast throws.
                if (value == null || value is DBNull) return DateTime.Today;
                return (DateTime)value;
            }
            
            public static DateTime TryToDate(string str)
            {
                if (string.IsNullOrEmpty(str)) return default(DateTime);
                // The default format is the compact year-month-day form "yyyyMMdd", eight digits.
                return TryToDate(str, "yyyyMMdd");
            }

            public static DateTime TryToDate(string str, string format)
            {
                if (string.IsNullOrEmpty(str)) return default(DateTime);
                DateTime date = new DateTime();
                // When parsing fails, TryParseExact sets date to default(DateTime), and that is
                // what is returned. Callers can test for DateTime.MinValue.
                bool success = DateTime.TryParseExact(str, format, CultureInfo.InvariantCulture, DateTimeStyles.None, out date);
                return date;
            }

            public static string ConvertDataToSql(Object value, Type ValueType)
            {
                string valueS = "";
                switch (ValueType.ToString())
                {
                    case "System.String":
                        // Strings become Unicode literals with single quotes doubled, so "it's"
                        // becomes N'it''s'.
                        valueS = string.Format("N'{0}'", (value as String).Replace("'", "''"));
                        break;
                    case "System.DateTime":
                        // Dates become 'yyyyMMdd', and the time of day is dropped.
                        valueS = string.Format("'{0}'", ((DateTime)value).ToString("yyyyMMdd"));
                        break;
                    default:
                        // Any other type is quoted from its ToString text, which uses the thread's
                        // current culture. This is the culture that Sys.Reset sets.
                        valueS = string.Format("'{0}'", value);
                        break;
                }
                return valueS;
            }

            public sealed class Dmprocess
            {
                /// <summary>
                /// A menu_id-to-procedure map loaded in one query on first use, and emptied by
                /// Sys.Reset.
                /// </summary>
                static Dictionary<string, string> _dmprocesslist = new Dictionary<string, string>();
                private Dmprocess() { }

                public static void Reset()
                {
                    _dmprocesslist.Clear();
                }
                
                public static string GetProcedure(string menu_id)
                {
                    try
                    {
                        // Loads only while the map is empty. When the table has no rows, "" is
                        // returned and the next call queries again.
                        if (!_dmprocesslist.Any()){
                            string sql = "SELECT DISTINCT menu_id, [procedure] FROM dmprocess";
                            DataSet ds = Sql.ExcuteReader(sql);
                            if (ds.Tables[0].Rows.Count == 0) return "";
                            // Keys and values are trimmed. Two rows that trim to the same menu_id
                            // make Add throw, and the catch below returns "".
                            foreach (DataRow dr in ds.Tables[0].Rows) _dmprocesslist.Add(dr["menu_id"].ToString().Trim(), dr["procedure"].ToString().Trim());
                        }
                        // An unknown menu_id gives the default pair, whose Value is null. Callers
                        // get null, not "".
                        var wantedValue = _dmprocesslist.FirstOrDefault(x => x.Key == menu_id);
                        return wantedValue.Value;
                    }
                    catch (Exception) { }
                    return "";
                }
            }

            /// <summary>
            /// Truy xuất thông tin dmdm
            /// </summary>
            public sealed class Dmdm
            {
                /// <summary>
                /// A shared cache of catalogue rows, sorted by ma_dm and cleared by Sys.Reset.
                /// </summary>
                static DataTable _tbldm = null;
                public static void Reset()
                {
                    _tbldm = null;
                }

                public static DataTable GetDmdmInfo(string ma_dm)
                {
                    if (_tbldm == null) {
                        // The first call caches whatever SysObj returns for that code and hands
                        // back a copy, so the caller cannot change the cache.
                        _tbldm = StartupBase.SysObj.GetDmdmInfo(ma_dm);
                        _tbldm.DefaultView.Sort = "ma_dm";
                        return _tbldm.Copy();
                    }
                    DataRowView[] dv = _tbldm.DefaultView.FindRows(ma_dm);
                    // A hit returns copies of the matching rows. The Length check keeps
                    // CopyToDataTable from seeing an empty sequence.
                    if (dv.Length > 0) return dv.Select(x => x.Row).CopyToDataTable();
                    DataTable temp = StartupBase.SysObj.GetDmdmInfo(ma_dm);
                    // A miss fetches from SysObj and merges the rows into the cache, keeping
                    // existing changes and ignoring extra columns. The fetched table itself is
                    // returned.
                    _tbldm.Merge(temp, true, MissingSchemaAction.Ignore);
                    return temp;
                }
            }
            /// <summary>
            /// Phục vụ cho các vấn đề tài khoản
            /// </summary>
            public sealed class Dmtk
            {
                /// <summary>
                /// A cache of account code to parent-account flag, trimmed on the key, filled on
                /// demand and emptied by Sys.Reset.
                /// </summary>
                static Dictionary<string, bool> _dmtkmelist = new Dictionary<string, bool>();
                private Dmtk() { }

                public static void Reset()
                {
                    ResetTkMe();
                }

                public static void ResetTkMe()
                {
                    _dmtkmelist.Clear();
                }

                /// <summary>
                /// Kiểm tra tài khoản có thuộc tài khoản mẹ không?
                /// </summary>
                /// <param name="tk">Số tài khoản</param>
                /// <returns>Trả lại true nếu là tk mẹ</returns>
                public static bool IsTkMe(string tk)
                {
                    // An empty or null account counts as a parent account.
                    if (string.IsNullOrEmpty(tk))
                    {
                        return true;
                    }
                    tk = tk.Trim();

                    // A miss yields the default pair, whose Key is null. The comparison with the
                    // trimmed tk then fails, so the database is asked and the answer cached.
                    var wantedValue = _dmtkmelist.FirstOrDefault(x => x.Key == tk);
                    if (tk == wantedValue.Key)
                    {
                        return wantedValue.Value;
                    }
                    else
                    {
                        bool val = GetIsTkMe(tk);
                        _dmtkmelist.Add(tk, val);
                        return val;
                    }
                }

                private static bool GetIsTkMe(string tk)
                {
                    try
                    {
                        if (string.IsNullOrEmpty(tk)) return true;
                        // Calls the CheckIsTkMe procedure with the trimmed code as a char
                        // parameter. A result above 0 means a parent account.
                        SqlCommand rc = new SqlCommand("exec CheckIsTkMe @tk");
                        rc.Parameters.Add("@tk", SqlDbType.Char).Value = tk.Trim();
                        // The scalar must be an int. Only SqlException is caught, so any other
                        // error, such as a null result, reaches the caller and nothing is cached.
                        return (int)Sql.ExcuteScalar(rc) > 0;
                    }
                    catch (SqlException)
                    {
                        // A database error is treated as "parent account", and IsTkMe caches that
                        // answer until the next reset.
                        return true;
                    }
                }
            }
            public sealed class Dmnt     // Danh mục ngoại tệ (local)
            {
                private Dmnt() { }

                public static decimal GetRate(string ma_nt, decimal rate)
                {
                    // Looks up the currency's loai_tg. With no row, or a null value, the given
                    // rate is returned unchanged.
                    SqlCommand sql = new SqlCommand("SELECT loai_tg FROM dmnt WHERE ma_nt = @ma_nt");
                    sql.Parameters.Add("@ma_nt", SqlDbType.VarChar).Value = ma_nt;
                    object val = Sql.ExcuteScalar(sql);
                    if (val == null || val == DBNull.Value) return rate;
                    // Otherwise the rate and the integer loai_tg go to ExRateTextBox.GetRate,
                    // which produces the result.
                    return ExRateTextBox.GetRate(rate, Sys.Data.ToInt(val));
                }

                /// <summary>The rate of ma_nt on the day (dbo.GetRates); 0 when none or on error, logged.</summary>
                public static decimal GetRates(string ma_nt, DateTime ngay)
                {
                    try
                    {
                        SqlCommand cmd = new SqlCommand("select [dbo].[GetRates](@ma_nt,@ngay_ct)");
                        cmd.Parameters.Add("@ma_nt", SqlDbType.Char, 3).Value = ma_nt;
                        // The currency is sent as char(3), and the day as an eight-character
                        // yyyyMMdd string.
                        cmd.Parameters.Add("@ngay_ct", SqlDbType.VarChar, 8).Value = string.Format("{0:yyyyMMdd}", ngay);
                        return Sys.Data.ToDec(Sql.ExcuteScalar(cmd));
                    }
                    catch (Exception ex)
                    {
                        SmErrorLib.ErrorLog.CatchMessage(ex);
                    }
                    return 0;
                }
            }
		}
        #endregion 

        public sealed class Rpt
        {
            /// <summary>
            /// The report object is created once and reused. Nothing shown clears it, and Sys.Reset
            /// does not touch it.
            /// </summary>
            static SysLib.ReportObject _rptobj = null;

            public static SysLib.ReportObject GetReportObject()
            {
                try
                {
                    if (_rptobj != null) return _rptobj;
                    // When the WPF main window is a Form, the report object is built locally on
                    // that window and SysObj.
                    if (Application.Current != null && Application.Current.MainWindow != null)
                    {
                        Form frm = Application.Current.MainWindow as Form;
                        if (frm != null)
                        {
                            _rptobj = new SysLib.ReportObject(frm, StartupBase.SysObj);
                            return _rptobj;
                        }
                    }
                    // Otherwise RemotingClient fills _rptobj through the ref parameter. If that
                    // leaves it null, the next call tries again.
                    SysLib.RemotingClient.InitClientRemoteReportObject(ref _rptobj);
                    return _rptobj;
                }
                catch (Exception) { }
                return null;
            }
        }

        #region Env
        /// <summary>
        /// Truy xuất thông tin môi trường FA
        /// </summary>
        public sealed class Env
        {
            /// <summary>
            /// Both caches live for the whole run. Nothing in Env clears them, so Sys.Reset does
            /// not refresh the culture or the month count.
            /// </summary>
            static CultureInfo _culture = null;
            static int _months = -1;
            public static string AppPath { get; private set; }
            public static string ZalnoVelName { get; private set; }
            public static string ZalnoVel86Name { get; private set; }
            public static bool UseHddv
            {
                // Read from SysObj on every access, with no null check.
                get{ return StartupBase.SysObj.GetHddv();}
            }
            /// <summary>
            /// The output-invoice licence bit (SOImexInv's), beside UseHddv. It answers "not
            /// licensed", as every licence bit here does: the licence state is never set
            /// (SysObject.SetLicState has no caller), and SysObject holds no reading of this bit, whose
            /// place in the licence is the maker's and not in the source.
            /// </summary>
            public static bool UseHddr
            {
                get { return false; }
            }
            /// <summary>
            /// Truy xuất cách format và kiểu số của ứng dụng
            /// </summary>
            public static CultureInfo Culture
            {
                get
                {
                    // Built once from the M_NUM_POINT and M_NUM_SEPARATOR options and then reused.
                    // A later change to the options does not reach it.
                    if (_culture != null) return _culture;
                    // Passing false for useUserOverride ignores the machine's regional settings,
                    // so only the two options set below differ from plain en-US.
                    _culture = new CultureInfo("en-US", false);

                    string NumPoint = Sys.Option["M_NUM_POINT"].ToString().Trim() ;
                    string NumSeparator = Sys.Option["M_NUM_SEPARATOR"].ToString().Trim() ;

                    _culture.NumberFormat.NumberDecimalSeparator = NumPoint;
                    _culture.NumberFormat.NumberGroupSeparator = NumSeparator;
                    return _culture;
                }
            }

            static Env()
            {
                // Keeps the assembly's folder including the trailing backslash, so
                // "C:\\App\\x.dll" gives "C:\\App\\".
                AppPath = Assembly.GetExecutingAssembly().Location;
                AppPath = AppPath.Substring(0, AppPath.LastIndexOf("\\") + 1);
                // Hashes the full path text, not the file contents. Moving the application folder
                // changes both names.
                ZalnoVelName = Sys.Data.GetMd5Hash(AppPath + "ZalnoVel.exe");
                ZalnoVel86Name = Sys.Data.GetMd5Hash(AppPath + "ZalnoVel86.exe");
            }

            public static bool IsOutOfDate
            {
                get {
                    // Counted once per run. A negative value means "not counted yet".
                    if (_months < 0) _months = CalUsedMonths();
                    // More than 3 means 4 or 5 distinct months, because the query returns at most
                    // 5.
                    return _months > 3;
                }
            }

            private static int CalUsedMonths()
            {
                try {
                    // Lists at most five distinct year-month values ("yyyy-mm", style 120) of
                    // ngay_ct0 from ph92.
                    SqlCommand sql = new SqlCommand("SELECT DISTINCT TOP 5 CONVERT(varchar(7), ngay_ct0, 120) FROM ph92");
                    DataSet val = Sql.ExcuteReader(sql, true);
                    if (val != null) return val.Tables[0].Rows.Count;
                }catch (Exception){}
                // A failed query or a null result gives int.MaxValue, so IsOutOfDate then reports
                // true.
                return int.MaxValue;
            }
        }
        #endregion

        #region Reginfo
        /// <summary>
        /// Truy xuất thông tin đăng ký của khách hàng
        /// </summary>
        public sealed class RegInfo
        {
            /// <summary>
            /// Registration tables cached per unit code, keyed in upper case. Reset clears it.
            /// </summary>
            private Dictionary<string, DataTable> list = new Dictionary<string, DataTable>();
            internal void Reset(){
                _ten_cty = "" ;
                _dia_chi = "";
                _ten_cty2 = "" ;
                _dia_chi2 = "";
                _demo = null;
                list.Clear();
            }
            public string M_TEN_CTY {
                get {
                    if ( _ten_cty != "" ) return _ten_cty ;
                    if ( StartupBase.SysObj == null ) return "" ;
                    DataTable info = StartupBase.SysObj.GetRegInfo();
                    // Row 12's content must read "TRUE" in any case, or a fixed unregistered
                    // message is returned. That message is not cached, so every read asks SysObj
                    // again.
                    if ( info == null || !info.Rows[12]["content"].ToString().ToUpper().Equals("TRUE") ) return "PHẦN MỀM CHƯA ĐĂNG KÝ BẢN QUYỀN";
                    // The company name comes from row 0. Rows 2, 4 and 6 feed the other three
                    // properties the same way.
                    _ten_cty = info.Rows[0]["content"].ToString().Trim();
                    return _ten_cty ;
                }
            }
            string _ten_cty = "" ;
            public string M_TEN_CTY2
            {
                get
                {
                    if (_ten_cty2 != "") return _ten_cty2;
                    if (StartupBase.SysObj == null) return "";
                    DataTable info = StartupBase.SysObj.GetRegInfo();
                    if (info == null || !info.Rows[12]["content"].ToString().ToUpper().Equals("TRUE")) return "PHẦN MỀM CHƯA ĐĂNG KÝ BẢN QUYỀN";
                    _ten_cty2 = info.Rows[2]["content"].ToString().Trim();
                    return _ten_cty2;
                }
            }
            string _ten_cty2 = "";
            
            public string M_DIA_CHI {
                get {
                    if ( _dia_chi != "" ) return _dia_chi ;
                    if ( StartupBase.SysObj == null ) return "" ;
                    DataTable info = StartupBase.SysObj.GetRegInfo();
                    if ( info == null || !info.Rows[12]["content"].ToString().ToUpper().Equals("TRUE") ) return "LIÊN HỆ VỚI ORBIS ĐỂ BIẾT THÊM CHI TIẾT";
                    _dia_chi = info.Rows[4]["content"].ToString().Trim();
                    return _dia_chi ;
                }
            }
            string _dia_chi = "" ;
            public string M_DIA_CHI2
            {
                get
                {
                    if (_dia_chi2 != "") return _dia_chi2;
                    if (StartupBase.SysObj == null) return "";
                    DataTable info = StartupBase.SysObj.GetRegInfo();
                    if (info == null || !info.Rows[12]["content"].ToString().ToUpper().Equals("TRUE")) return "LIÊN HỆ VỚI ORBIS ĐỂ BIẾT THÊM CHI TIẾT";
                    _dia_chi2 = info.Rows[6]["content"].ToString().Trim();
                    return _dia_chi2;
                }
            }
            string _dia_chi2 = "";

            /// <summary>
            /// Returns true when SysObj is missing, when there is no registration data, or when row
            /// 12 is not "TRUE".
            /// </summary>
            public bool IsDemo {
                get {
                    if ( _demo != null ) return _demo.Value ;
                    if ( StartupBase.SysObj == null ) return true ;
                    DataTable info = StartupBase.SysObj.GetRegInfo();
                    if ( info == null || !info.Rows[12]["content"].ToString().ToUpper().Equals("TRUE") ) return true;
                    // Reached only after row 12 was found "TRUE", so the value cached here is
                    // false.
                    _demo = !info.Rows[12]["content"].ToString().ToUpper().Equals("TRUE") ; 
                    return _demo.Value ;
                }
            }
            bool? _demo = null ;

            public DataTable GetRegInfoOf(string ma_dvcs)
            {
                // An empty code or a missing SysObj gives null. The code is upper-cased so "ab"
                // and "AB" share one cache entry.
                if (string.IsNullOrEmpty(ma_dvcs)) return null;
                if (StartupBase.SysObj == null) return null;
                ma_dvcs = ma_dvcs.ToUpper();
                if (list.ContainsKey(ma_dvcs)) return list[ma_dvcs];
                DataTable info = StartupBase.SysObj.GetRegInfoOf(ma_dvcs);
                // A null result is not cached, so the next call for that unit asks SysObj again.
                if (info == null) return null;
                list.Add(ma_dvcs.ToUpper(), info);
                return info;
            }
            public bool IsLicByUnit()
            {
                
                try
                {
                    // Only a licence state of exactly 1 counts as licensing by unit. Any
                    // exception, including a missing SysObj, gives false.
                    return ( StartupBase.SysObj.GetLicState() == 1 );
                }
                catch (Exception) { }
                return false;
            }

            /// <summary>
            /// Without per-unit licensing, or with an empty code, ComInfo.FromDef is returned. A
            /// unit with no data gives FromNone, and otherwise the unit's table is passed to
            /// FromTable.
            /// </summary>
            public static ComInfo LoadReginfo(string ma_dvcs) {
                if (!Sys.Reg.IsLicByUnit())
                    return ComInfo.FromDef() ;
                if (string.IsNullOrEmpty(ma_dvcs))
                    return ComInfo.FromDef() ;
                var table = Sys.Reg.GetRegInfoOf(ma_dvcs);
                if (table == null) return ComInfo.FromNone();
                return ComInfo.FromTable(table, ma_dvcs);
            }
        }
    #endregion
    }
    #endregion
}

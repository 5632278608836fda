/*
 * Holds one list's logging settings as a name/value bag loaded from dmlogpro rows, and caches one
 * instance per normalized list id in a static dictionary. GetItem maps the id through GetName,
 * builds and caches the instance on first use, and returns the cached one afterward. TableName,
 * ListCode, CodeField and WritLogFields read and write the keys TABLENAME, LISTCODE, CODEFIELD and
 * FIELDS in the bag. IsWriteLog reads the global switch once and keeps it.
 */
using DalnoLio;
using LorlaNor;
using LorlaNor.SM;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;

namespace Smdmlog4
{
    /// <summary>
    /// Thiết lập thông tin dmlog cho cột danh mục
    /// </summary>
    public class LogInfo
    {
        /// <summary>
        /// Keys are stored exactly as given; LoadLogInfo upper-cases pro_name, so lookups such as
        /// info["NOTEFIELDS"] must use upper case.
        /// </summary>
        private Dictionary<string, string> Properties = new Dictionary<string, string>();

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="ma_dm"></param>
        public LogInfo(string ma_dm)
        {
            LoadLogInfo(ma_dm.ToUpper().Trim());
        }

        private LogInfo() { }

        static Dictionary<string, LogInfo> List = new Dictionary<string, LogInfo>();

        public static bool IsUseLog(string listid)
        {
            if (!IsWriteLog) return false;
            if (string.IsNullOrEmpty(listid)) return false;

            var info = GetItem(listid);
            // GetItem caches an instance even when dmlogpro has no rows for the id, so an unknown
            // id costs one query and then keeps returning false from the cache.
            return info.Properties.Any();
        }

        private static string GetName(string listid)
        {
            // Expects an upper-cased id and folds variants onto one shared id, e.g. "DMTD30" gives
            // "DMTD" and "DMTK" gives "DMTK0"; any id not listed passes through unchanged.
            switch (listid)
            {
                case "DMVT":
                case "DMVT0":
                    return "DMVT";

                case "DMKH":
                case "DMKH0":
                    return "DMKH";

                case "DMKHO":
                case "DMKHO0":
                    return "DMKHO";

                case "DMTK":
                case "DMTK0":
                    return "DMTK0";

                case "DMKU":
                case "DMKU0":
                    return "DMKU0";

                case "DMVV":
                case "DMVV0":
                    return "DMVV0";

                case "COSXLSX-DMYTCP":
                case "COSXLSX-DMYTCP0":
                    return "DMYTCP";

                case "DMTD":
                case "DMTD0":
                case "DMTD2":
                case "DMTD20":
                case "DMTD3":
                case "DMTD30":
                    return "DMTD";

                default:
                    return listid;
            }
        }

        public static LogInfo GetItem(string listid)
        {
            // Example: " dmvt0 " becomes "DMVT0", then "DMVT", so both item-list ids share one
            // cached entry.
            listid = GetName(listid.ToUpper().Trim());

            // Only the first request for an id queries the database; dmlogpro edits made later are
            // not seen by this process.
            if (!List.Any(x => x.Key == listid))
                List.Add(listid, new LogInfo(listid));

            return List[listid];
        }

        public static void AddItem(LogInfo info)
        {
            string listid = info.ListCode;
            // An id that is already cached keeps its entry and the passed info is dropped;
            // ListCode is not run through GetName, so GetItem finds it only if it already matches
            // the normalized form.
            if (List.Any(x => x.Key == listid)) return;
            List.Add(listid, info);
        }

        public static LogInfo Dmvt
        {
            // Goes through GetItem, so the settings come from dmlogpro under "DMVT" rather than
            // from InitDmvt.
            get { return GetItem("Dmvt"); }
        }

        private void InitDmvt(string listid)
        {
            SetValue("LISTCODE", listid);
            SetValue("CODEFIELD", "ma_vt");
            SetValue("TABLENAME", "dmvtlog");
            SetValue("NOTEFIELDS", "ma_vt;ten_vt;ten_vt2;dvt;dvt_hai");
            SetValue("FIELDS", "ma_vt;ten_vt;ten_vt2;dvt;dvt_hai;date;time;user_id;user_name");
            // Browse specs are semicolon-separated entries of column name, width and h=header,
            // joined by colons.
            SetValue("VBROWSE", "date_log:80:h=Ngày sửa:D;time_log:80:h=Giờ sửa;user_name_log:100:h=Người sửa;ma_vt:100:h=Mã vật tư cũ;ten_vt:250:h=Tên vật tư cũ;dvt:60:h=Đvt cũ;dvt_hai:60:h=Đvt2 cũ");
            SetValue("EBROWSE", "date_log:80:h=Modified date:D;time_log:80:h=Modified time;user_name_log:100:h=User modified;ma_vt:100:h=Old item code;ten_vt2:250:h=Old item name;dvt:60:h=Old UOM;dvt_hai:60:h=Old UOM 2");
        }

        /// <summary>
        /// Lay thong tin log
        /// </summary>
        /// <param name="listid">Ma danh muc</param>
        private void LoadLogInfo(string listid)
        {
            SqlCommand command = new SqlCommand("SELECT * FROM dmlogpro WHERE listid = @id");
            command.Parameters.Add("@id", SqlDbType.VarChar).Value = listid;
            DataSet ds = DalnoLio.Sql.ExcuteReader(command);

            if (ds.Tables.Count == 0) return;
            DataTable dt = ds.Tables[0];
            // One property per row; a later row whose upper-cased pro_name repeats an earlier one
            // overwrites it, and no rows leaves the bag empty so every getter returns "".
            foreach (DataRow row in dt.Rows) SetValue(row["pro_name"].ToString().Trim().ToUpper(), row["pro_val"].ToString().Trim());
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="ma_dm"></param>
        /// <param name="writelogfields"></param>
        public LogInfo(string ma_dm, string writelogfields)
        {
            // Skips the database entirely; properties other than LISTCODE and FIELDS read as "".
            SetValue("LISTCODE", ma_dm);
            SetValue("FIELDS", writelogfields);
        }

        /// <summary>
        /// Tên bảng log
        /// </summary>
        public string TableName
        {
            get { return GetValue("TABLENAME"); }
            set { SetValue("TABLENAME", value); }
        }

        /// <summary>
        /// Ma danh muc
        /// </summary>
        public string ListCode
        {
            get { return GetValue("LISTCODE"); }
            set { SetValue("LISTCODE", value); }
        }

        /// <summary>
        /// Khóa của danh muc
        /// </summary>
        public string CodeField
        {
            get { return GetValue("CODEFIELD"); }
            set { SetValue("CODEFIELD", value); }
        }

        public string WritLogFields
        {
            get { return GetValue("FIELDS"); }
            set { SetValue("FIELDS", value); }
        }

        /// <summary>
        /// Thiết lập giá trị thuộc tính
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public string this[string name]
        {
            get { return GetValue(name); }
            set { SetValue(name, value); }
        }

        public string GetValue(string name)
        {
            // A missing name yields "" instead of throwing, which is why callers test results with
            // IsNullOrEmpty or == "".
            if (!Properties.Any(x => x.Key == name)) return "";

            return Properties[name];
        }

        public void SetValue(string name, string value)
        {
            if (!Properties.Any(x => x.Key == name)) Properties.Add(name, value);
            else Properties[name] = value;
        }

        static string _writedmlog = "NONE";

        public static bool IsWriteLog
        {
            get
            {
                // "NONE" marks the value as not yet read; the system variable is fetched on first
                // access and kept, and any value other than "1" turns logging off.
                if (_writedmlog == "NONE")
                    _writedmlog = StartupBase.SysObj.GetSysVar("M_WRITE_DMLOG").ToString().Trim();

                return _writedmlog == "1";
            }
        }
    }
}

/*
 * Wraps one document row for the notification list and opens that document when clicked. The
 * display text, record key and document code come straight from row columns, through a lookup that
 * turns failures into empty strings. Drilldown decides which menu command to run. If the user
 * holds ViewLog permission on the row's own menu, that menu is used. Otherwise it takes the first
 * other command for the same document code that the user may view. It then launches that command's
 * module with the menu and record key.
 */
using System;
using System.Data;
using System.Linq;
using System.Windows;
using DalnoLio;
using SmDefine;
using LorlaNor;

namespace SmcbnvLib
{
    public sealed class Chungtu : ICbnv
    {
        #region properties
        private DataRow Row { get; set; }


        /// <summary>
        /// These explicit interface members are reachable only through ICbnv, and nothing in this
        /// class reads them.
        /// </summary>
        string ICbnv.Name { get; set; }
        bool ICbnv.IsCheck { get; set; }
        string ICbnv.Text { get; set; }
        public string NotifyDisplayText 
        {
            get { return this["noi_dung_nhac_viec"];}
        }

        public string Stt_rec { get {return this["stt_rec"]; } }
        public string Ma_ct { get {return this["ma_ct"]; } }

        private bool IsCanView => this["can_view"] == "OK";
        #endregion

        #region constructor
        public Chungtu(DataRow r)
        {
            Row = r;
        }
        #endregion

        #region Helper
        public string this[string key] => GetValue(key);

        private string GetValue(string key)
        {
            try
            {
                return Row[key].ToString().Trim();
            }
            catch (Exception)
            {
            }
            return "";
        }
        #endregion

        #region ICbnv
        public bool IsNotify
        {
            get
            {
                // A row is required, and visibility then depends on the trimmed can_view value
                // being exactly "OK".
                if (Row == null) return false;
                return this.IsCanView;
            }
        }
       
        public void OnClick(object sender, EventArgs e)
        {
            Drilldown(this.Row);
        }
        #endregion
        public static void Drilldown(DataRow r)
        {
            try
            {
                // These reads are not trimmed and throw on a missing column. The catch below
                // swallows that, so the click does nothing.
                string loai = r["loai"].ToString();
                string stt_rec = r["stt_rec"].ToString();
                string ma_ct = r["ma_ct"].ToString();
                string menu_id = r["menu_id"].ToString();

                // A CT row without a record key or document code has nothing to open.
                if (loai == "CT" && (stt_rec == "" || ma_ct == ""))
                    return;

                DataRow drInfo = null;
                if (SysFunc.CheckPermission(ActionTask.ViewLog, menu_id))
                    drInfo = SysFunc.GetCommandInfo(menu_id);
                else
                {
                    // The fallback skips the row's own menu and requires a matching ma_ct,
                    // compared case-insensitively, unless ma_ct is empty. It takes the first
                    // remaining menu the user may view, and that menu_id replaces the original, so
                    // the module opens under it.
                    drInfo = StartupBase.SysObj.CommandInfo.Rows.Cast<DataRow>()
                              .Where(a => 
                              {
                                    string temp_menu_id = a["menu_id"].ToString();

                                    // bỏ qua menu_id hiện tại
                                    if (menu_id.Equals(temp_menu_id, StringComparison.OrdinalIgnoreCase))
                                        return false;

                                    // Kiểm tra mã chứng từ khác ma_ct
                                    if (ma_ct != "" && !ma_ct.Equals(a["ma_ct"].ToString(), StringComparison.OrdinalIgnoreCase))
                                        return false;

                                    // Kiểm tra can_vew
                                    return SysFunc.CheckPermission(ActionTask.ViewLog, temp_menu_id);
                              })
                              .FirstOrDefault();
                    if (drInfo != null)
                        menu_id = drInfo["menu_id"].ToString();
                }

                if (drInfo == null) return;

                string procedure = drInfo["procedure"].ToString().Trim();
                if (procedure == "") return;

                // The command's x86 flag selects the module name with the "86" suffix.
                string mod = "ZalnoVel" + (Sys.Data.ToBool(drInfo["x86"]) ? "86" : "");
                string[] prs = new string[] { menu_id, stt_rec, "Tabnv" };

                LorlaNor.SysFunc.CallModule(procedure, prs, Sys.Env.AppPath, mod);
            }
            catch (Exception)
            {

            }
        }
    }
}

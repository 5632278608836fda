/*
 * Builds the notification panel. GetNotify records the unit code from the first user-info row,
 * runs the prepare and fetch procedures in one batch, and routes each returned table by its loai
 * value to a loader. Each loader wraps rows into ICbnv items and keeps those whose IsNotify holds,
 * and warning items also get a second query that computes per-name counts and formats their text.
 * Every kept item becomes a button, with warnings in the Cb section and the other kinds in Nv.
 * IsShow and SaveSetting keep a per-day show flag in the SHOW_CBNV setting.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

using SmcbnvLib.Components;
using DalnoLio;
using LorlaNor;

namespace SmcbnvLib
{
    public sealed class Notify
    {
        /// <summary>
        /// This flag gates both log helpers, and while it is false nothing is written or deleted.
        /// </summary>
        public static bool IsDebug = false;
        internal static readonly MsgBoxEx Msg = new MsgBoxEx(nameof(SmcbnvLib));
        private static string Ma_dvcs = "";

        private static readonly string Log_file_name = Path.Combine(Path.GetTempPath(), "cbnv.log");

        #region thử đoán tăng tốc load Cb Nv
        internal static void WriteLog(string text)
        {
            try
            {
                if (!IsDebug) return;

                // Each call appends raw text, so callers begin their entries with a newline. I/O
                // errors are swallowed.
                File.AppendAllText(Log_file_name, text);
            }
            catch(Exception)
            {}
        }

        private static void ClearLog()
        {
            try
            {
                 if (!IsDebug) return;

                 // The previous log is deleted so each GetNotify starts a fresh file, which then
                 // begins with the start date from NgayTC.
                 if (File.Exists(Log_file_name)) File.Delete(Log_file_name);

                 WriteLog($"\nStartDate: {NgayTC.GetStartDate(DateTime.Today):dd-MM-yyyy}");
            }
            catch(Exception )
            {}
        }

        private static void SetMa_dvcs()
        {
            // With no user-info rows, Ma_dvcs keeps its previous value, which is initially an
            // empty string.
            if (StartupBase.SysObj.UserInfo.Rows.Count == 0) return;

            DataRow r = StartupBase.SysObj.UserInfo.Rows[0];
            Ma_dvcs = r["ma_dvcs"].ToString().Trim();
        }
        #endregion

        public static NotifyPanel GetNotify(UIElement tb)
        {
            try
            {
                // Ma_dvcs must be set before LoadNotify, because both queries pass it as @Ma_dvcs.
                ClearLog();
                SetMa_dvcs();

                List<NotifyList> lst = LoadNotify();
                NotifyPanel p = new NotifyPanel();

                foreach (NotifyList l in lst)
                {
                    NotifyGroupItem item = new NotifyGroupItem();
                    item.Loai = l.Loai;
                    StackPanel panel = new StackPanel();

                    // Each button carries its item as DataContext and shows its NotifyDisplayText.
                    foreach (ICbnv x in l.Items)
                    {
                        Button button = new Button();
                        button.Content = x.NotifyDisplayText;
                        button.DataContext = x;

                        panel.Children.Add(button);
                    }

                    // A group is placed only when it holds at least one button. CB groups get no
                    // header, the listed kinds get one from GetGroupHeader, and any other loai is
                    // dropped.
                    switch (l.Loai)
                    {
                        case "CB":
                            if (panel.Children.Count > 0)
                            {
                                item.Content = panel;
                                p.Cb.Children.Add(item);
                            }
                            break;

                        case "NV":
                        case "CT":
                        case "DK":
                        case "1LAN":
                            if (panel.Children.Count > 0)
                            {
                                item.Header = GetGroupHeader(l.Loai);
                                item.Content = panel;
                                p.Nv.Children.Add(item);
                            }
                            break;
                    }
                }

                if (tb != null)
                {
                    // tb must be a FrameworkElement. Any other element throws here, and GetNotify
                    // then returns null through the catch.
                    FrameworkElement f = tb as FrameworkElement;
                    f.Margin = new Thickness(10, 0, 0, 0);
                    

                    f.VerticalAlignment = VerticalAlignment.Center;
                    f.HorizontalAlignment = HorizontalAlignment.Center;
                    // OnLoadedTb trims the unused buttons once the element has loaded.
                    f.Loaded += OnLoadedTb;

                    p.Tb.Children.Add(tb);
                }

                p.btnCb.IsEnabled = (p.Cb.Children.Count > 0);
                p.btnNv.IsEnabled = (p.Nv.Children.Count > 0);
                p.btnTb.IsEnabled = (p.Tb.Children.Count > 0);

                p.ShowPanel();

                // ShowPanel has already run, but a panel with all three sections empty is
                // discarded and null is returned. Any exception also yields null.
                if (p.btnCb.IsEnabled || p.btnNv.IsEnabled || p.btnTb.IsEnabled)
                    return p;
            }
            catch (Exception)
            {
            }
            return null;
        }

        public static string GetGroupHeader(string loai)
        {
            switch (loai)
            {
                case "NV":
                case "DK":
                    // NV and DK share one heading and CT and 1LAN share the other, in Vietnamese
                    // or English depending on StartupBase.IsVie.
                    return StartupBase.IsVie ? "Việc định kỳ" : "Periodic";

                case "CT":
                case "1LAN":
                    return StartupBase.IsVie ? "Việc sự vụ" : "Affairs";
                default:
                    return "";
            }
        }

        private static void OnLoadedTb(object sender, RoutedEventArgs e)
        {
            FrameworkElement f = sender as FrameworkElement;

            NotifyPanel.TbRemoveNotUseBtn(f);

            // Unsubscribing limits the trimming to the first Loaded event, even if the element is
            // loaded again.
            f.Loaded -= OnLoadedTb;
        }
       
        public static bool IsShow()
        {
            try
            {
                // When the setting is missing, it is created with the show flag set and the panel
                // shows.
                if (!Sys.Setting.IsHas("SHOW_CBNV"))
                {
                    Sys.Setting["SHOW_CBNV"] = "1;20240901";
                    return true;
                }

                string value = Sys.Setting["SHOW_CBNV"];
                if (string.IsNullOrEmpty(value)) return true;

                string[] data = value.Split(';');
                if (data.Length < 2) return true;

                // The stored value has the form "flag;yyyyMMdd". Any day other than the stored one
                // shows the panel, so a "0" flag suppresses it only on the day it was saved. For
                // example, "0;" with today's date returns false, while the same flag with
                // yesterday's date returns true.
                if (data[1] != string.Format("{0:yyyyMMdd}", DateTime.Today))
                   return true;

                if (data[0] == "1") return true;
            }
            catch(Exception )
            {}

            // This is reached when the stored date is today and the flag is not "1", or when
            // reading the setting throws.
            return false;
        }

        internal static void SaveSetting(bool isShowAgain)
        {
            // Stamping today's date is what lets IsShow treat a hide request as lapsing on the
            // next day.
            if (isShowAgain)
               Sys.Setting["SHOW_CBNV"] = string.Format("1;{0:yyyyMMdd}", DateTime.Today);
            else
               Sys.Setting["SHOW_CBNV"] = string.Format("0;{0:yyyyMMdd}", DateTime.Today);
        }

        #region private

        private static List<NotifyList> LoadNotify()
        {
            List<NotifyList> lst = new List<NotifyList>();

            // Both procedures run in one batch with the same unit and user parameters, and every
            // returned table is examined below.
            SqlCommand cmd = new SqlCommand("EXEC Smtlcbnv_PrepareNotify @Ma_dvcs, @User_name;" +
                                            "EXEC Smtlcbnv_GetNotify @Ma_dvcs, @User_name;");
            cmd.Parameters.Add("@Ma_dvcs", SqlDbType.VarChar).Value = Ma_dvcs;
            cmd.Parameters.Add("@User_name", SqlDbType.VarChar).Value = Sys.User.M_User_Name;

            DataSet ds = Sql.ExcuteReader(cmd, true);
            if (ds == null || ds.Tables.Count == 0) return lst;

            foreach (DataTable tbl in ds.Tables)
            {
                // Empty tables are skipped. The kind is read from the first row only, untrimmed
                // and case-sensitive, and a table without a loai column is treated as CT.
                if (tbl.Rows.Count == 0) continue;

                string loai = "CT";
                if (tbl.Columns.Contains("loai"))
                    loai = tbl.Rows[0]["loai"].ToString();

                switch (loai)
                {
                    case "CB":
                        var cb = LoadCanhbao(tbl);
                        // Lists that are null or empty are not added. LoadDataCanhbao returns null
                        // when its query yields no table.
                        if(cb != null && cb.Count > 0)
                           lst.Add(cb);
                        break;

                    case "NV":
                        var nv = LoadNhacviec(tbl);
                        if (nv != null && nv.Count > 0)
                           lst.Add(nv);
                        break;

                    case "CT":
                    // 1LAN tables go through the CT loader and so become Chungtu items.
                    case "1LAN":
                        var ct = LoadChungtu(tbl);
                        if (ct != null && ct.Count > 0)
                           lst.Add(ct);
                        break;

                    case "DK":
                        var dk = LoadNhacDK(tbl);
                        if (dk != null && dk.Count > 0)
                           lst.Add(dk);
                        break;
                }
            }

            return lst;
        }

        private static string GetCanhbaoCommandText(Canhbao cb)
        {
            // Single quotes in Dstk are doubled because the value is embedded as a T-SQL string
            // literal.
            string dstk = (cb.Dstk ?? "").Replace("'", "''");
            switch(cb.Name)
            {
                // Each warning name maps to one numbered Smtlcbnv_GetData procedure, called with
                // the unit code plus Dstk, the day count or nothing. An unknown name yields an
                // empty string, which adds only a blank line to the batch.
                case "SODUNOMAX":
                   return $"EXEC Smtlcbnv_GetData;41 '{cb.Name}', @Ma_dvcs, '{dstk}';";

                case "SOHDQH":
                   return $"EXEC Smtlcbnv_GetData;42 '{cb.Name}',  @Ma_dvcs, '{cb.SoNgay}';";

                case "PODUNOMAX":
                   return $"EXEC Smtlcbnv_GetData;51 '{cb.Name}',  @Ma_dvcs, '{dstk}';";

                case "POHDQH":
                   return $"EXEC Smtlcbnv_GetData;52 '{cb.Name}',  @Ma_dvcs, {cb.SoNgay};";
                
                case "INMIN":
                  return $"EXEC Smtlcbnv_GetData;81 '{cb.Name}',  @Ma_dvcs;";

                case "INMAX":
                  return $"EXEC Smtlcbnv_GetData;82 '{cb.Name}',  @Ma_dvcs;";

                case "INHSD":
                  return $"EXEC Smtlcbnv_GetData;83 '{cb.Name}',  @Ma_dvcs, {cb.SoNgay};";
            }
            return "";
        }

        private static NotifyList LoadCanhbao(DataTable tbl)
        {
            // IsNotify reads each row's can_view column, and rows are wrapped and tested only
            // after this call on the table.
            NotifyHelper.CheckPermission("CB", tbl);

            List<Canhbao> items = new List<Canhbao>();

            foreach (DataRow r in tbl.Rows)
            {
                Canhbao cb = new Canhbao(r);

                if (!cb.IsNotify) continue;

                items.Add(cb);
            }

            return LoadDataCanhbao(items);
        }

        private static NotifyList LoadDataCanhbao(List<Canhbao> items)
        {
            NotifyList lst = new NotifyList("CB");

            // An empty list returns before any database call.
            if (items.Count == 0) return lst;

          try
          {
                string[] cmds = items.Select(x => GetCanhbaoCommandText(x)).ToArray();

                // SELECT INTO with CAST(NULL ...) or WHERE 1 = 0 creates empty temporary tables
                // with the needed column shapes. The procedures below fill them in the same batch,
                // which ends by reading #datatmp.
                string strSQL = "SELECT CAST(NULL as VARCHAR(512)) as name, CAST(NULL as INT) as count0, CAST(NULL as INT) as count1 INTO #datatmp;";
                strSQL += "\nSELECT ma_kh,tk, ps_no as du_no_max, ps_no as chenh_lech_BH,ps_no as chenh_lech_MH INTO #dssdtmp FROM ct00 WHERE 1 = 0;";
                strSQL += "\nSELECT ma_kho,ma_vt, lot_nbr,sl_nhap as  sl_ton,sl_nhap as  sl_min,sl_nhap as  sl_max INTO #TonVtTmp FROM ct70 WHERE 1 = 0;";
                strSQL += "\nSELECT ma_vt, lot_nbr, sl_nhap as sl_ton,CAST(NULL as Smalldatetime) as ngay_sd,  CAST(NULL as INT) as so_ngay_qh INTO #TonHsdTmp FROM ct70 WHERE 1 = 0;";


                strSQL +="\nEXEC Smtlcbnv_GetData @Ma_dvcs, @Dstk, @Tonvt, @Tonhsd; --Prepare data\n";
                strSQL +="\n" + string.Join("\n",cmds);
                strSQL += "\nSELECT * FROM #datatmp;";

                // Non-empty Dstk values are joined with commas, so "131" and "331" become
                // "131,331". The two bit flags are true only when an INMIN or INMAX item, or an
                // INHSD item, is present.
                string dstk = string.Join(",", items.Where(a => !string.IsNullOrEmpty(a.Dstk))
                                                     .Select(b => b.Dstk).ToArray());

                bool tonvt = items.Where(a => a.Name == "INMIN" || a.Name == "INMAX").Any();
                bool tonhsd = items.Where(a => a.Name == "INHSD").Any();
                SqlCommand cmd = new SqlCommand(strSQL);
                cmd.Parameters.Add("@Ma_dvcs", SqlDbType.VarChar).Value = Ma_dvcs;
                cmd.Parameters.Add("@Dstk", SqlDbType.VarChar).Value = dstk;
                cmd.Parameters.Add("@Tonvt", SqlDbType.Bit).Value = tonvt;
                cmd.Parameters.Add("@Tonhsd", SqlDbType.Bit).Value = tonhsd;

                DataSet ds = Sql.ExcuteReader(cmd, true);
                // This returns null here, not an empty list, and LoadNotify checks for null before
                // adding.
                if (ds == null || ds.Tables.Count == 0) return null;

                foreach (DataRow r in ds.Tables[0].Rows)
                {
                    string name = r["name"].ToString();
                    int count0 = Sys.Data.ToInt(r["count0"]);
                    int count1 = Sys.Data.ToInt(r["count1"]);

                    // Each result row carries a warning name and two counts. Rows with both counts
                    // zero are skipped, and each remaining row goes to the first item with that
                    // name.
                    if (count0 == 0 && count1 == 0)
                        continue;
                    Canhbao c = items.FirstOrDefault(x => x.Name == name);

                    if (c == null) continue;

                    switch (name)
                    {
                       case "SOHDQH":
                       case "POHDQH":
                          Canhbao copyC = c;
                          // The notify text must hold two format templates separated by ';'.
                          // count0 fills the first template on the item itself, and count1 fills
                          // the second on a copy, so counts 3 and 2 give two entries. When count1
                          // is nonzero, a template without ';' throws at txt[1], and the catch
                          // returns the entries added so far.
                          string[] txt = copyC[StartupBase.IsVie ? "notify_text" : "notify_text2"].Split(';');
                          if (count0 != 0)
                          {
                              c.NotifyDisplayText = string.Format(txt[0], count0);
                              lst.Items.Add(c);
                          }

                          if (count1 != 0)
                          {
                              Canhbao cpy = c.Copy();
                              cpy.NotifyDisplayText = string.Format(txt[1], count1);
                              lst.Items.Add(cpy);
                          }
                          break;

                       default:
                          // Other warnings use only count0, with the whole notify text as the
                          // template, and continue moves on to the next result row.
                          if (count0 == 0) continue;
                          c.NotifyDisplayText = string.Format(c[StartupBase.IsVie ? "notify_text" : "notify_text2"], count0);
                          lst.Items.Add(c);
                          break;
                    }
                }
          }
          catch (Exception)
          {}
            // An exception anywhere above still returns the entries already collected.
            return lst;
        }

        public static NotifyList LoadNhacviec(DataTable tbl)
        {
            NotifyHelper.CheckPermission("NV", tbl);

            int year = DateTime.Now.Year;
            int month = DateTime.Now.Month;
            
            NotifyList lst = new NotifyList("NV");

            try
            {
                foreach (DataRow r in tbl.Rows)
                {
                    Nhacviec nv = new Nhacviec(r);

                    if (!nv.IsNotify) continue;

                    lst.Items.Add(nv);
                }
            }
            catch(Exception ex)
            {
                // A failure shows its message, and the items collected before it are still
                // returned.
                MessageBox.Show(ex.Message);
            }

            return lst;
        }

        private static NotifyList LoadChungtu(DataTable tbl)
        {
            NotifyHelper.CheckPermission("CT", tbl);

            NotifyList lst = new NotifyList("CT");

            foreach (DataRow r in tbl.Rows)
            {
                Chungtu ct = new Chungtu(r);

                if (!ct.IsNotify) continue;

                lst.Items.Add(ct);
            }

            return lst;
        }

        private static NotifyList LoadNhacDK(DataTable tbl)
        {
            NotifyHelper.CheckPermission("DK", tbl);

            NotifyList lst = new NotifyList("DK");

            foreach (DataRow r in tbl.Rows)
            {
                Nhacdinhky nv = new Nhacdinhky(r);

                if (!nv.IsNotify) continue;

                lst.Items.Add(nv);
            }

            return lst;
        }
        #endregion

    }
}

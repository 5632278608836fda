/*
 * Runs a multiple-choice question session: a dialog collects filter choices, a stored procedure
 * loads encrypted questions, and the code decrypts them, shuffles each question's options and
 * steps the user through them one dialog at a time. Static fields carry state between these steps:
 * loccontext holds the single filter row, dsSmtrnghiem holds the loaded questions, and M_User_name
 * identifies the user in every query. Run must come first, because it sets the user name and,
 * through show, creates the filter table and form that CallReport and DeleteOldRow later read.
 * Answered questions are written to an XML file next to the program. UploadTable saves one
 * answered row to the database by deleting the user's earlier result for that question and
 * bulk-copying the new one.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.Linq;
using DalnoLio;
using LorlaNor.SM.FormBrowseDynamic;
using LorlaNor;
using System.Windows.Controls;
using System.Windows;
using System.Data.SqlClient;
using System.Xml.Linq;
using System.IO;
using System.Security.Cryptography;
using SmErrorLib;

namespace Smtrnghiem
{
    /// <summary>
    /// Entry point started by the host through the StartupBase Run override. Every member is
    /// static, so all calls share one session's filter, question set and forms.
    /// </summary>
    public class StartUp : StartupBase
    {
        // Dataset SmReport
        public static DataSet dsSmtrnghiem = new DataSet();
        /// <summary>
        /// Menu command row for Menu_Id, read in show to choose the window title.
        /// </summary>
        public static DataRow CommandInfo;
        /// <summary>
        /// Filter dialog created in show. CallReport reads and sets its iscloseWindow flag and may
        /// show it again, so show must run before CallReport.
        /// </summary>
        public static FrmFilter _Form;
        /// <summary>
        /// A single question dialog reused for every question in a session. CallReport resets its
        /// state fields before each ShowDialog.
        /// </summary>
        public static frmCheck _Formcheck;
        public static frmKq frmkq;
        public static string Title = "";
        /// <summary>
        /// One-row table of filter codes and names bound to the filter dialog. DeleteOldRow reads
        /// its first row to narrow the rows it deletes.
        /// </summary>
        private static DataTable loccontext;
        private static LorlaNor.SM.FormBrowseDynamic.FormBrowseDynamic oBrowse = new LorlaNor.SM.FormBrowseDynamic.FormBrowseDynamic();
        /// <summary>
        /// Shared command reused by every CallReport call. Its parameters are cleared each time, so
        /// values from an earlier call are not carried over.
        /// </summary>
        private static SqlCommand cmd = new SqlCommand();
        public static string M_User_name = string.Empty;

        /// <summary>
        /// Sets the window title from the command row and opens the filter dialog on a new blank
        /// filter row. It returns before anything is created when no command row is found, and
        /// loccontext and _Form then stay unset.
        /// </summary>
        private void show()
        {
            CommandInfo = LorlaNor.SysFunc.GetCommandInfo(SysObj, Menu_Id);
            if (CommandInfo == null || CommandInfo.ItemArray.Length == 0) return;
            // Uses the bar column when M_LAN is "V" and bar2 for any other language.
            Title = LorlaNor.SysFunc.Cat_Dau(M_LAN.Equals("V") ? CommandInfo["bar"].ToString() : CommandInfo["bar2"].ToString());
            loccontext = new DataTable("Filter");
            loccontext.Columns.Add("ma_phan_he", typeof(String));
            loccontext.Columns.Add("ten_phan_he", typeof(String));
            loccontext.Columns.Add("ten_phan_he2", typeof(String));
            loccontext.Columns.Add("ma_nh_nvu", typeof(String));
            loccontext.Columns.Add("ten_nh_nvu", typeof(String));
            loccontext.Columns.Add("ten_nh_nvu2", typeof(String));
            loccontext.Columns.Add("ma_chuc_nang", typeof(String));
            loccontext.Columns.Add("ten_chuc_nang", typeof(String));
            loccontext.Columns.Add("ten_chuc_nang2", typeof(String));
            loccontext.Columns.Add("ma_menu", typeof(String));
            loccontext.Columns.Add("ten_menu", typeof(String));
            loccontext.Columns.Add("ten_menu2", typeof(String));
            loccontext.Columns.Add("ma_bac", typeof(String));
            loccontext.Columns.Add("ten_bac", typeof(String));
            loccontext.Columns.Add("ten_bac2", typeof(String));
            loccontext.Columns.Add("status", typeof(Int32));
            // Adds the one row every later reader expects at index 0, with all codes empty and
            // status 0. An empty code means that filter is not applied in DeleteOldRow.
            loccontext.Rows.Add("", "", "", "", "", "", "", "", "", "", "", "", "", "", "", 0);
            _Form = new FrmFilter();
            _Form.Title = Title;
            // The form binds directly to this table, so whatever the user enters in the dialog is
            // written into loccontext row 0.
            _Form.DataContext = loccontext;
            if (!_Form.ShowDialog().Value)
            {
            }
        }
        public override void Run()
        {
            Namespace = "Smtrnghiem";
            // Takes the first row of UserInfo, so a user table with no rows throws here before any
            // dialog opens.
            M_User_name = SysObj.UserInfo.Rows[0]["user_name"].ToString().Trim();
            show();
            // Outside the ZalnoVel host, the WPF application is shut down once the dialog closes.
            if (!System.Diagnostics.Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel"))
                System.Windows.Application.Current.Shutdown();
        }
        /// <summary>
        /// Replaces every Cauhoi element under the first Root element of trcnghiemloc.xml with one
        /// element per row of dt. Each element is numbered from 1 and holds one Thanhphan child per
        /// field, with attributes Name and Value, and Value1 and Value2 for the name columns.
        /// </summary>
        public static void UpdateXmlfile(DataTable dt)
        {
            string path = string.Empty;
            path = AppDomain.CurrentDomain.BaseDirectory;
            string pathfile = path + "trcnghiemloc.xml";
            // When the file is not in the application folder, SysObj.SynchroFile is asked to
            // supply it before loading, so a missing file is not created from scratch here.
            if (!File.Exists(pathfile))
                SysObj.SynchroFile(".", "trcnghiemloc.xml");
            XDocument Doc = XDocument.Load(pathfile);
            // get the first element
            XElement element = Doc.Descendants("Root")
                                .FirstOrDefault();

            // Delete all existing question elements
            XElement[] eledelete = element.Descendants("Cauhoi").ToArray();
            // The elements are copied to an array first, because removing nodes while enumerating
            // Descendants directly would change the sequence being read.
            foreach (XElement ele in eledelete)
            {
                ele.Remove();
            }

            // Running counter used as the Name attribute, so questions are numbered 1, 2, 3 in row
            // order.
            int i = 0;
            foreach (System.Data.DataRow row in dt.Rows)
            {
                // Each answer entry (da1_goc to da4_goc, da1 to da4 and tl1 to tl4) is blanked
                // when its matching option text is empty. For example, an empty pa3 writes Value
                // "" for da3 and tl3 whatever those columns hold.
                XElement ne22 = new XElement("Cauhoi",
                                            new XAttribute("Name", ++i),
                                            new XElement("Thanhphan", new XAttribute("Name", "ma_phan_he"),
                                                                   new XAttribute("Value", row["ma_phan_he"].ToString().Trim()),
                                                                   new XAttribute("Value1", row["ten_phan_he"].ToString().Trim()),
                                                                   new XAttribute("Value2", row["ten_phan_he2"].ToString().Trim())),
                                           new XElement("Thanhphan", new XAttribute("Name", "ma_nh_nvu"),
                                                                  new XAttribute("Value", row["ma_nh_nvu"].ToString().Trim()),
                                                                  new XAttribute("Value1", row["ten_nh_nvu"].ToString().Trim()),
                                                                  new XAttribute("Value2", row["ten_nh_nvu2"].ToString().Trim())),
                                           new XElement("Thanhphan", new XAttribute("Name", "ma_chuc_nang"),
                                                                  new XAttribute("Value", row["ma_chuc_nang"].ToString().Trim()),
                                                                  new XAttribute("Value1", row["ten_chuc_nang"].ToString().Trim()),
                                                                  new XAttribute("Value2", row["ten_chuc_nang2"].ToString().Trim())),
                                            new XElement("Thanhphan", new XAttribute("Name", "ma_menu"),
                                                                    new XAttribute("stt_menu", row["stt_menu"].ToString().Trim()),
                                                                  new XAttribute("Value", row["ma_menu"].ToString().Trim()),
                                                                  new XAttribute("Value1", row["ten_menu"].ToString().Trim()),
                                                                  new XAttribute("Value2", row["ten_menu2"].ToString().Trim())),
                                             new XElement("Thanhphan", new XAttribute("Name", "sl_pa"),
                                                                 new XAttribute("Value", row["sl_pa"].ToString().Trim())),
                                             new XElement("Thanhphan", new XAttribute("Name", "pa1_goc"),
                                                                 new XAttribute("Value", row["pa1_goc"].ToString().Trim())),
                                             new XElement("Thanhphan", new XAttribute("Name", "pa2_goc"),
                                                                 new XAttribute("Value", row["pa2_goc"].ToString().Trim())),
                                             new XElement("Thanhphan", new XAttribute("Name", "pa3_goc"),
                                                                 new XAttribute("Value", row["pa3_goc"].ToString().Trim())),
                                             new XElement("Thanhphan", new XAttribute("Name", "pa4_goc"),
                                                                 new XAttribute("Value", row["pa4_goc"].ToString().Trim())),
                                             new XElement("Thanhphan", new XAttribute("Name", "da1_goc"),
                                                                 new XAttribute("Value", string.IsNullOrEmpty(row["pa1_goc"].ToString().Trim()) 
                                                                                                                 ? "" : row["da1_goc"].ToString().Trim())),
                                             new XElement("Thanhphan", new XAttribute("Name", "da2_goc"),
                                                                 new XAttribute("Value", string.IsNullOrEmpty(row["pa2_goc"].ToString().Trim()) 
                                                                                                                 ? "" : row["da2_goc"].ToString().Trim())),
                                             new XElement("Thanhphan", new XAttribute("Name", "da3_goc"),
                                                                 new XAttribute("Value", string.IsNullOrEmpty(row["pa3_goc"].ToString().Trim()) 
                                                                                                                 ? "" : row["da3_goc"].ToString().Trim())),
                                             new XElement("Thanhphan", new XAttribute("Name", "da4_goc"),
                                                                 new XAttribute("Value", string.IsNullOrEmpty(row["pa4_goc"].ToString().Trim()) 
                                                                                                                 ? "" : row["da4_goc"].ToString().Trim())),
                                                


                                            new XElement("Thanhphan", new XAttribute("Name", "pa1"),
                                                                 new XAttribute("Value", row["pa1"].ToString().Trim())),
                                             new XElement("Thanhphan", new XAttribute("Name", "pa2"),
                                                                 new XAttribute("Value", row["pa2"].ToString().Trim())),
                                             new XElement("Thanhphan", new XAttribute("Name", "pa3"),
                                                                 new XAttribute("Value", row["pa3"].ToString().Trim())),
                                             new XElement("Thanhphan", new XAttribute("Name", "pa4"),
                                                                 new XAttribute("Value", row["pa4"].ToString().Trim())),
                                             new XElement("Thanhphan", new XAttribute("Name", "da1"),
                                                                 new XAttribute("Value", string.IsNullOrEmpty(row["pa1"].ToString().Trim())
                                                                                                                 ? "" : row["da1"].ToString().Trim())),
                                             new XElement("Thanhphan", new XAttribute("Name", "da2"),
                                                                 new XAttribute("Value", string.IsNullOrEmpty(row["pa2"].ToString().Trim())
                                                                                                                 ? "" : row["da2"].ToString().Trim())),
                                             new XElement("Thanhphan", new XAttribute("Name", "da3"),
                                                                 new XAttribute("Value", string.IsNullOrEmpty(row["pa3"].ToString().Trim())
                                                                                                                 ? "" : row["da3"].ToString().Trim())),
                                             new XElement("Thanhphan", new XAttribute("Name", "da4"),
                                                                 new XAttribute("Value", string.IsNullOrEmpty(row["pa4"].ToString().Trim())
                                                                                                                 ? "" : row["da4"].ToString().Trim())),
                                             new XElement("Thanhphan", new XAttribute("Name", "tl1"),
                                                                 new XAttribute("Value", string.IsNullOrEmpty(row["pa1"].ToString().Trim())
                                                                                                                 ? "" : row["tl1"].ToString().Trim())),
                                             new XElement("Thanhphan", new XAttribute("Name", "tl2"),
                                                                 new XAttribute("Value", string.IsNullOrEmpty(row["pa2"].ToString().Trim())
                                                                                                                 ? "" : row["tl2"].ToString().Trim())),
                                             new XElement("Thanhphan", new XAttribute("Name", "tl3"),
                                                                 new XAttribute("Value", string.IsNullOrEmpty(row["pa3"].ToString().Trim())
                                                                                                                 ? "" : row["tl3"].ToString().Trim())),
                                              new XElement("Thanhphan", new XAttribute("Name", "tl4"),
                                                                 new XAttribute("Value", string.IsNullOrEmpty(row["pa4"].ToString().Trim())
                                                                                                                 ? "" : row["tl4"].ToString().Trim())),






                                              new XElement("Thanhphan", new XAttribute("Name", "ket_qua"),
                                                                 new XAttribute("Value", row["ket_qua"].ToString().Trim())),
                                            new XElement("Thanhphan", new XAttribute("Name", "ngay1"),
                                                                 new XAttribute("Value", row["ngay1"].ToString().Trim())),
                                             new XElement("Thanhphan", new XAttribute("Name", "gio1"),
                                                                 new XAttribute("Value", row["gio1"].ToString().Trim())),
                                            new XElement("Thanhphan", new XAttribute("Name", "ngay2"),
                                                                 new XAttribute("Value", row["ngay2"].ToString().Trim())),
                                             new XElement("Thanhphan", new XAttribute("Name", "gio2"),
                                                                 new XAttribute("Value", row["gio2"].ToString().Trim())),
                                             new XElement("Thanhphan", new XAttribute("Name", "thoi_gian"),
                                                                 new XAttribute("Value", row["thoi_gian"].ToString().Trim())));
                // The new question is appended after the removals, so the file ends up holding
                // only the rows of dt.
                element.Add(ne22);
                // The document is saved after each question is appended. With zero rows in dt
                // nothing is saved, and the file on disk keeps its earlier questions.
                Doc.Save(pathfile);

            }



        }
        /// <summary>
        /// Builds a one-row table named TableInfo whose three columns take their values from
        /// defaults: the base-class M_MA_NT0 and the two dates passed in.
        /// </summary>
        public static DataTable CreateTableInfo(object tu_ngay, object den_ngay)
        {
            DataTable dt = new DataTable();
            dt.TableName = "TableInfo";
            DataColumn dc = new DataColumn("M_MA_NT0", typeof(String));
            dc.DefaultValue = M_MA_NT0;
            dt.Columns.Add(dc);
            dc = new DataColumn("ngay_ct1", typeof(DateTime));
            dc.DefaultValue = tu_ngay;
            dt.Columns.Add(dc);
            dc = new DataColumn("ngay_ct2", typeof(DateTime));
            dc.DefaultValue = den_ngay;
            dt.Columns.Add(dc);
            // NewRow fills each column with its DefaultValue, which is how the single row gets the
            // three values without setting them one by one.
            DataRow row = dt.NewRow();
            dt.Rows.Add(row);
            return dt;
        }
        /// <summary>
        /// Orders the four option descriptors so that lower weights come first and options of equal
        /// weight end up in random order. Each descriptor is "option;answer;weightColumn", and the
        /// third part names the row column that holds the weight.
        /// </summary>
        private static List<string> RandomQs(List<string> lst, DataRow row)
        {
            Random rnd = new Random();
            var pa = lst.OrderBy(item =>
            {
                int wei = int.Parse(row[item.Split(';')[2]].ToString());
                // The sort key is weight times 1000 plus a random 0 to 999, so weight always
                // decides and the random part only breaks ties. Example: weights 0,1,0,0 with
                // random parts 417,52,903,12 give keys 417,1052,903,12, so the order is option 4,
                // option 1, option 3, option 2.
                return wei * 1000 + rnd.Next() % 1000;
            });

            // ToList runs the lazy OrderBy once. The keys are computed at this point, so the
            // random tie-breaks are fixed from here on.
            List<string> answer = (from items in pa select items).ToList();
            return answer;
        }
        /// <summary>
        /// Copies the four shuffled source options and answers into the display slots pa1/da1 to
        /// pa4/da4 in order, and records the order in the sort column. Both lists must have at
        /// least four entries in "column;column" form.
        /// </summary>
        private static void Hoandoi(DataRow row, List<string> source, List<string> des)
        {
            string arrange = "";
            string[] a = source[0].Split(';');
            string[] b = des[0].Split(';');
            row[b[0]] = row[a[0]];
            row[b[1]] = row[a[1]];
            // Keeps the part of the source option column before its first underscore, prefixed
            // with x. For example, "pa3_goc" becomes "xpa3". Display slot 1 therefore maps to the
            // original option 3.
            arrange += "x" + a[0].Split('_')[0];

            a = source[1].Split(';');
            b = des[1].Split(';');
            row[b[0]] = row[a[0]];
            row[b[1]] = row[a[1]];
            arrange += ";x" + a[0].Split('_')[0];

            a = source[2].Split(';');
            b = des[2].Split(';');
            row[b[0]] = row[a[0]];
            row[b[1]] = row[a[1]];
            arrange += ";x" + a[0].Split('_')[0];

            a = source[3].Split(';');
            b = des[3].Split(';');
            row[b[0]] = row[a[0]];
            row[b[1]] = row[a[1]];
            arrange += ";x" + a[0].Split('_')[0];
            // The result reads like "xpa4;xpa1;xpa3;xpa2". ArrangeDate later uses these as column
            // names, so the table must have columns with those names.
            row["sort"] = arrange;
            row.AcceptChanges();

        }
        /// <summary>
        /// Shuffles the options of every question in place and returns the same table instance, so
        /// callers holding dsSmtrnghiem.Tables[0] see the changes.
        /// </summary>
        private static DataTable RandomData(DataTable dt)
        {
            int soCauHoi = dt.Rows.Count;
            foreach (DataRow row in dt.Rows)
            {
                // The weight columns are those set in CallReport from the marker text in each
                // decrypted option, so marked options are sorted after the unmarked ones.
                List<string> lstanswer = RandomQs(new List<string>() { "pa1_goc;da1_goc;weight1", "pa2_goc;da2_goc;weight2", "pa3_goc;da3_goc;weight3", "pa4_goc;da4_goc;weight4" }, row);
                Hoandoi(row, lstanswer, new List<string>() { "pa1;da1", "pa2;da2", "pa3;da3", "pa4;da4" });
            }
            dt.AcceptChanges();
            return dt;
        }
        /// <summary>
        /// Loads the questions, shows how many there are, then either returns to the filter dialog
        /// or runs the question loop and writes the answered questions to the XML file. Any
        /// exception, such as a failed decryption or a ket_qua value that is not an integer, is
        /// logged and ends the whole call.
        /// </summary>
        public static void CallReport(string advance, int isfull)
        {
            try
            {
                // EXEC with a variable runs the procedure whose name is held in @store, so the
                // procedure name is passed as a parameter here.
                cmd.CommandText = "EXEC @store @Advance,@user_name, @IsFull";
                cmd.Parameters.Clear();
                cmd.Parameters.Add("@store", SqlDbType.VarChar).Value = "GetCauHoi";
                cmd.Parameters.Add("@user_name", SqlDbType.NVarChar).Value = M_User_name;
                cmd.Parameters.Add("@Advance", SqlDbType.VarChar).Value = advance;
                cmd.Parameters.Add("@IsFull", SqlDbType.Int).Value = isfull;
                dsSmtrnghiem = Sql.ExcuteReader(cmd);
                // The plain-text columns are added empty next to the encrypted k-prefixed columns.
                // DecryptData fills them, and it needs them to exist.
                dsSmtrnghiem.Tables[0].Columns.Add(new DataColumn("ten_cau_hoi", typeof(String)));
                dsSmtrnghiem.Tables[0].Columns.Add(new DataColumn("ten_cau_hoi2", typeof(String)));
                dsSmtrnghiem.Tables[0].Columns.Add(new DataColumn("pa1", typeof(String)));
                dsSmtrnghiem.Tables[0].Columns.Add(new DataColumn("pa2", typeof(String)));
                dsSmtrnghiem.Tables[0].Columns.Add(new DataColumn("pa3", typeof(String)));
                dsSmtrnghiem.Tables[0].Columns.Add(new DataColumn("pa4", typeof(String)));
                dsSmtrnghiem.Tables[0].Columns.Add(new DataColumn("pa1_goc", typeof(String)));
                dsSmtrnghiem.Tables[0].Columns.Add(new DataColumn("pa2_goc", typeof(String)));
                dsSmtrnghiem.Tables[0].Columns.Add(new DataColumn("pa3_goc", typeof(String)));
                dsSmtrnghiem.Tables[0].Columns.Add(new DataColumn("pa4_goc", typeof(String)));
                DecryptData(dsSmtrnghiem.Tables[0]);

                foreach (DataRow row1 in dsSmtrnghiem.Tables[0].Rows)
                {
                    // Each weight is true only when the decrypted option contains the literal
                    // marker text. RandomQs reads these weights back as integers.
                    row1["weight1"] = row1["pa1"].ToString().Trim().Contains("đáp án");
                    row1["weight2"] = row1["pa2"].ToString().Trim().Contains("đáp án");
                    row1["weight3"] = row1["pa3"].ToString().Trim().Contains("đáp án");
                    row1["weight4"] = row1["pa4"].ToString().Trim().Contains("đáp án");
                    // Counts the options whose trimmed text is non-empty, so the value ranges from
                    // 0 to 4. Example: pa1 "A", pa2 "B", pa3 "" and pa4 "  " give 2.
                    row1["sl_pa"] = (string.IsNullOrEmpty(row1["pa1"].ToString().Trim()) ? 0 : 1)
                                    + (string.IsNullOrEmpty(row1["pa2"].ToString().Trim()) ? 0 : 1)
                                    + (string.IsNullOrEmpty(row1["pa3"].ToString().Trim()) ? 0 : 1)
                                    + (string.IsNullOrEmpty(row1["pa4"].ToString().Trim()) ? 0 : 1);
                }

                if (dsSmtrnghiem != null && dsSmtrnghiem.Tables.Count > 0)
                {
                    // Renamed so that the table, and bindings that use its name, see it as
                    // tbtrcnghiem.
                    dsSmtrnghiem.Tables[0].TableName = "tbtrcnghiem";
                    LocRport frmdslayca = new LocRport();
                    frmdslayca.tbl_thong_bao.Text = "Có tất cả " + dsSmtrnghiem.Tables[0].Rows.Count.ToString() + " câu hỏi.";
                    frmdslayca.slcauhoi = dsSmtrnghiem.Tables[0].Rows.Count;
                    frmdslayca.ShowDialog();
                    // When the count dialog reports isquayra, no questions are asked, and the
                    // filter dialog is shown again unless it was already marked closed.
                    if (frmdslayca.isquayra)
                    {
                        if (!_Form.iscloseWindow)
                            _Form.ShowDialog();
                    }
                    else
                    {
                        // Options are shuffled once, before the first question is shown, so each
                        // question keeps the same order for the whole session.
                        RandomData(dsSmtrnghiem.Tables[0]);
                        int MAX1 = dsSmtrnghiem.Tables[0].Rows.Count;
                        int i = 0;
                        bool isstop = false;
                        // One start time for the whole session is handed to every question dialog,
                        // while time is reset before each question.
                        DateTime BeginCheckTime = DateTime.Now;
                        // Starting summary texts. The dialog returns an updated array each time,
                        // and that array is passed into the next question, so the summary builds
                        // up across questions.
                        string[] Oldinfor = new string[] { "Kết quả: ", "Thời gian thực hiện từ ", "- Kết quả trả lời các câu hỏi từ đầu: Tổng số câu: ", "- Tổng thời gian: " };
                        _Formcheck = new frmCheck();
                        for (; i < MAX1; i++)
                        {
                            // Reads through DefaultView, which has no sort or filter set here, so
                            // index i is the i-th row in table order.
                            DataRowView rowView1 = dsSmtrnghiem.Tables[0].DefaultView[i];
                            _Formcheck.stt = i + 1;
                            _Formcheck.isstop = isstop;
                            _Formcheck.BeginCheckTime = BeginCheckTime;
                            _Formcheck.Oldinfor = Oldinfor;
                            _Formcheck.time = DateTime.Now;
                            _Formcheck.isketthuc = false;
                            _Formcheck.isButton = false;
                            _Formcheck.isKhoaChon = false;
                            _Formcheck.DataContext = rowView1;
                            _Formcheck.ShowDialog();
                            Oldinfor = _Formcheck.Oldinfor;
                            // When the dialog reports the session ended, the filter dialog is
                            // flagged closed and the loop stops early, so i stays below MAX1.
                            if (_Formcheck.isketthuc)
                            {
                                _Form.iscloseWindow = true;
                                break;
                            }
                        }
                        // The condition keeps rows whose ket_qua is 0, 1 or 2. For example, 3 is
                        // dropped, and text that is not a number throws and goes to the catch.
                        var arrsWell = from x in dsSmtrnghiem.Tables[0].AsEnumerable()
                                       where !(int.Parse(x["ket_qua"].ToString()) != 0 && int.Parse(x["ket_qua"].ToString()) != 1) || int.Parse(x["ket_qua"].ToString()) == 2
                                       select x;

                        if (arrsWell.Count() != 0)
                        {
                            DataTable results2 = arrsWell.CopyToDataTable();
                            // The file is written only when the user ended the session or every
                            // question was shown (i equals MAX1 after a full loop).
                            if (_Formcheck.isketthuc || i == MAX1)
                            {
                                var arrsWell1 = from x in dsSmtrnghiem.Tables[0].AsEnumerable()
                                                where !(int.Parse(x["ket_qua"].ToString()) != 0 && int.Parse(x["ket_qua"].ToString()) != 1) || int.Parse(x["ket_qua"].ToString()) == 2
                                                select x;
                                UpdateXmlfile(arrsWell1.CopyToDataTable());
                            }
                        }

                    }


                }
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }
        /// <summary>
        /// For each row, moves the four tl values into the columns named by the sort string. With
        /// sort "xpa4;xpa1;xpa3;xpa2", tl1 goes to xpa4 and tl2 goes to xpa1, which maps the
        /// answers back to the original option positions.
        /// </summary>
        private static void ArrangeDate(DataTable dt)
        {

            foreach (System.Data.DataRow row in dt.Rows)
            {
                // Needs a sort value with at least four parts. Rows not passed through Hoandoi
                // have no such value and fail here.
                var a = row["sort"].ToString().Split(';');
                row[a[0]] = row["tl1"];
                row[a[1]] = row["tl2"];
                row[a[2]] = row["tl3"];
                row[a[3]] = row["tl4"];
            }
            dt.AcceptChanges();
        }
        /// <summary>
        /// Saves one answered question to tableName. A ket_qua of 3 skips the save entirely, and
        /// the method returns true whether or not the bulk copy succeeds, because errors are only
        /// logged.
        /// </summary>
        public static Boolean UploadTable(string tableName, DataRowView row)
        {
            System.Data.DataTable dtupload = null;
            if (int.Parse(row["ket_qua"].ToString()) != 3)
            {
                // Cloning copies the schema of the loaded question table without its rows, so the
                // copied ItemArray lines up column for column.
                dtupload = dsSmtrnghiem.Tables[0].Clone();
                DataRow aa = dtupload.NewRow();
                aa.ItemArray = row.Row.ItemArray;
                dtupload.Rows.Add(aa);
                ArrangeDate(dtupload);
            }
            if (dtupload == null)
                return true;

            // The delete always targets the ketqua table, whatever tableName is, and matches the
            // question code and the current user.
            DeleteOldRow("ketqua", dtupload.Rows[0]["ma_cau_hoi"].ToString().Trim(), M_User_name);
            // The WHERE 1 = 0 query returns no rows and serves only to fetch the target table's
            // column names and types.
            DataSet tbls = Sql.ExcuteReader(string.Format("SELECT * FROM {0} WHERE 1 = 0", tableName));
            DataTable tblupload = tbls.Tables[0];

            DataTable tbldata = dtupload;

            // Must run before Merge, so that columns which are DateTime in the target already hold
            // DateTime values when the rows are merged in.
            ConvertData(tblupload, tbldata);

            // Tiến hành nhập liệu
            tblupload.Merge(tbldata, false, MissingSchemaAction.Ignore);
            string mergeoption;
            try
            {
                // Builds a mapping such as "ma_cau_hoi=ma_cau_hoi;ket_qua=ket_qua", pairing every
                // target column with the column of the same name.
                mergeoption = string.Join(";", tblupload.Columns.Cast<DataColumn>().Select(x => string.Format("{0}={0}", x.ColumnName)).ToArray());
                Sql.ExcuteBulkCopy(tableName, tblupload, mergeoption);
            }
            catch (Exception x)
            {
                ErrorLog.CatchMessage(x);
            }

            return true;

        }

        /// <summary>
        /// Deletes the user's stored result for one question. The DELETE is narrowed further by
        /// each filter code that is filled in on the filter row, which requires show to have
        /// created loccontext first.
        /// </summary>
        public static void DeleteOldRow(string tableName, string ma_cau_hoi, string ma_nsd)
        {
            DataTable _baocaonoidung = loccontext;

            string _insert = "DELETE FROM {0} WHERE ";
            string _where = "";
            // Each non-empty code adds a condition on the question catalogue alias a, and empty
            // codes are left out.
            if (!string.IsNullOrEmpty(loccontext.Rows[0]["ma_phan_he"].ToString().Trim()))
                _where += " AND  a.ma_phan_he = @ma_phan_he";
            if (!string.IsNullOrEmpty(loccontext.Rows[0]["ma_nh_nvu"].ToString().Trim()))
                _where += " AND  a.ma_nh_nvu = @ma_nh_nvu";
            if (!string.IsNullOrEmpty(loccontext.Rows[0]["ma_chuc_nang"].ToString().Trim()))
                _where += " AND  a.ma_chuc_nang = @ma_chuc_nang";
            if (!string.IsNullOrEmpty(loccontext.Rows[0]["ma_menu"].ToString().Trim()))
                _where += " AND  a.ma_menu = @ma_menu";
            if (!string.IsNullOrEmpty(loccontext.Rows[0]["ma_bac"].ToString().Trim()))
                _where += " AND  a.ma_bac = @ma_bac";
            // The subquery names ketqua directly, so it matches the outer table only when
            // tableName is ketqua. Example: with only ma_menu filled, the text is "DELETE FROM
            // ketqua WHERE exists(... AND a.ma_menu = @ma_menu) AND ma_nsd = @ma_nsd AND
            // ma_cau_hoi = @ma_cau_hoi".
            if (!string.IsNullOrEmpty(_where))
                _where = " exists(select * from dmcauhoi a where ketqua.ma_cau_hoi = a.ma_cau_hoi " + _where + ") AND ";
            // The user and question conditions are always present. With no filter codes the
            // statement is just "DELETE FROM {0} WHERE ma_nsd = @ma_nsd AND ma_cau_hoi =
            // @ma_cau_hoi".
            _insert += _where + "ma_nsd = @ma_nsd AND ";
            _insert = _insert + "ma_cau_hoi = @ma_cau_hoi";
            // Opens a separate connection with a connect timeout of 10000 from
            // GetConnectionString, rather than going through the shared Sql helper.
            SqlConnection myConnection = new SqlConnection(GetConnectionString(10000));
            myConnection.Open();
            SqlCommand myCommand = new SqlCommand();
            myCommand.CommandText = String.Format(_insert, tableName);
            // All seven parameters are added even when the text does not use them. SQL Server
            // ignores parameters that are declared but unused.
            myCommand.Parameters.AddWithValue("@ma_phan_he", loccontext.Rows[0]["ma_phan_he"].ToString().Trim());
            myCommand.Parameters.AddWithValue("@ma_nh_nvu", loccontext.Rows[0]["ma_nh_nvu"].ToString().Trim());
            myCommand.Parameters.AddWithValue("@ma_chuc_nang", loccontext.Rows[0]["ma_chuc_nang"].ToString().Trim());
            myCommand.Parameters.AddWithValue("@ma_menu", loccontext.Rows[0]["ma_menu"].ToString().Trim());
            myCommand.Parameters.AddWithValue("@ma_bac", loccontext.Rows[0]["ma_bac"].ToString().Trim());
            myCommand.Parameters.AddWithValue("@ma_nsd", (object)ma_nsd ?? DBNull.Value);
            myCommand.Parameters.AddWithValue("@ma_cau_hoi", (object)ma_cau_hoi ?? DBNull.Value);
            myCommand.Connection = myConnection;
            myCommand.ExecuteNonQuery();
            myConnection.Close();
        }
        /// <summary>
        /// Returns the host connection string with a connect timeout added, and returns an empty
        /// string if reading it throws.
        /// </summary>
        public static string GetConnectionString(int _time)
        {
            string _connectstring = "";
            DataSet soe_menu = new DataSet();
            try
            {
                _connectstring = SysObj.M_ConnectString;
                // The check ignores case, so any existing "Timeout" setting is kept. Otherwise,
                // for example, "Server=s;Database=d" becomes "Server=s;Database=d;Connect Timeout
                // = 10000".
                if (!_connectstring.ToUpper().Contains("TIMEOUT"))
                    _connectstring += ";Connect Timeout = " + _time;

            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
                return "";
            }
            return _connectstring;
        }
        /// <summary>
        /// Converts the data columns that are DateTime in the target but a different type in the
        /// data, parsing each value as an eight-digit yyyyMMdd string.
        /// </summary>
        private static void ConvertData(System.Data.DataTable tblupload, System.Data.DataTable tbldata)
        {
            DataColumn[] ucolumns = tblupload.Columns.Cast<DataColumn>().ToArray();
            DataColumn[] columns = tbldata.Columns.Cast<DataColumn>().ToArray();
            // A column is picked only when the target has a column of the same name, the types
            // differ, and the target type is DateTime. All other mismatches are left for Merge.
            DataColumn[] change_list = columns.Where(a =>
            {
                DataColumn match = ucolumns.FirstOrDefault(b => a.ColumnName == b.ColumnName);
                if (match == null)
                    return false;
                if (match.DataType == a.DataType)
                    return false;
                if (match.DataType == typeof(DateTime))
                    return true;
                return false;
            }).ToArray();
            if (change_list.Length == 0)
                return;
            
            System.Globalization.CultureInfo ci = System.Globalization.CultureInfo.InvariantCulture;
            DataColumn[] upcolumns = ucolumns.Where(a => change_list.Any(b => a.ColumnName == b.ColumnName)).ToArray();
            foreach (DataColumn column in upcolumns)
            {
                string change_column = string.Format("{0}_changetype", column.ColumnName.Trim());
                // A temporary DateTime column is filled next to the original, because a column's
                // type cannot be changed once it holds rows.
                tbldata.Columns.Add(change_column, column.DataType);
                foreach (DataRow row in tbldata.Rows)
                {
                    var value = row[column.ColumnName];
                    if (value == null || value == DBNull.Value)
                        continue;
                    else
                    {
                        DateTime dateValue;
                        // Parsing uses the invariant culture and the exact format. Text that does
                        // not match, such as text with separators, leaves the new cell as DBNull,
                        // and the value is dropped without an error.
                        if (DateTime.TryParseExact(value.ToString(), "yyyyMMdd", ci, System.Globalization.DateTimeStyles.None, out dateValue))
                            row[change_column] = dateValue;
                    }
                }
                // Replacing the original with the renamed temporary column moves it to the end of
                // the table. Merge matches columns by name, so the position does not matter there.
                tbldata.Columns.Remove(column.ColumnName);
                tbldata.Columns[change_column].ColumnName = column.ColumnName;
            }
        }
        /// <summary>
        /// Fills the plain-text question and option columns of each row by decrypting the
        /// k-prefixed binary columns, using para1 as the key and para2 as the IV. The plain-text
        /// columns must already exist.
        /// </summary>
        public static void DecryptData(DataTable dt)
        {
            foreach (DataRow row in dt.Rows)
            {
                // The two question-name columns are decrypted only when the result set has them,
                // but all eight option columns are required in every row.
                if (dt.Columns.Contains("kten_cau_hoi"))
                    row["ten_cau_hoi"] = DecryptStringFromBytes((Byte[])row["kten_cau_hoi"],
                                                                     (Byte[])row["para1"],
                                                                     (Byte[])row["para2"]);
                if (dt.Columns.Contains("kten_cau_hoi2"))
                    row["ten_cau_hoi2"] = DecryptStringFromBytes((Byte[])row["kten_cau_hoi2"],
                                                                     (Byte[])row["para1"],
                                                                     (Byte[])row["para2"]);
                // The cast fails for DBNull, and DecryptStringFromBytes throws for an empty array,
                // so one missing option stops the whole load at CallReport's catch.
                row["pa1"] = DecryptStringFromBytes((Byte[])row["kpa1"],
                                                                     (Byte[])row["para1"],
                                                                     (Byte[])row["para2"]);
                row["pa2"] = DecryptStringFromBytes((Byte[])row["kpa2"],
                                                                     (Byte[])row["para1"],
                                                                     (Byte[])row["para2"]);
                row["pa3"] = DecryptStringFromBytes((Byte[])row["kpa3"],
                                                                     (Byte[])row["para1"],
                                                                     (Byte[])row["para2"]);
                row["pa4"] = DecryptStringFromBytes((Byte[])row["kpa4"],
                                                                     (Byte[])row["para1"],
                                                                     (Byte[])row["para2"]);


                row["pa1_goc"] = DecryptStringFromBytes((Byte[])row["kpa1_goc"],
                                                                     (Byte[])row["para1"],
                                                                     (Byte[])row["para2"]);
                row["pa2_goc"] = DecryptStringFromBytes((Byte[])row["kpa2_goc"],
                                                                     (Byte[])row["para1"],
                                                                     (Byte[])row["para2"]);
                row["pa3_goc"] = DecryptStringFromBytes((Byte[])row["kpa3_goc"],
                                                                     (Byte[])row["para1"],
                                                                     (Byte[])row["para2"]);
                row["pa4_goc"] = DecryptStringFromBytes((Byte[])row["kpa4_goc"],
                                                                     (Byte[])row["para1"],
                                                                     (Byte[])row["para2"]);
            }
            // Marks the decrypted values as unchanged, so the table carries no pending edits into
            // the steps that follow.
            dt.AcceptChanges();
        }
        /// <summary>
        /// Decrypts one value with RijndaelManaged and the given key and IV, then returns the text
        /// trimmed. A null or empty input throws ArgumentNullException, and a wrong key or bad
        /// padding throws CryptographicException from the read.
        /// </summary>
        private static string DecryptStringFromBytes(Byte[] cipherText, Byte[] Key, Byte[] IV)
        {
            // Check arguments.
            if (cipherText == null || cipherText.Length == 0)
                throw new ArgumentNullException("cipherText");
            if (Key == null || Key.Length == 0)
                throw new ArgumentNullException("Key");
            if (IV == null || IV.Length == 0)
                throw new ArgumentNullException("IV");

            // Declare the string used to hold
            // the decrypted text.
            string plaintext = null;

            // Create an RijndaelManaged object
            // with the specified key and IV.
            using (RijndaelManaged rijAlg = new RijndaelManaged())
            {
                // Key and IV sizes must be ones Rijndael accepts, or the setters throw. The mode
                // and padding are left at the class defaults, CBC and PKCS7.
                rijAlg.Key = Key;
                rijAlg.IV = IV;

                // Create a decrytor to perform the stream transform.
                ICryptoTransform decryptor = rijAlg.CreateDecryptor(rijAlg.Key, rijAlg.IV);

                // Create the streams used for decryption.
                using (MemoryStream msDecrypt = new MemoryStream(cipherText))
                {
                    using (CryptoStream csDecrypt = new CryptoStream(msDecrypt, decryptor, CryptoStreamMode.Read))
                    {
                        // StreamReader decodes the plaintext bytes as UTF-8 by default, unless a
                        // byte-order mark at the start selects another encoding.
                        using (StreamReader srDecrypt = new StreamReader(csDecrypt))
                        {

                            // Read the decrypted bytes from the decrypting stream
                            // and place them in a string.
                            plaintext = srDecrypt.ReadToEnd();
                        }
                    }
                }

            }

            // Trimming removes leading and trailing whitespace, so the option text matches the
            // trimmed values compared elsewhere.
            return plaintext.Trim();

        }
    }
}

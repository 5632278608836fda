/*
 * Writes the rows of a DataTable to an XML file made of Sections, Cells or RowData lines, in one
 * of two layouts chosen by StartUp.M_VERSION_HTKK. Save first asks before overwriting an existing
 * file. It then builds every output line in memory as a list of strings and writes them all in one
 * UTF-8 write at the end. The non-"2" layout hand-builds one Cells element per data row, with row
 * numbers counted from 22 per distinct stt value. Version "2" copies 46 template lines from the
 * QL5XML table, adds one "###"-separated RowData line per row, and closes with footer cells whose
 * row numbers move with the row count.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security;
using System.Text;
using System.Windows;
using System.Data.SqlClient;
using JalroTra;

namespace SOCTQL5
{
    internal static class HTKK
    {
        /// <summary>
        /// Returns 0 for null, DBNull or text that prints as empty; otherwise uses Convert.ToInt32,
        /// which throws FormatException on non-numeric text. As the grouping key in Save, this puts
        /// blank and null stt values together in group 0.
        /// </summary>
        private static int ParseInt(object value)
        {
            if (value == null || value is DBNull || value.ToString() == "")
                return 0;
            return Convert.ToInt32(value);
        }

        /// <summary>
        /// SecurityElement.Escape turns &lt;, &gt;, &amp;, " and ' into entities, so a free-text
        /// value cannot end the double-quoted Value attribute or the RowData element early.
        /// </summary>
        private static string XmlEscape(string s)
        {
            return SecurityElement.Escape(s);
        }

        /// <summary>
        /// Only the exact string "0" becomes empty; " 0" or "0.00" pass through unchanged, so
        /// callers trim first. A null argument throws, because Equals is called on it.
        /// </summary>
        public static string ConvertToString0(string s)
        {
            if (s.Equals("0"))
            {
                return "";
            }
            return s;
        }

        /// <summary>
        /// Returns false if the user declines to overwrite or the file write fails, and true once
        /// the file is written. Exceptions before the write, from the version "2" query or from
        /// number parsing, are not caught here.
        /// </summary>
        public static bool Save(string fileName, DataTable data)
        {
            if (File.Exists(fileName))
            {
                // No is the default answer; choosing it returns before any output is built, so the
                // existing file is left untouched.
                if (
                    ExMessageBox.Show(2160, StartupBase.SysObj, string.Format("Tập tin [{0}] đã tồn tại, có ghi đè không?", fileName),
                                  "", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) ==
                    MessageBoxResult.No)
                {
                    return false;
                }
            }

            // The composite format pads day and month to two digits and year to four, whatever the
            // culture: day 5, month 3, year 987 gives "05/03/0987". The same text goes into both
            // layouts.
            string _fromdate = string.Format("{0:00}/{1:00}/{2:0000}", StartUp.FromDate.Day, StartUp.FromDate.Month, StartUp.FromDate.Year);
            string _todate = string.Format("{0:00}/{1:00}/{2:0000}", StartUp.ToDate.Day, StartUp.ToDate.Month, StartUp.ToDate.Year);
            List<string> xmlOut = new List<string>();
            // The value is trimmed before the comparison, so " 2 " selects the version "2" layout;
            // every other value, including "02", takes this branch.
            if (!StartUp.M_VERSION_HTKK.Trim().Equals("2"))
            {
                #region Create Report for old vs

                // Fixed prolog: an XML comment, a DOCTYPE naming a relative Schema.dtd path, and
                // the root Sections element with Version 130.
                xmlOut.Add("<!-- edited with XML Spy v4.1 U (http://www.xmlspy.com) by CMCSoft-->");
                xmlOut.Add("<!DOCTYPE Sections SYSTEM \"..\\..\\InterfaceTemplates\\Schema.dtd\">");
                xmlOut.Add("<Sections Version=\"130\">");

                // The first static section holds two empty cells on row 14 and the period start
                // and end dates in E_13 and F_13.
                xmlOut.Add("<Section Dynamic=\"0\" MaxRows=\"0\">");
                xmlOut.Add("<Cells>");
                xmlOut.Add("<Cell CellID=\"B_14\" CellID2=\"AA_14\" Encode=\"1\" Receive=\"1\" Value=\"\" StatusID=\"0001\"/>");
                xmlOut.Add("<Cell CellID=\"G_14\" CellID2=\"AA_14\" Encode=\"1\" Receive=\"1\" Value=\"\" StatusID=\"0001\"/>");
                xmlOut.Add("<Cell CellID=\"E_13\" CellID2=\"E_13\" Encode=\"1\" Receive=\"1\" Value=\"" + _fromdate + "\" StatusID=\"0001\"/>");
                xmlOut.Add("<Cell CellID=\"F_13\" CellID2=\"F_13\" Encode=\"1\" Receive=\"1\" Value=\"" + _todate + "\" StatusID=\"0001\"/>");
                xmlOut.Add("</Cells>");
                xmlOut.Add("</Section>");

                // Distinct stt values, as read by ParseInt, in first-seen order. Each one becomes one
                // row number in the dynamic section.
                var rowStt_in = data.AsEnumerable().GroupBy(ct => HTKK.ParseInt(ct["stt"])).Select(gbct => gbct.Key).ToList();

                // first is set to false after the very first C cell, so only that cell in the
                // whole output gets FirstCell="0" and every later one gets "1". reNo starts at 21
                // and is raised before each group, so the first group writes row 22.
                bool first = true;
                string reC = "";
                int reNo = 21;
                xmlOut.Add("<Section Dynamic=\"1\" MaxRows=\"0\">");
                for (int i = 0; i < rowStt_in.Count; i++)
                {
                    // Takes every row whose stt parses to the current key, in table order. The
                    // projection only names the columns it reads; if any of them is missing, the
                    // DataRow indexer throws.
                    var rows_in = (from tb in data.AsEnumerable()
                                   where (HTKK.ParseInt(tb["stt"]) == HTKK.ParseInt(rowStt_in[i]))
                                   select new
                                   {
                                       stt = tb["stt"],
                                       ma_loai = tb["ma_loai"],
                                       ten_loai = tb["ten_loai"],
                                       mau_hd = tb["mau_hd"],
                                       kh_hd = tb["kh_hd"],
                                       t_ton_dau = tb["t_ton_dau"],
                                       ton_dau1 = tb["ton_dau1"],
                                       ton_dau2 = tb["ton_dau2"],
                                       tu_so = tb["tu_so"],
                                       den_so = tb["den_so"],
                                       sd1 = tb["sd1"],
                                       sd2 = tb["sd2"],
                                       dorsarel = tb["dorsarel"],
                                       su_dung = tb["su_dung"],
                                       xoa = tb["xoa"],
                                       ct_xoa = tb["ct_xoa"],
                                       mat = tb["mat"],
                                       ct_mat = tb["ct_mat"],
                                       huy = tb["huy"],
                                       ct_huy = tb["ct_huy"],
                                       ton_cuoi1 = tb["ton_cuoi1"],
                                       ton_cuoi2 = tb["ton_cuoi2"],
                                       t_ton_cuoi = tb["t_ton_cuoi"]
                                   }
                           ).ToList();
                    // The number goes up once per stt group, not once per row, so rows sharing an
                    // stt write their Cells under the same number: stt values 1, 1, 2 give rows
                    // 22, 22 and 23.
                    reNo++;
                    for (int j = 0; j < rows_in.Count; j++)
                    {
                        // Each data row becomes one Cells element covering columns C to AC, with
                        // no O or W column.
                        xmlOut.Add("<Cells>");
                        reC = "<Cell CellID=\"C_" + reNo + "\" CellID2=\"D_" + reNo + "\"";
                        if (first)
                        {
                            reC = reC + " FirstCell=\"0\"";
                            first = false;
                        }
                        else
                        {
                            reC = reC + " FirstCell=\"1\"";
                        }
                        // ma_loai is the only value cell written with Encode="0"; its CellID2
                        // points at the D column of the same row.
                        reC = reC + " Encode=\"0\" Receive=\"1\" Value=\"" + XmlEscape(rows_in[j].ma_loai.ToString().Trim()) + "\" StatusID=\"0001\"/>";
                        xmlOut.Add(reC);
                        reC = "<Cell CellID=\"D_" + reNo + "\" CellID2=\"D_" + reNo + "\" Encode=\"1\" Receive=\"1\" Value=\"" + XmlEscape(rows_in[j].ten_loai.ToString().Trim()) + "\" StatusID=\"0001\"/>";
                        xmlOut.Add(reC);
                        reC = "<Cell CellID=\"E_" + reNo + "\" CellID2=\"E_" + reNo + "\" Encode=\"1\" Receive=\"1\" Value=\"" + XmlEscape(rows_in[j].mau_hd.ToString().Trim()) + "\" StatusID=\"0001\"/>";
                        xmlOut.Add(reC);
                        reC = "<Cell CellID=\"F_" + reNo + "\" CellID2=\"F_" + reNo + "\" Encode=\"1\" Receive=\"1\" Value=\"" + XmlEscape(rows_in[j].kh_hd.ToString().Trim()) + "\" StatusID=\"0001\"/>";
                        xmlOut.Add(reC);
                        // t_ton_dau goes through double.Parse with the current culture and is
                        // printed back with double's default formatting. Blank or non-numeric text
                        // throws FormatException out of Save.
                        reC = "<Cell CellID=\"G_" + reNo + "\" CellID2=\"G_" + reNo + "\" Encode=\"1\" Receive=\"1\" Value=\"" + double.Parse(rows_in[j].t_ton_dau.ToString().Trim()) + "\" StatusID=\"0001\"/>";
                        xmlOut.Add(reC);
                        // Columns H to N apply the same rule inline as ConvertToString0: a trimmed
                        // value of exactly "0" is written as empty. These numbers are not escaped.
                        reC = "<Cell CellID=\"H_" + reNo + "\" CellID2=\"H_" + reNo + "\" Encode=\"1\" Receive=\"1\" Value=\"" + (rows_in[j].ton_dau1.ToString().Trim().Equals("0") ? string.Empty : rows_in[j].ton_dau1.ToString().Trim()) + "\" StatusID=\"0001\"/>";
                        xmlOut.Add(reC);
                        reC = "<Cell CellID=\"I_" + reNo + "\" CellID2=\"I_" + reNo + "\" Encode=\"1\" Receive=\"1\" Value=\"" + (rows_in[j].ton_dau2.ToString().Trim().Equals("0") ? string.Empty : rows_in[j].ton_dau2.ToString().Trim()) + "\" StatusID=\"0001\"/>";
                        xmlOut.Add(reC);
                        reC = "<Cell CellID=\"J_" + reNo + "\" CellID2=\"J_" + reNo + "\" Encode=\"1\" Receive=\"1\" Value=\"" + (rows_in[j].tu_so.ToString().Trim().Equals("0") ? string.Empty : rows_in[j].tu_so.ToString().Trim()) + "\" StatusID=\"0001\"/>";
                        xmlOut.Add(reC);
                        reC = "<Cell CellID=\"K_" + reNo + "\" CellID2=\"K_" + reNo + "\" Encode=\"1\" Receive=\"1\" Value=\"" + ((rows_in[j].den_so.ToString().Trim().Equals("0"))?string.Empty : rows_in[j].den_so.ToString().Trim()) + "\" StatusID=\"0001\"/>";
                        xmlOut.Add(reC);
                        reC = "<Cell CellID=\"L_" + reNo + "\" CellID2=\"L_" + reNo + "\" Encode=\"1\" Receive=\"1\" Value=\"" + ((rows_in[j].sd1.ToString().Trim().Equals("0"))?string.Empty : rows_in[j].sd1.ToString().Trim())  + "\" StatusID=\"0001\"/>";
                        xmlOut.Add(reC);
                        reC = "<Cell CellID=\"M_" + reNo + "\" CellID2=\"M_" + reNo + "\" Encode=\"1\" Receive=\"1\" Value=\"" + ((rows_in[j].sd2.ToString().Trim().Equals("0"))?string.Empty : rows_in[j].sd2.ToString().Trim())  + "\" StatusID=\"0001\"/>";
                        xmlOut.Add(reC);
                        reC = "<Cell CellID=\"N_" + reNo + "\" CellID2=\"N_" + reNo + "\" Encode=\"1\" Receive=\"1\" Value=\"" + ((rows_in[j].dorsarel.ToString().Trim().Equals("0"))? string.Empty : rows_in[j].dorsarel.ToString().Trim())  + "\" StatusID=\"0001\"/>";
                        xmlOut.Add(reC);
                        // P, Q, S, U and Z are copied as trimmed text, so a zero stays "0" here.
                        reC = "<Cell CellID=\"P_" + reNo + "\" CellID2=\"P_" + reNo + "\" Encode=\"1\" Receive=\"1\" Value=\"" + rows_in[j].su_dung.ToString().Trim() + "\" StatusID=\"0001\"/>";
                        xmlOut.Add(reC);
                        reC = "<Cell CellID=\"Q_" + reNo + "\" CellID2=\"Q_" + reNo + "\" Encode=\"1\" Receive=\"1\" Value=\"" + rows_in[j].xoa.ToString().Trim() + "\" StatusID=\"0001\"/>";
                        xmlOut.Add(reC);
                        // Only ct_xoa has its commas changed to semicolons in this layout; ct_mat
                        // and ct_huy are escaped but keep their commas.
                        reC = "<Cell CellID=\"R_" + reNo + "\" CellID2=\"R_" + reNo + "\" Encode=\"1\" Receive=\"1\" Value=\"" + XmlEscape(rows_in[j].ct_xoa.ToString().Trim().Replace(",", ";")) + "\" StatusID=\"0001\"/>";
                        xmlOut.Add(reC);
                        reC = "<Cell CellID=\"S_" + reNo + "\" CellID2=\"S_" + reNo + "\" Encode=\"1\" Receive=\"1\" Value=\"" + rows_in[j].mat.ToString().Trim() + "\" StatusID=\"0001\"/>";
                        xmlOut.Add(reC);
                        reC = "<Cell CellID=\"T_" + reNo + "\" CellID2=\"T_" + reNo + "\" Encode=\"1\" Receive=\"1\" Value=\"" + XmlEscape(rows_in[j].ct_mat.ToString().Trim()) + "\" StatusID=\"0001\"/>";
                        xmlOut.Add(reC);
                        reC = "<Cell CellID=\"U_" + reNo + "\" CellID2=\"U_" + reNo + "\" Encode=\"1\" Receive=\"1\" Value=\"" + rows_in[j].huy.ToString().Trim() + "\" StatusID=\"0001\"/>";
                        xmlOut.Add(reC);
                        reC = "<Cell CellID=\"V_" + reNo + "\" CellID2=\"V_" + reNo + "\" Encode=\"1\" Receive=\"1\" Value=\"" + XmlEscape(rows_in[j].ct_huy.ToString().Trim()) + "\" StatusID=\"0001\"/>";
                        xmlOut.Add(reC);
                        reC = "<Cell CellID=\"X_" + reNo + "\" CellID2=\"X_" + reNo + "\" Encode=\"1\" Receive=\"1\" Value=\"" + (rows_in[j].ton_cuoi1.ToString().Trim().Equals("0") ? string.Empty : rows_in[j].ton_cuoi1.ToString().Trim()) + "\" StatusID=\"0001\"/>";
                        xmlOut.Add(reC);
                        reC = "<Cell CellID=\"Y_" + reNo + "\" CellID2=\"Y_" + reNo + "\" Encode=\"1\" Receive=\"1\" Value=\"" + (rows_in[j].ton_cuoi2.ToString().Trim().Equals("0")?string.Empty : rows_in[j].ton_cuoi2.ToString().Trim()) + "\" StatusID=\"0001\"/>";
                        xmlOut.Add(reC);
                        reC = "<Cell CellID=\"Z_" + reNo + "\" CellID2=\"Z_" + reNo + "\" Encode=\"1\" Receive=\"1\" Value=\"" + rows_in[j].t_ton_cuoi.ToString().Trim()  + "\" StatusID=\"0001\"/>";
                        xmlOut.Add(reC);

                        // AA packs "0", ma_loai and ten_loai into one string with fixed runs of
                        // spaces between them. The long trailing padding is part of the format
                        // string and is written as it stands.
                        reC = "<Cell CellID=\"AA_" + reNo + "\" CellID2=\"AA_" + reNo + "\" Encode=\"0\" Receive=\"1\" Value=\"" + string.Format("0         {0}    {1}                                                                                                                                                                                ", XmlEscape(rows_in[j].ma_loai.ToString().Trim()), XmlEscape(rows_in[j].ten_loai.ToString().Trim())) + "\" StatusID=\"0001\"/>";
                        xmlOut.Add(reC);
                        // AB and AC always carry "0", whatever the row holds.
                        reC = "<Cell CellID=\"AB_" + reNo + "\" CellID2=\"AB_" + reNo + "\" Encode=\"1\" Receive=\"1\" Value=\"0\" StatusID=\"0001\"/>";
                        xmlOut.Add(reC);
                        reC = "<Cell CellID=\"AC_" + reNo + "\" CellID2=\"AB_" + reNo + "\" Encode=\"0\" Receive=\"1\" Value=\"0\" StatusID=\"0001\"/>";
                        xmlOut.Add(reC);

                        xmlOut.Add("</Cells>");
                    }
                }
                xmlOut.Add("</Section>");
                // The footer row comes from the number of distinct stt groups, not from
                // data.Rows.Count. For example, 3 groups put the empty cells on row 32 and today's
                // date on row 34.
                reNo = rowStt_in.Count + 29;
                xmlOut.Add("<Section Dynamic=\"0\" MaxRows=\"0\">");
                xmlOut.Add("<Cells>");
                reC = "<Cell CellID=\"D_" + reNo + "\" CellID2=\"E_" + reNo + "\" Encode=\"1\" Receive=\"1\" Value=\"\" StatusID=\"0001\"/>";
                xmlOut.Add(reC);
                reC = "<Cell CellID=\"N_" + reNo + "\" CellID2=\"K_" + reNo + "\" Encode=\"1\" Receive=\"1\" Value=\"\" StatusID=\"0001\"/>";
                xmlOut.Add(reC);
                reNo = reNo + 2;
                // The "/" in a custom format is the culture's date separator; es-ES uses "/", so
                // the output reads like 05/03/yyyy whatever the machine culture is.
                reC = "<Cell CellID=\"N_" + reNo + "\" CellID2=\"K_" + reNo + "\" Encode=\"1\" Receive=\"1\" Value=\"" + DateTime.Today.ToString("dd/MM/yyyy", new CultureInfo("es-ES")) + "\" StatusID=\"0001\"/>";
                xmlOut.Add(reC);
                xmlOut.Add("</Cells>");
                xmlOut.Add("</Section>");
                xmlOut.Add("</Sections>");
                #endregion
            }
            else
            {
                #region Create Report for 5.2.5 with new Format
                // Each template line is in the first column of a QL5XML row, ordered by stt. The
                // loop reads indexes 0 to 45, so fewer than 46 rows make Rows[i] throw.
                string query = "select * from QL5XML order by stt";
                DataTable _tableD301 = StartupBase.SysObj.ExcuteReader(new SqlCommand(query)).Tables[0];
                xmlOut = new List<string>();
                for (int i = 0; i < 46; i++)
                {
                    // Template row 11 is never read. Its place is taken by the opening tag of the
                    // dynamic section, whose MaxRows equals the number of data rows.
                    if (i == 11)
                    {
                        xmlOut.Add(string.Format("<Section Dynamic=\"1\" MaxRows=\"{0}\" id=\"1\" TableName=\"26_BCAC\" TablePath=\"HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/HoaDon/ChiTiet\" iColumnSTT=\"2\" iColumnSTTReport=\"2\" TableSTTValue=\"1\">", data.Rows.Count));
                    }
                    else
                    {
                        switch (i)
                        {
                            // Template rows 6 and 7 are used as format strings, with {0} receiving
                            // the start and end date. Any other brace in those two lines would
                            // make string.Format throw.
                            case 6:
                                xmlOut.Add(string.Format(_tableD301.Rows[i][0].ToString().Trim(), _fromdate));
                                break;
                            case 7:
                                xmlOut.Add(string.Format(_tableD301.Rows[i][0].ToString().Trim(),_todate));
                                break;
                            default:
                                xmlOut.Add(_tableD301.Rows[i][0].ToString().Trim());
                                break;
                        }
                    }
                }

                // One RowData line per data row, in table order, with no grouping by stt. The
                // placeholders are not in argument order. Output fields are ma_loai, ten_loai,
                // mau_hd, kh_hd, t_ton_dau, ton_dau1, ton_dau2, tu_so, den_so, sd1, sd2, two empty
                // fields, su_dung, xoa, ct_xoa, mat, ct_mat, huy, ct_huy, one empty field,
                // ton_cuoi1, ton_cuoi2, t_ton_cuoi, then a trailing separator.
                for (int i = 0; i < data.Rows.Count; i++)
                {
                    xmlOut.Add(string.Format("<RowData RowDisplay=\"1\">{0}###{1}###{20}###{2}###{3}###{4}###{5}###{6}###{7}###{18}###{19}#########{8}###{9}###{10}###{16}###{11}###{17}###{12}######{13}###{14}###{15}###</RowData>",
                        XmlEscape(data.Rows[i]["ma_loai"].ToString().Trim()),
                        XmlEscape(data.Rows[i]["ten_loai"].ToString().Trim()),
                        XmlEscape(data.Rows[i]["kh_hd"].ToString().Trim()),
                        HTKK.ConvertToString0(data.Rows[i]["t_ton_dau"].ToString().Trim()),
                        HTKK.ConvertToString0(data.Rows[i]["ton_dau1"].ToString().Trim()),
                        HTKK.ConvertToString0(data.Rows[i]["ton_dau2"].ToString().Trim()),
                        HTKK.ConvertToString0(data.Rows[i]["tu_so"].ToString().Trim()),
                        HTKK.ConvertToString0(data.Rows[i]["den_so"].ToString().Trim()),
                        data.Rows[i]["su_dung"].ToString().Trim(),
                        data.Rows[i]["xoa"].ToString().Trim(),
                        XmlEscape(data.Rows[i]["ct_xoa"].ToString().Trim().Replace(",",";")),
                        XmlEscape(data.Rows[i]["ct_mat"].ToString().Trim().Replace(",", ";")),
                        XmlEscape(data.Rows[i]["ct_huy"].ToString().Trim().Replace(",", ";")),
                        data.Rows[i]["ton_cuoi1"].ToString().Trim(),
                        data.Rows[i]["ton_cuoi2"].ToString().Trim(),
                        data.Rows[i]["t_ton_cuoi"].ToString().Trim(),
                        data.Rows[i]["mat"].ToString().Trim(),
                        data.Rows[i]["huy"].ToString().Trim(),
                        data.Rows[i]["sd1"].ToString().Trim(),
                        data.Rows[i]["sd2"].ToString().Trim(),
                        XmlEscape(data.Rows[i]["mau_hd"].ToString().Trim())

                        ));
                }
                // The footer rows start at 24 and 26 and grow by one for each data row after the
                // first, so an empty table and a one-row table give the same rows. With 5 rows
                // they are 28 and 30, the signer cells land on 34 and 44, and the report date on
                // 36 and 36.
                int GetRowCell = 24;
                int GetRowCell2 = 26;

                if (data.Rows.Count > 0)
                {
                    GetRowCell = GetRowCell + data.Rows.Count - 1;
                    GetRowCell2 = GetRowCell2 + data.Rows.Count - 1;
                }

                // Closes the dynamic section whose opening tag replaced template row 11.
                xmlOut.Add("</Section>");

                #region
                xmlOut.Add("<Section Dynamic=\"0\" MaxRows=\"0\">");
                xmlOut.Add("<Cells>");
                // The six total cells on row GetRowCell carry fixed values ("10100" or "0");
                // nothing here sums the data rows.
                xmlOut.Add(string.Format("<Cell CellID=\"G_{0}\" CellID2=\"H_{1}\" Encode=\"0\" Controltype=\"16\" Value=\"10100\" Path=\"HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/tongDorsarelSoTonDKy\" MaxLen=\"\" MinValue=\"0\" MaxValue=\"9999999\" HelpContextID=\"\" />", GetRowCell, GetRowCell2));
                xmlOut.Add(string.Format("<Cell CellID=\"N_{0}\" CellID2=\"I_{1}\" Encode=\"0\" Controltype=\"16\" Value=\"0\" Path=\"HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/tongDorsarelSDung\" MaxLen=\"\" MinValue=\"0\" MaxValue=\"9999999\" HelpContextID=\"\" />", GetRowCell, GetRowCell2));
                xmlOut.Add(string.Format("<Cell CellID=\"Q_{0}\" CellID2=\"I_{1}\" Encode=\"0\" Controltype=\"16\" Value=\"0\" Path=\"path_null_1\" MaxLen=\"\" MinValue=\"0\" MaxValue=\"9999999\" HelpContextID=\"\" />", GetRowCell, GetRowCell2));
                xmlOut.Add(string.Format("<Cell CellID=\"S_{0}\" CellID2=\"I_{1}\" Encode=\"0\" Controltype=\"16\" Value=\"0\" Path=\"path_null_2\" MaxLen=\"\" MinValue=\"0\" MaxValue=\"9999999\" HelpContextID=\"\" />", GetRowCell, GetRowCell2));
                xmlOut.Add(string.Format("<Cell CellID=\"U_{0}\" CellID2=\"I_{1}\" Encode=\"0\" Controltype=\"16\" Value=\"0\" Path=\"path_null_3\" MaxLen=\"\" MinValue=\"0\" MaxValue=\"9999999\" HelpContextID=\"\" />", GetRowCell, GetRowCell2));
                xmlOut.Add(string.Format("<Cell CellID=\"Z_{0}\" CellID2=\"J_{1}\" Encode=\"0\" Controltype=\"16\" Value=\"10100\" Path=\"HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/tongDorsarelSoTonCKy\" MaxLen=\"\" MinValue=\"0\" MaxValue=\"9999999\" HelpContextID=\"\" />", GetRowCell, GetRowCell2));

                // Both name cells are left empty with MaxLen 45, and the date cell gets today's
                // date in the same dd/MM/yyyy form as the other layout.
                xmlOut.Add(string.Format("<Cell CellID=\"D_{0}\" CellID2=\"D_{1}\" Encode=\"1\" Controltype=\"0\" Value=\"\" Path=\"HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/nguoiLapBieu\" MaxLen=\"45\" MinValue=\"\" MaxValue=\"\" HelpContextID=\"\" />", GetRowCell + 6, GetRowCell2 + 14));
                xmlOut.Add(string.Format("<Cell CellID=\"N_{0}\" CellID2=\"Q_{1}\" Encode=\"1\" Controltype=\"0\" Value=\"\" Path=\"HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/nguoiDaiDien\" MaxLen=\"45\" MinValue=\"\" MaxValue=\"\" HelpContextID=\"\" />", GetRowCell + 6, GetRowCell2 + 14));
                xmlOut.Add(string.Format("<Cell CellID=\"N_{0}\" CellID2=\"K_{1}\" Encode=\"1\" Controltype=\"14\" Value=\"{2}\" Path=\"HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/ngayBCao\" MaxLen=\"\" MinValue=\"\" MaxValue=\"\" HelpContextID=\"\" />", GetRowCell + 8, GetRowCell2 + 6, DateTime.Today.ToString("dd/MM/yyyy", new CultureInfo("es-ES"))));

                // H_13 is written with the fixed value 1 and does not depend on the data.
                xmlOut.Add(string.Format("<Cell CellID=\"H_13\" CellID2=\"H_13\" Encode=\"1\" Controltype=\"0\" Value=\"1\" Path=\"PathH13\" MaxLen=\"\" MinValue=\"\" MaxValue=\"\" HelpContextID=\"\" />"));
                xmlOut.Add("</Cells>");
                xmlOut.Add("</Section>");
                xmlOut.Add("</Sections>");
                #endregion
                #endregion
            }
            // Only the write is guarded. Any failure here, such as a bad path, denied access or a
            // locked file, shows the invalid-path message and returns false. WriteAllLines
            // replaces an existing file, and Encoding.UTF8 writes a byte-order mark first.
            try
            {
                File.WriteAllLines(fileName, xmlOut.ToArray(), Encoding.UTF8);
                return true;
            }
            catch (Exception)
            {
                ExMessageBox.Show(2165, StartupBase.SysObj, "Đường dẫn tập tin không hợp lệ!", "", MessageBoxButton.OK,
                                  MessageBoxImage.Asterisk);
                return false;
            }
        }
    }
}

/*
 * Builds a tax-declaration XML document of nested Sections and Cells from a DataTable. It writes
 * the document to the Temp folder, then copies it to the chosen path through a generated batch
 * file that runs hidden and, on Windows 6.x or later, with the runas verb. StartUp.M_VERSION_HTKK
 * picks the layout. When it trims to "2", cells carry Controltype, Path and HelpContextID
 * attributes and amounts come from fixed row positions. Any other value uses MCT and Receive
 * attributes and takes each cell's markup from the rows themselves, filled in by GetValue.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Data;
using System.Diagnostics;
using System.Globalization;
using System.Windows.Documents;
using JalroTra;
using System.Text;
using System.Windows;

namespace Glthuetk1TT26
{
    /// <summary>
    /// Static helper with no state of its own. Save reads StartUp.M_VERSION_HTKK, StartUp.ten_nganh
    /// and StartUp.ma_nganh, so those must be set before it is called.
    /// </summary>
    static class HTKK
    {
        /// <summary>
        /// Returns false when the user declines to overwrite, when the copy fails, or when an
        /// exception inside the try block is logged. True means the target exists and the batch
        /// exited with 0. ps_tk_ck only sets the I_23 cell value. Exceptions raised before the try
        /// block reach the caller instead, such as from deleting the staged file or parsing
        /// amounts.
        /// </summary>
        public static bool Save(String fileName, DataTable data, bool ps_tk_ck)
        {
            if (File.Exists(fileName))
            {
                // The dialog defaults to No, so accepting the default keeps the existing file and
                // returns false before anything is staged.
                if (ExMessageBox.Show(3105, String.Format("Tập tin [{0}] đã tồn tại, có ghi đè không?", fileName),
                    MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No)
                    return false;
            }

            // The staged XML and the batch file are both placed in the folder named by the Temp
            // environment variable, joined with a backslash.
            string temp = Environment.GetEnvironmentVariable("Temp");

            // Only the name part of the target is kept, so a target like D:\out\tk.xml is staged
            // as tk.xml inside Temp.
            FileInfo fileInfo = new FileInfo(fileName);

            // Tạo file lưu tạm
            string tempFile = temp + @"\" + fileInfo.Name;

            // A leftover staging file from an earlier save is removed before the new one is
            // written.
            if (File.Exists(tempFile))
                File.Delete(tempFile);

            // Each entry becomes one line of the staged file, and the order of Add calls is the
            // element order in the XML. Every section must therefore be added as open tags, then
            // its cells, then close tags.
            List<String> values = new List<String>();

            values.Add(@"<?xml version=""1.0"" encoding=""utf-8""?>");

            // Only the exact trimmed string "2" selects the detailed layout, so " 2 " counts as
            // version 2 but "2.0" does not. The root Version attribute is 4.0.7 for version 2 and
            // 320 otherwise.
            if (StartUp.M_VERSION_HTKK.Trim().Equals("2"))
                values.Add(@"<Sections Version=""4.0.7"">");
            else
                values.Add(@"<Sections Version=""320"">");

            // First of three sections. It holds only the D_7 cell, with an empty value in both
            // layouts.
            values.Add(@"<Section Dynamic=""0"" MaxRows=""0"">");
            values.Add(@"<Cells>");
            if (StartUp.M_VERSION_HTKK.Trim().Equals("2"))
            {
                values.Add(@"<Cell CellID=""D_7"" CellID2=""R_63"" Controltype=""0"" Encode=""1"" Value="""" Path=""PathD7""/>");
            }
            else
                values.Add(@"<Cell CellID=""D_7"" CellID2=""R_63"" Encode=""1"" Value="""" MCT=""""/>");

            values.Add(@"</Cells>");
            values.Add(@"</Section>");

            values.Add(@"<Section Dynamic=""0"" MaxRows=""0"">");
            values.Add(@"<Cells>");

            if (StartUp.M_VERSION_HTKK.Trim().Equals("2"))
            {
                // In the version-2 layout the I_23 value is "False" when ps_tk_ck is true and "X"
                // when it is false. The other layout writes an empty value where this one writes
                // "False".
                values.Add(string.Format(
                    @"<Cell CellID=""I_23"" CellID2=""BS_36"" Controltype=""2"" Encode=""1"" Value=""{0}"" Path=""HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/ct21"" StatusID=""0001"" MaxLen="""" MinValue="""" MaxValue="""" HelpContextID=""01121""/>",
                    (ps_tk_ck ? "False" : "X")));
            }
            else
                values.Add(string.Format(@"<Cell CellID=""I_23"" CellID2=""BS_36"" Encode=""1"" Value=""{0}"" MCT=""""/>", (ps_tk_ck ? "" : "X")));

            if (StartUp.M_VERSION_HTKK.Trim().Equals("2"))
            {
                // From here amounts come from fixed positions in data. ds is read from rows 4 and
                // 7 to 13, and thue from rows 1, 4, 5, 8, 10, 11, 13, 14, 16 to 18 and 20 to 25.
                // Rows 0, 2, 3, 6, 15 and 19 are never read. data must have at least 26 rows, and
                // each read cell's text must parse as a decimal in the current culture, or
                // decimal.Parse throws outside the try block.
                values.Add(
                    string.Format(
                        @"<Cell CellID=""L_24"" CellID2=""CT_37"" Encode=""1"" Controltype=""16"" Value=""{0}"" Path=""HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/ct22"" StatusID=""0001"" MaxLen="""" MinValue=""0"" MaxValue=""99999999999999"" HelpContextID=""01122"" />",
                        decimal.Parse(data.Rows[1]["thue"].ToString()).ToString("G29")));
                
                // G29 writes the parsed decimal in its shortest form, so a cell text of 1500.00
                // becomes 1500 and 0.50 becomes 0.5.
                values.Add(
                    String.Format(
                        @"<Cell CellID=""J_27"" CellID2=""BW_40"" Encode=""1"" Controltype=""16"" Value=""{0}"" Path=""HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/GiaTriVaThueGTGTHHDVMuaVao/ct23"" StatusID=""0001"" MaxLen="""" MinValue=""-99999999999999"" MaxValue=""99999999999999"" HelpContextID=""01123"" />",
                        decimal.Parse(data.Rows[4]["ds"].ToString()).ToString("G29")));

                values.Add(
                    String.Format(
                        @"<Cell CellID=""L_27"" CellID2=""CT_40"" Encode=""1"" Controltype=""16"" Value=""{0}"" Path=""HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/GiaTriVaThueGTGTHHDVMuaVao/ct24"" StatusID=""0001"" MaxLen="""" MinValue=""-99999999999999"" MaxValue=""99999999999999"" HelpContextID=""01124"" />",
                        decimal.Parse(data.Rows[4]["thue"].ToString()).ToString("G29")));

                values.Add(
                    String.Format(
                        @"<Cell CellID=""L_28"" CellID2=""CT_41"" Encode=""1"" Controltype=""16"" Value=""{0}"" Path=""HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/ct25"" StatusID=""0001"" MaxLen="""" MinValue=""-99999999999999"" MaxValue=""99999999999999"" HelpContextID=""01125"" />",
                        decimal.Parse(data.Rows[5]["thue"].ToString()).ToString("G29")));

                values.Add(
                    String.Format(
                        @"<Cell CellID=""J_30"" CellID2=""BW_43"" Encode=""1"" Controltype=""16"" Value=""{0}"" Path=""HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/ct26"" StatusID=""0001"" MaxLen="""" MinValue=""-99999999999999"" MaxValue=""99999999999999"" HelpContextID=""01126"" />",
                        decimal.Parse(data.Rows[7]["ds"].ToString()).ToString("G29")));

                // The MinValue and MaxValue attributes differ from cell to cell, some allowing one
                // more digit. They are literal text copied into the output; the value written is
                // not checked against them here.
                values.Add(
                    String.Format(
                        @"<Cell CellID=""J_31"" CellID2=""BW_44"" Encode=""1"" Controltype=""16"" Value=""{0}"" Path=""HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/HHDVBRaChiuThueGTGT/ct27"" StatusID=""0002"" MaxLen="""" MinValue=""-999999999999999"" MaxValue=""999999999999999"" HelpContextID=""01127"" />",
                        decimal.Parse(data.Rows[8]["ds"].ToString()).ToString("G29")));

                values.Add(
                    String.Format(
                        @"<Cell CellID=""L_31"" CellID2=""CT_44"" Encode=""1"" Controltype=""16"" Value=""{0}"" Path=""HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/HHDVBRaChiuThueGTGT/ct28"" StatusID=""0002"" MaxLen="""" MinValue=""-999999999999999"" MaxValue=""999999999999999"" HelpContextID=""01128"" />",
                        decimal.Parse(data.Rows[8]["thue"].ToString()).ToString("G29")));

                values.Add(
                    String.Format(
                        @"<Cell CellID=""J_32"" CellID2=""BW_45"" Encode=""1"" Controltype=""16"" Value=""{0}"" Path=""HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/ct29"" StatusID=""0001"" MaxLen="""" MinValue=""-99999999999999"" MaxValue=""99999999999999"" HelpContextID=""01129"" />",
                        decimal.Parse(data.Rows[9]["ds"].ToString()).ToString("G29")));

                values.Add(
                    String.Format(
                        @"<Cell CellID=""J_33"" CellID2=""BW_46"" Encode=""1"" Controltype=""16"" Value=""{0}"" Path=""HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/HHDVBRaChiuTSuat5/ct30"" StatusID=""0001"" MaxLen="""" MinValue=""-99999999999999"" MaxValue=""99999999999999"" HelpContextID=""01130"" />",
                        decimal.Parse(data.Rows[10]["ds"].ToString()).ToString("G29")));

                values.Add(
                    String.Format(
                        @"<Cell CellID=""L_33"" CellID2=""CT_46"" Encode=""1"" Controltype=""16"" Value=""{0}"" Path=""HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/HHDVBRaChiuTSuat5/ct31"" StatusID=""0001"" MaxLen="""" MinValue=""-99999999999999"" MaxValue=""99999999999999"" HelpContextID=""01131"" />",
                        decimal.Parse(data.Rows[10]["thue"].ToString()).ToString("G29")));

                values.Add(
                    String.Format(
                        @"<Cell CellID=""J_34"" CellID2=""BW_47"" Encode=""1"" Controltype=""16"" Value=""{0}"" Path=""HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/HHDVBRaChiuTSuat10/ct32"" StatusID=""0001"" MaxLen="""" MinValue=""-99999999999999"" MaxValue=""99999999999999"" HelpContextID=""01132"" />",
                        decimal.Parse(data.Rows[11]["ds"].ToString()).ToString("G29")));

                // Row 12's ds (J_35) is emitted between row 11's ds and thue cells, so the cell
                // order in the XML does not follow the row order.
                values.Add(
                    String.Format(
                        @"<Cell CellID=""J_35"" CellID2=""BW_48"" Encode=""1"" Controltype=""16"" Value=""{0}"" Path=""HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/HHDVBRaKhongTinhThue/ct32a"" StatusID=""0001"" MaxLen="""" MinValue=""-99999999999999"" MaxValue=""99999999999999"" HelpContextID=""011321"" />",
                        decimal.Parse(data.Rows[12]["ds"].ToString()).ToString("G29")));

                values.Add(
                    String.Format(
                        @"<Cell CellID=""L_34"" CellID2=""CT_47"" Encode=""1"" Controltype=""16"" Value=""{0}"" Path=""HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/HHDVBRaChiuTSuat10/ct33"" StatusID=""0001"" MinValue=""-99999999999999"" MaxValue=""99999999999999"" HelpContextID=""01133"" />",
                        decimal.Parse(data.Rows[11]["thue"].ToString()).ToString("G29")));
                values.Add(
                   String.Format(
                       @"<Cell CellID=""J_36"" CellID2=""BW_49"" Encode=""1"" Controltype=""16"" Value=""{0}"" Path=""HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/TongDThuVaThueGTGTHHDVBRa/ct34"" StatusID=""0002"" MaxLen="""" MinValue=""-999999999999999"" MaxValue=""999999999999999"" HelpContextID=""01134"" />",
                       decimal.Parse(data.Rows[13]["ds"].ToString()).ToString("G29")));
                values.Add(
                    String.Format(
                        @"<Cell CellID=""L_36"" CellID2=""CT_49"" Encode=""1"" Controltype=""16"" Value=""{0}"" Path=""HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/TongDThuVaThueGTGTHHDVBRa/ct35"" StatusID=""0002"" MaxLen="""" MinValue=""-999999999999999"" MaxValue=""999999999999999"" HelpContextID=""01135"" />",
                        decimal.Parse(data.Rows[13]["thue"].ToString()).ToString("G29")));

                // Row 14 and the rows after it are read only for thue, each filling a single L
                // cell.
                values.Add(String.Format(
                    @"<Cell CellID=""L_37"" CellID2=""CT_50"" Encode=""1"" Controltype=""16"" Value=""{0}"" Path=""HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/ct36"" StatusID=""0002"" MaxLen="""" MinValue=""-999999999999999"" MaxValue=""999999999999999"" HelpContextID=""01136"" />",
                    decimal.Parse(data.Rows[14]["thue"].ToString()).ToString("G29")));

                values.Add(String.Format(
                    @"<Cell CellID=""L_39"" CellID2=""CT_52"" Encode=""1"" Controltype=""16"" Value=""{0}"" Path=""HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/ct37"" StatusID=""0001"" MaxLen="""" MinValue=""0"" MaxValue=""99999999999999"" HelpContextID=""01137"" />",
                    decimal.Parse(data.Rows[16]["thue"].ToString()).ToString("G29")));
                values.Add(String.Format(
                    @"<Cell CellID=""L_40"" CellID2=""CT_53"" Encode=""1"" Controltype=""16"" Value=""{0}"" Path=""HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/ct38"" StatusID=""0001"" MaxLen="""" MinValue=""0"" MaxValue=""99999999999999"" HelpContextID=""01138"" />",
                    decimal.Parse(data.Rows[17]["thue"].ToString()).ToString("G29")));

                values.Add(String.Format(
                    @"<Cell CellID=""L_41"" CellID2=""CT_54"" Encode=""1"" Controltype=""16"" Value=""{0}"" Path=""HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/ct39"" StatusID=""0001"" MaxLen="""" MinValue=""-99999999999999"" MaxValue=""99999999999999"" HelpContextID=""01139"" />",
                    decimal.Parse(data.Rows[18]["thue"].ToString()).ToString("G29")));

                // Rows 20 and 21 fill ct40a and ct40b, and row 22 fills ct40.
                values.Add(String.Format(
                    @"<Cell CellID=""L_43"" CellID2=""CT_56"" Encode=""1"" Controltype=""16"" Value=""{0}"" Path=""HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/ct40a"" StatusID=""0002"" MaxLen="""" MinValue=""-999999999999999"" MaxValue=""999999999999999"" HelpContextID=""011401"" />",
                    decimal.Parse(data.Rows[20]["thue"].ToString()).ToString("G29")));

                values.Add(String.Format(
                    @"<Cell CellID=""L_44"" CellID2=""CT_57"" Encode=""1"" Controltype=""16"" Value=""{0}"" Path=""HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/ct40b"" StatusID=""0001"" MaxLen="""" MinValue=""0"" MaxValue=""99999999999999"" HelpContextID=""011402"" />",
                    decimal.Parse(data.Rows[21]["thue"].ToString()).ToString("G29")));

                values.Add(String.Format(
                    @"<Cell CellID=""L_45"" CellID2=""CT_58"" Encode=""1"" Controltype=""16"" Value=""{0}"" Path=""HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/ct40"" StatusID=""0002"" MaxLen="""" MinValue=""-99999999999999"" MaxValue=""99999999999999"" HelpContextID=""01140"" />",
                    decimal.Parse(data.Rows[22]["thue"].ToString()).ToString("G29")));

                values.Add(String.Format(
                    @"<Cell CellID=""L_46"" CellID2=""CT_59"" Encode=""1"" Controltype=""16"" Value=""{0}"" Path=""HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/ct41"" StatusID=""0002"" MaxLen="""" MinValue=""-99999999999999"" MaxValue=""99999999999999"" HelpContextID=""01141"" />",
                    decimal.Parse(data.Rows[23]["thue"].ToString()).ToString("G29")));

                values.Add(String.Format(
                    @"<Cell CellID=""L_47"" CellID2=""CT_60"" Encode=""1"" Controltype=""16"" Value=""{0}"" Path=""HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/ct42"" StatusID=""0001"" MaxLen="""" MinValue=""0"" MaxValue=""99999999999999"" HelpContextID=""01142"" />",
                    decimal.Parse(data.Rows[24]["thue"].ToString()).ToString("G29")));

                values.Add(String.Format(
                    @"<Cell CellID=""L_48"" CellID2=""CT_61"" Encode=""1"" Controltype=""16"" Value=""{0}"" Path=""HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/ct43"" StatusID=""0002"" MaxLen="""" MinValue=""-99999999999999"" MaxValue=""99999999999999"" HelpContextID=""01143"" />",
                    decimal.Parse(data.Rows[25]["thue"].ToString()).ToString("G29")));
            }
            else
            {
                // In the other layout each row carries its own cell markup: cell01 is filled from
                // ds and cell02 from thue. A template that is DBNull, null or empty adds nothing,
                // so the number of cells follows the data rather than fixed positions.
                foreach (DataRow dr in data.Rows)
                {
                    Object obj = dr["cell01"];

                    if (!(obj is DBNull) && obj != null && obj.ToString() != "")
                    {
                        // Only the literal {0} is replaced, by String.Replace rather than
                        // String.Format, so other braces in the template pass through unchanged.
                        // Example: with type01 "1" and ds 250000.4m the placeholder becomes
                        // 250000; with type01 "0" it becomes empty.
                        var str = obj.ToString().Replace("{0}", GetValue(dr["ds"], dr["type01"]).ToString());
                        values.Add(str);
                    }

                    obj = dr["cell02"];

                    if (!(obj is DBNull) && obj != null && obj.ToString() != "")
                    {
                        // A row whose trimmed ma_so is 220D never writes its cell02, even when the
                        // template is present. Its cell01 above is still written.
                        if (dr["ma_so"].ToString().Trim() != "220D")
                        {
                            var str = obj.ToString().Replace("{0}", GetValue(dr["thue"], dr["type02"]).ToString());
                            values.Add(str);
                        }
                    }
                }
            }
            
            values.Add(@"</Cells>");
            values.Add(@"</Section>");

            // Third section, holding signature and metadata cells. K_51 gets today's date in both
            // layouts; version 2 also fills M_14 and N_14 from StartUp, and every other value is
            // literal.
            values.Add(@"<Section Dynamic=""0"" MaxRows=""0"">");
            values.Add(@"<Cells>");

            if (StartUp.M_VERSION_HTKK.Trim().Equals("2"))
            {
                values.Add(@"<Cell CellID=""D_50"" CellID2=""U_66"" Encode=""1"" Value="""" Controltype=""0"" Path=""HSoThueDTu/HSoKhaiThue/TTinChung/TTinTKhaiThue/DLyThue/NVienDLy/tenNVienDLyThue"" StatusID=""0002"" MaxLen="""" MinValue="""" MaxValue="""" HelpContextID=""01100""/>");
                values.Add(@"<Cell CellID=""D_51"" CellID2=""U_67"" Encode=""1"" Controltype=""0"" Value="""" Path=""HSoThueDTu/HSoKhaiThue/TTinChung/TTinTKhaiThue/DLyThue/NVienDLy/cchiHNghe"" StatusID=""0002"" MaxLen="""" MinValue="""" MaxValue="""" HelpContextID=""01100""/>");
                values.Add(@"<Cell CellID=""K_50"" CellID2=""BV_68"" Encode=""1"" Value="""" Controltype=""0"" Path=""HSoThueDTu/HSoKhaiThue/TTinChung/TTinTKhaiThue/TKhaiThue/nguoiKy"" StatusID=""0002"" MaxLen="""" MinValue="""" MaxValue="""" HelpContextID=""01100""/>");
                // The fixed es-ES culture supplies the date separator for the slash in the
                // pattern, so the text does not depend on the user's regional settings.
                values.Add(
                    String.Format(
                        @"<Cell CellID=""K_51"" CellID2=""C_64"" Encode=""1"" Controltype=""14"" Value=""{0}"" Path=""HSoThueDTu/HSoKhaiThue/TTinChung/TTinTKhaiThue/TKhaiThue/ngayKy"" StatusID=""0001"" MaxLen="""" MinValue="""" MaxValue="""" HelpContextID=""01100""/>",
                        DateTime.Today.ToString("dd/MM/yyyy", new CultureInfo("es-ES", false))));
                values.Add(@"<Cell CellID=""K_53"" CellID2=""Y_64"" Encode=""1"" Value=""1"" Controltype=""0"" Path=""PathK53""/>");
                values.Add(@"<Cell CellID=""L_53"" CellID2=""AG_64"" Encode=""1"" Value="""" Controltype=""0"" Path=""PathL53"" StatusID=""0001""/>");
                values.Add(@"<Cell CellID=""O_53"" CellID2=""AH_64"" Encode=""1"" Controltype=""0"" Value="""" Path=""PathO53""/>");
                // L_14 carries the fixed value 1701 in both layouts.
                values.Add(@"<Cell CellID=""L_14"" CellID2="""" Encode=""1"" Controltype=""0"" Value=""1701"" Path=""HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/tieuMucHachToan""/>");
                values.Add(@"<Cell CellID=""B_18"" CellID2=""C_33"" Encode=""1"" Controltype=""2"" Value=""False"" Path=""Path2"" StatusID=""0001""/>");
                values.Add(
                    @"<Cell CellID=""D_20"" CellID2=""O_34"" Encode=""0"" Controltype=""10"" Value="""" Path=""HSoThueDTu/HSoKhaiThue/TTinChung/TTinTKhaiThue/TKhaiThue/GiaHan/lyDoGiaHan"" SelectedValue=""P_20"" StatusID=""0001""/>");
                values.Add(
                    @"<Cell CellID=""P_20"" CellID2=""W_64"" Encode=""1"" Controltype=""0"" Value="""" Path=""HSoThueDTu/HSoKhaiThue/TTinChung/TTinTKhaiThue/TKhaiThue/GiaHan/maLyDoGiaHan"" StatusID=""0001""/>");
                values.Add(
                    @"<Cell CellID=""N_53"" CellID2=""AM_64"" Encode=""1"" Controltype=""0"" Value=""1"" Path=""Path3"" StatusID=""0001""/>");
                // Only the version-2 layout writes the business-line name and code cells; the
                // other layout has no M_14 or N_14.
                values.Add(
                    string.Format(
                        @"<Cell CellID=""M_14"" CellID2=""DL_64"" Encode=""1"" Controltype=""0"" Value=""{0}"" Path=""HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/ten_NganhNghe"" StatusID=""0001""/>",
                        StartUp.ten_nganh));
                values.Add(
                    string.Format(
                        @"<Cell CellID=""N_14"" CellID2=""DM_64"" Encode=""1"" Controltype=""0"" Value=""{0}"" Path=""HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/ma_NganhNghe"" StatusID=""0001""/>",
                        StartUp.ma_nganh));
            }
            else
            {
                // This layout repeats the same CellIDs but uses MCT or Receive attributes. B_18
                // and N_53 get "" and "0" here where version 2 writes "False" and "1".
                values.Add(@"<Cell CellID=""D_50"" CellID2=""U_66"" Encode=""1"" Value="""" MCT=""""/>");
                values.Add(@"<Cell CellID=""D_51"" CellID2=""U_67"" Encode=""1"" Receive=""0"" Value="""" MCT=""""/>");
                values.Add(@"<Cell CellID=""K_50"" CellID2=""BV_68"" Encode=""1"" Value="""" MCT=""""/>");
                values.Add(String.Format(@"<Cell CellID=""K_51"" CellID2=""C_64"" Encode=""1"" Value=""{0}"" MCT=""""/>", DateTime.Today.ToString("dd/MM/yyyy", new CultureInfo("es-ES", false))));
                values.Add(@"<Cell CellID=""K_53"" CellID2=""Y_64"" Encode=""1"" Value=""1"" MCT=""""/>");
                values.Add(@"<Cell CellID=""L_53"" CellID2=""AG_64"" Encode=""1"" Value="""" MCT=""""/>");
                values.Add(@"<Cell CellID=""O_53"" CellID2=""AH_64"" Encode=""1"" Receive=""1"" Value=""""/>");
                values.Add(@"<Cell CellID=""L_14"" CellID2="""" Encode=""1"" Receive=""1"" Value=""1701""/>");
                values.Add(@"<Cell CellID=""B_18"" CellID2=""C_33"" Encode=""1"" Receive=""1"" Value=""""/>");
                values.Add(@"<Cell CellID=""D_20"" CellID2=""O_34"" Encode=""0"" Receive=""1"" Value=""""/>");
                values.Add(@"<Cell CellID=""P_20"" CellID2=""W_64"" Encode=""1"" Receive=""1"" Value=""""/>");
                values.Add(@"<Cell CellID=""N_53"" CellID2=""AM_64"" Encode=""1"" Receive=""1"" Value=""0""/>");
            }


            values.Add(@"</Cells>");
            values.Add(@"</Section>");

            values.Add(@"</Sections>");

            // Every step from writing the staged file onward sits inside the try, so file and
            // process errors are logged and turned into false.
            try
            {
                // Save temp file
                File.WriteAllLines(tempFile, values.ToArray(), Encoding.UTF8);

                // Ghi file tạm qua file .bat (Nếu trực tiếp sẽ bị báo lỗi do không có quyền tác động vào thư mục)
                string tempCmdFile = temp + @"\copy.bat";
                // The batch is always named copy.bat in Temp, and StreamWriter replaces any
                // earlier one on each save.
                var sw = new StreamWriter(tempCmdFile);

                // The batch file is UTF-8, so cmd is switched to the UTF-8 code page first.
                sw.WriteLine("@chcp 65001 > nul");

                // Quotes let paths with spaces through, and each % is doubled because cmd expands
                // %name% sequences inside batch files. A folder named 100% would otherwise lose
                // its percent sign.
                sw.WriteLine("copy \"" + tempFile.Replace("%", "%%") + "\" \"" + fileName.Replace("%", "%%") + "\"");
                // Exit closes the command interpreter so WaitForExit returns, passing on the copy's
                // exit code.
                sw.WriteLine("Exit %errorlevel%");
                // Closing the writer before Start flushes the batch text to disk before cmd reads
                // it.
                sw.Close();
                Process p = new Process();
                p.StartInfo.FileName = tempCmdFile;
                // On Windows 6.x and later the runas verb asks for elevation, which can bring up a
                // UAC prompt. On older systems the batch runs with the current rights.
                if (IsWinVistaOrHigher())
                {
                    p.StartInfo.Verb = "runas";
                }
                // Hidden keeps the cmd window from appearing while the copy runs.
                p.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                p.Start();
                // Save blocks until the batch finishes, so the existence and exit-code checks
                // below see the completed copy.
                p.WaitForExit();

                // A failed copy fails even when a file was already there.
                if (!File.Exists(fileName) || p.ExitCode != 0)
                {
                    ExMessageBox.Show(3110, "Đường dẫn file không tồn tại!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return false;
                }

                return true;
            }
            catch (Exception ex)
            {
                // The exception is logged through SmErrorLib.ErrorLog.CatchMessage and reported to
                // the caller only as false.
                SmErrorLib.ErrorLog.CatchMessage(ex);
                return false;
            }
        }

        /// <summary>
        /// Kiem tra co phai Windows Vista hoac cao hon khong.
        /// </summary>
        private static bool IsWinVistaOrHigher()
        {
            // Example: versions 6.1 and 10.0 give Major 6 and 10 and pass; 5.1 gives 5 and fails.
            OperatingSystem OS = Environment.OSVersion;
            return (OS.Version.Major >= 6); // i.e. Windows 6.x or higher (Win7, Win Server 2008 etc)
        }

        /// <summary>
        /// Produces the text for a cell01 or cell02 placeholder. It returns empty unless the
        /// trimmed type is "1", and "0" when the value is DBNull, null or blank. A decimal is
        /// rounded to a whole number, and any other value is returned unchanged for the caller to
        /// ToString.
        /// </summary>
        private static Object GetValue(Object value, Object type)
        {
            // Traces each type and value pair; Debug.WriteLine calls are compiled only into debug
            // builds.
            Debug.WriteLine(string.Format("Type: {0}, Value: {1}", type, value));

            // The type test comes first, so a row whose type is not 1 yields an empty value even
            // when it holds a number. Example: type 1 with 1234.56m gives "1235", type 1 with
            // DBNull gives "0", and type 2 with 500m gives "".
            if (type is DBNull || type == null || type.ToString().Trim() != "1")
                return "";
            else if (value is DBNull || value == null || value.ToString().Trim() == "")
                return "0";
            else if (value is Decimal)
                return ((decimal)value).ToString("0");
            else return value;
        }
    }
}

/*
 * Reads its inputs from the command line and loads a JSON table from a month-and-year folder under
 * the temp directory. Each distinct (lot_nbr, ma_vv, ma_kho, ma_vt) combination with a non-blank
 * ma_kho becomes one unknown of a linear system. Two augmented matrices share the same quantity
 * coefficients and differ only in their right-hand side: arrHPT sums the base amount columns and
 * arrHPTNT the _nt ones. GiaiHPT.BacThangDuoi and then GiaiHPT.BacThangTren reduce both, leaving
 * each unknown's value in the last column, which is written per item as gia and gia_nt to a result
 * JSON. The input file is deleted only after that write, and the application shuts down on every
 * path.
 */
using System.Data;
using System.Linq;

namespace Pelmetro_GiaiHePT
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : System.Windows.Application
    {
        /// <summary>
        /// Expects at least nine arguments, with e.Args[3] to e.Args[5] parsing as Int16 and
        /// e.Args[8] as Int32. A missing or unparsable argument throws into the catch below, and
        /// finally always calls Shutdown, so the process ends whether or not a result was written.
        /// </summary>
        private void Application_Startup(object sender, System.Windows.StartupEventArgs e)
        {
            try
            {
                string matvt = e.Args[0];
                string maKho = e.Args[1];
                string maVv = e.Args[2];
                int thang = System.Convert.ToInt16(e.Args[3]);
                int nam = System.Convert.ToInt16(e.Args[4]);
                int lanthu = System.Convert.ToInt16(e.Args[5]);
                string structFile = e.Args[6];
                string ghiHePT = e.Args[7];
                int loai = 1;
                loai = System.Convert.ToInt32(e.Args[8]);

                string pathStructDir = System.IO.Path.GetTempPath() + "\\pelmetroLV\\";
                // Month and year are joined with no separator, so thang 3 and nam 2024 give the
                // folder "32024" and thang 12 gives "122024". The debug and result paths below use
                // the same folder name.
                string pathStructFile = pathStructDir + thang + nam + "\\" + structFile + ".json";

                // A missing input file ends the application without any message.
                if (!System.IO.File.Exists(pathStructFile))
                {
                    System.Windows.Application.Current.Shutdown();
                    return;
                }

                pathStructFile = System.IO.Path.GetTempPath() + "\\pelmetroLV\\" + thang + nam + "\\" + structFile + ".json";

                System.Data.DataTable dt = ConvertJSONToDataTable(pathStructFile);
                dt.DefaultView.Sort = "lot_nbr,ma_vv,ma_vt,ma_kho,ma_khon,ma_vv_n";

                // Grouping uses the raw column values, and the keys are trimmed only when copied
                // into GroupItem. The ordering fixes each item's index i, which is both its row
                // and its column in the matrices and its position in the output.
                var rows =
                 from r1 in dt.AsEnumerable()
                 where r1.Field<string>("ma_kho").Trim() != ""
                 group r1 by new
                 {
                     lot_nbr = r1.Field<string>("lot_nbr"),
                     ma_vv = r1.Field<string>("ma_vv"),
                     ma_kho = r1.Field<string>("ma_kho"),
                     ma_vt = r1.Field<string>("ma_vt"),
                 }
             into g
                 orderby g.Key.ma_vt, g.Key.ma_vv, g.Key.lot_nbr
                 select new GroupItem()
                 {
                     lot_nbr = g.Key.lot_nbr.Trim(),
                     ma_vv = g.Key.ma_vv.Trim(),
                     ma_kho = g.Key.ma_kho.Trim(),
                     ma_vt = g.Key.ma_vt.Trim()
                 };

                var oma_khos = rows.ToList();

                var arr = new System.Collections.Generic.List<string>();

                // Columns 0 to n-1 hold coefficients and column n the right-hand side. With zero
                // items every loop is skipped and the result file holds an empty JSON array.
                double[,] arrHPT = new double[oma_khos.Count, oma_khos.Count + 1];
                double[,] arrHPTNT = new double[oma_khos.Count, oma_khos.Count + 1];

                var dataRows = dt.AsEnumerable();

                string strFilter = "";
                string rowFilter = "";
                for (int i = 0; i < oma_khos.Count; i++)
                {
                    // Selects the rows that formed item i. EscapeFilter keeps a quote inside a key
                    // from ending the filter literal.
                    strFilter = string.Format(
                        "ma_vt = '{0}' AND ma_kho = '{1}' AND ma_vv = '{2}' AND lot_nbr = '{3}'", 
                        EscapeFilter(oma_khos[i].ma_vt),
                        EscapeFilter(oma_khos[i].ma_kho),
                        EscapeFilter(oma_khos[i].ma_vv),
                        EscapeFilter(oma_khos[i].lot_nbr)
                        );
                    string ma_khon = oma_khos[i].ma_kho;
                    for (int k = 0; k < oma_khos.Count + 1; k++)
                    {
                        if (i == k)
                        {
                            // The (double) casts unbox Compute's result, so these columns must be
                            // Double in the deserialized table. Example: ton_ck 10 + sl_xuat_gia0
                            // 2 − sl_nhap_gia0_dc0 0 gives a diagonal of 12 in both matrices.
                            double ton_dk = (double)dt.Compute("SUM(ton_ck)", strFilter);
                            double sl_xuat_gia0 = (double)dt.Compute("SUM(sl_xuat_gia0)", strFilter);
                            double sl_nhap_gia0_dc0 = (double)dt.Compute("SUM(sl_nhap_gia0_dc0)", strFilter);
                            arrHPT[i, k] = ton_dk + sl_xuat_gia0 - sl_nhap_gia0_dc0;
                            arrHPTNT[i, k] = ton_dk + sl_xuat_gia0 - sl_nhap_gia0_dc0;
                        }
                        else if (k == oma_khos.Count)
                        {
                            // Same filter as the diagonal. Example: du_dk 1000 + tien_nhap_gia 200
                            // − tien_xuat_gia 0 puts 1200 in arrHPT's last column, while the _nt
                            // columns fill arrHPTNT.
                            double du_dk = (double)dt.Compute("SUM(du_dk)", strFilter);
                            double tien_nhap_gia = (double)dt.Compute("SUM(tien_nhap_gia)", strFilter);
                            double tien_xuat_gia = (double)dt.Compute("SUM(tien_xuat_gia)", strFilter);
                            arrHPT[i, k] = du_dk + tien_nhap_gia - tien_xuat_gia;

                            double du_dk_nt = (double)dt.Compute("SUM(du_dk_nt)", strFilter);
                            double tien_nhap_gia_nt = (double)dt.Compute("SUM(tien_nhap_gia_nt)", strFilter);
                            double tien_xuat_gia_nt = (double)dt.Compute("SUM(tien_xuat_gia_nt)", strFilter);
                            arrHPTNT[i, k] = du_dk_nt + tien_nhap_gia_nt - tien_xuat_gia_nt;
                        }
                        else
                        {
                            // Off-diagonal cells hold the negated quantity moved into item i from
                            // item k, so row i reads 12*p_i - 4*p_k = 300. ma_vt and lot_nbr are
                            // matched against both items, so items of different materials or lots
                            // always get 0 here.
                            rowFilter = "ma_vt = '{0}' AND ma_kho = '{1}' AND ma_vv = '{2}' AND ma_vt = '{3}' AND ma_khon = '{4}' AND ma_vv_n = '{5}' AND lot_nbr = '{6}' AND lot_nbr = '{7}'";
                            // The rows summed belong to item i and carry item k's ma_kho and ma_vv
                            // in ma_khon and ma_vv_n.
                            rowFilter = string.Format(
                                        rowFilter,
                                        EscapeFilter(oma_khos[i].ma_vt),
                                        EscapeFilter(oma_khos[i].ma_kho),
                                        EscapeFilter(oma_khos[i].ma_vv),
                                        EscapeFilter(oma_khos[k].ma_vt),
                                        EscapeFilter(oma_khos[k].ma_kho),
                                        EscapeFilter(oma_khos[k].ma_vv),
                                        EscapeFilter(oma_khos[i].lot_nbr),
                                        EscapeFilter(oma_khos[k].lot_nbr)
                                        );
                            // Compute yields DBNull when no row matches, and that becomes 0, so a
                            // pair with no such rows gets a zero coefficient.
                            object sum_sl_nhap_gia0_dc = dt.Compute("SUM(sl_nhap_gia0_dc)", rowFilter);
                            if (sum_sl_nhap_gia0_dc == null || sum_sl_nhap_gia0_dc == System.DBNull.Value)
                                sum_sl_nhap_gia0_dc = (double)0;
                            arrHPT[i, k] = arrHPTNT[i, k] = -(double)sum_sl_nhap_gia0_dc;
                        }
                    }
                }

                // Only arrHPT is dumped, in three snapshots: as built, after forward elimination
                // and after back substitution.
                string strX = GiaiHPT.MatrixText(arrHPT, oma_khos);
                arr.Add(strX);

                // Both matrices receive the same row operations because their coefficient columns
                // are equal. BacThangDuoi must run first, because BacThangTren relies on zeros
                // below the diagonal.
                GiaiHPT.BacThangDuoi(arrHPT, oma_khos);
                GiaiHPT.BacThangDuoi(arrHPTNT, oma_khos);
                strX = GiaiHPT.MatrixText(arrHPT, oma_khos);
                arr.Add(strX);

                GiaiHPT.BacThangTren(arrHPT, oma_khos);
                GiaiHPT.BacThangTren(arrHPTNT, oma_khos);
                strX = GiaiHPT.MatrixText(arrHPT, oma_khos);
                arr.Add(strX);

                //write file
                try
                {
                    string text = string.Join("\n\n-------------------------------------------\n\n", arr.ToArray());

                    // The folder is created whether or not the flag is set, and the file is
                    // written only when ghiHePT is exactly "1". It has a .json name but holds the
                    // tab-separated text. Exceptions in this block are swallowed, so the result
                    // file below is still produced.
                    string pathStructFileHPT = System.IO.Path.GetTempPath() + "\\pelmetroLV\\HePT\\" + thang + nam + "\\";
                    if (!System.IO.Directory.Exists(pathStructFileHPT))
                        System.IO.Directory.CreateDirectory(pathStructFileHPT);

                    if (ghiHePT.Equals("1"))
                    {
                        pathStructFileHPT = System.IO.Path.GetTempPath() + "\\pelmetroLV\\HePT\\" + thang + nam + "\\" + structFile + ".json";
                        System.IO.File.WriteAllText(pathStructFileHPT, text);
                    }
                }
                catch (System.Exception)
                {
                }
                //write file
                string jsonResult = "";
                // After BacThangTren, the last column of row i holds item i's value, and it is 0
                // where the diagonal was 0.
                var rs = new System.Collections.Generic.List<System.Collections.Generic.Dictionary<string, object>>();
                for (int i = 0; i < oma_khos.Count; i++)
                {
                    var row = new System.Collections.Generic.Dictionary<string, object>();
                    row.Add("lot_nbr", oma_khos[i].lot_nbr);
                    row.Add("ma_vv", oma_khos[i].ma_vv);
                    row.Add("ma_kho", oma_khos[i].ma_kho);
                    row.Add("ma_vt", oma_khos[i].ma_vt);
                    row.Add("gia", arrHPT[i, oma_khos.Count]);
                    row.Add("gia_nt", arrHPTNT[i, oma_khos.Count]);
                    rs.Add(row);
                }

                jsonResult = Newtonsoft.Json.JsonConvert.SerializeObject(rs);

                string pathResultDir = System.IO.Path.GetTempPath() + "\\pelmetroLV\\Result\\" + thang + nam + "\\";
                if (!System.IO.Directory.Exists(pathResultDir))
                    System.IO.Directory.CreateDirectory(pathResultDir);

                string pathResult = System.IO.Path.GetTempPath() + "\\pelmetroLV\\Result\\" + thang + nam + "\\" + structFile + ".json";

                System.IO.File.WriteAllText(pathResult, jsonResult);

                //delete struct file
                pathStructFile = System.IO.Path.GetTempPath() + "\\pelmetroLV\\" + thang + nam + "\\" + structFile + ".json";
                // Reached only after the result was written, so any earlier exception leaves the
                // input file in place.
                System.IO.File.Delete(pathStructFile);
            }
            catch (System.Exception ex)
            {
                var e1 = ex;
                // Reports the first argument together with the exception message.
                System.Windows.MessageBox.Show(string.Format("ma vt: {0}, loi: {1}", e.Args[0], e1.Message));
            }
            finally
            {
                System.Windows.Application.Current.Shutdown();
            }
        }

        /// <summary>
        /// Doubles single quotes for DataTable filter literals, so "A'1" becomes "A''1". A null
        /// value is returned unchanged.
        /// </summary>
        private static string EscapeFilter(string value)
        {
            return value == null ? value : value.Replace("'", "''");
        }

        /// <summary>
        /// Reads the whole file and lets Json.NET build the table, which expects a JSON array of
        /// objects with one row per object. Json.NET picks each column's type from the JSON values,
        /// and that type decides whether the (double) casts above succeed.
        /// </summary>
        System.Data.DataTable ConvertJSONToDataTable(string uriJsonFile)
        {
            string jsonString = "";

            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            string line;

            using (System.IO.StreamReader reader = new System.IO.StreamReader(uriJsonFile))
            {
                while ((line = reader.ReadLine()) != null)
                {
                    sb.AppendLine(line);
                }
            }
            jsonString = sb.ToString();

            var dataTable = (System.Data.DataTable)Newtonsoft.Json.JsonConvert.DeserializeObject(jsonString, (typeof(System.Data.DataTable)));

            return dataTable;
        }
    }

    /// <summary>
    /// Holds the trimmed keys of one unknown. Its position in the list is its row and column index
    /// in the matrices.
    /// </summary>
    public class GroupItem
    {
        public string lot_nbr { get; set; }
        public string ma_vv { get; set; }
        public string ma_vt { get; set; }
        public string ma_kho { get; set; }
    }
}

/*
 * Reads invoice XML files into a DataSet and spreads invoice-level amounts over the line rows.
 * DeleteNodesAndGetNewPath prunes the XML document in two passes. CheckAndDeleteNode keeps only
 * branches that lead to a few known sections. DelUnusedNode then fills missing amount and tax tags
 * from TTKhac entries, after which it removes the TTKhac and DSCKS elements. ReadXml loads the
 * pruned temporary copy into a DataSet. Pb.Thue and Pb.Ck work on a DataSet whose table 0 holds
 * invoice rows and table 1 holds line rows, matched on hash_inv, with column names chosen from
 * Imex.Ma_ct; Thue first lets HKD subtract a reduction amount parsed from a note line.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using Microsoft.Win32;
using DalnoLio;
using static DalnoLio.Sys;
using LorlaNor;
using static DalnoLio.StartupBase;

namespace SeldaVia
{
    /// <summary>
    /// Static helpers with no instance state; the only shared inputs are Imex.Ma_ct and the Var
    /// rounding and format settings.
    /// </summary>
    public class Ult
    {
        /// <summary>
        /// Shared message box, created once with the program name; ReadXml uses it to report a file
        /// that cannot be loaded.
        /// </summary>
        internal static MsgBoxEx Msg = new MsgBoxEx("SeldaVia");

        /// <summary>
        /// Asks the user for XML files and returns their full paths.
        /// </summary>
        internal static string[] GetFiles()
        {
            OpenFileDialog oFile = new OpenFileDialog();
            oFile.Filter = "Xml files (*.xml)|*.xml";
            oFile.DefaultExt = "*.xml";
            oFile.RestoreDirectory = true;// Keep last file directory.
            oFile.Multiselect = true;
            // For these two document codes only one file may be picked, so callers get at most one
            // path.
            if (Imex.Ma_ct == "PNF"
                || Imex.Ma_ct == "HD5"
              ) oFile.Multiselect = false;
            // ShowDialog returns a nullable bool and only true counts, so cancelling returns an
            // empty array rather than null and callers can loop without a check.
            return oFile.ShowDialog() == true ? oFile.FileNames : new string[0];
        }

        /// <summary>
        /// Returns null for an empty name or a missing file, and also when any step of pruning or
        /// loading throws; in that last case the user is shown a message as well.
        /// </summary>
        public static DataSet ReadXml(string filename)
        {
            try
            {
                if (string.IsNullOrEmpty(filename) || !File.Exists(filename)) return null;

                // Xóa những node không cần thiết.
                filename = DeleteNodesAndGetNewPath(filename);

                // From here filename names the pruned temporary copy, so the user's file is never
                // modified.
                DataSet ds = new DataSet();
                // DataSet.ReadXml infers its tables from element nesting, so the earlier pruning
                // decides which tables and columns appear.
                ds.ReadXml(filename);
                // A fixed DataSetName gives every loaded set the same name, whatever the root
                // element was called.
                ds.DataSetName = "Inv";

                // Delete file
                try
                {
                    // A failed delete is ignored because the DataSet already holds the data.
                    File.Delete(filename);
                }
                catch (Exception)
                {
                }

                return ds;
            }
            catch (Exception)
            {
                // Any exception is reported as an invalid XML file, whatever its cause.
                Msg.Show(20, "Tệp XML không hợp lệ!");
            }
            return null;
        }

        /// <summary>
        /// Names of elements whose whole subtree survives pruning; matched case-sensitively, unlike
        /// the two lists below.
        /// </summary>
        private static string[] nodes = { "HHDVu", "TTChung", "NBan", "TToan" };
        /// <summary>
        /// Elements with these names are removed at any depth by DelUnusedNode, matched
        /// case-insensitively.
        /// </summary>
        private static string[] UnusedNames = "TTKhac;DSCKS".Split(';');
        /// <summary>
        /// Nodes with these names survive pruning whatever their node type; this is the first check
        /// made.
        /// </summary>
        private static string[] KeepNames = "MCCQT".Split(';');
        /// <summary>
        /// Works on an in-memory copy and returns the path of a new temporary file holding the
        /// pruned document; ReadXml deletes that file after loading it.
        /// </summary>
        internal static string DeleteNodesAndGetNewPath(string filename)
        {
            XmlDocument document = new XmlDocument();
            document.Load(filename);

            List<XmlNode> nodesToRemove = new List<XmlNode>();

            // Top-level children include the XML declaration and comments; these are not elements
            // and not in KeepNames, so they are dropped.
            foreach (XmlNode node in document.ChildNodes)
            {
                if (CheckAndDeleteNode(node) == false)
                {
                    nodesToRemove.Add(node);
                }
            }
            // Removal waits until enumeration is finished, because removing children while
            // iterating the live XmlNodeList would skip or break the loop.
            for (int i = 0; i < nodesToRemove.Count; i++)
            {
                document.RemoveChild(nodesToRemove[i]);
            }

            // This second pass runs only on what survived pruning, so the tag fixes only touch
            // retained sections.
            foreach (XmlNode node in document.ChildNodes)
            {
                DelUnusedNode(node);
            }

            // Update node, need to reload.
            string newFilename = Path.GetTempFileName();
            // Path.GetTempFileName has already created an empty file; Save overwrites it with the
            // pruned document.
            document.Save(newFilename);
            return newFilename;
        }
        /// <summary>
        /// Returns true when the node should stay, and strips the children that should not stay as
        /// a side effect. For example, in
        /// &lt;A&gt;&lt;B&gt;&lt;TTChung/&gt;&lt;/B&gt;&lt;C&gt;&lt;D/&gt;&lt;/C&gt;text&lt;/A&gt;,
        /// B stays because TTChung is listed, C returns false and is removed, and the text node is
        /// removed, so A returns true.
        /// </summary>
        internal static bool CheckAndDeleteNode(XmlNode node)
        {
            // A KeepNames match returns before any recursion, so its children, text included, stay
            // untouched.
            if ((from x in KeepNames
                 where x.Equals(node.Name, StringComparison.OrdinalIgnoreCase)
                 select true).Any())
            {
                return true;
            }

            // Text, whitespace and comment nodes under an element that is not kept are dropped
            // here.
            if (node.NodeType != XmlNodeType.Element) return false;

            // A listed section is kept whole and never recursed into, so nothing inside it is
            // pruned here.
            if ((from x in nodes
                 where x == node.Name
                 select true).Any()) return true;
            // is parent ?
            List<XmlNode> nodesToRemove = new List<XmlNode>();
            bool isAny = false, isRes = false;
            // Every child is visited even after one is found worth keeping, because each call also
            // prunes that child's own subtree.
            foreach (XmlNode childnode in node.ChildNodes)
            {
                isRes = CheckAndDeleteNode(childnode);
                if (isRes == false)
                {
                    nodesToRemove.Add(childnode);
                }
                if (isAny == false && isRes == true)
                {
                    isAny = true;
                }
            }
            for (int i = 0; i < nodesToRemove.Count; i++)
            {
                node.RemoveChild(nodesToRemove[i]);
            }
            // An element with no kept descendants, including an empty one, returns false and is
            // removed by its parent.
            return isAny;
        }
        /// <summary>
        /// Walks the pruned tree. On each element it applies the tag fixes for the element's own
        /// name and then removes unused children. It recurses into every child that is kept.
        /// </summary>
        internal static void DelUnusedNode(XmlNode node)
        {
            if (node.NodeType != XmlNodeType.Element) return;

            List<XmlNode> nodesToRemove = new List<XmlNode>();

            // The fixes run before the child loop below because they read the TTKhac child, which
            // that loop deletes; reversing the order would leave them nothing to read.
            switch (node.Name)
            {
                // The name match is exact and case-sensitive, and applies to an element of this
                // name at any depth.
                case "HHDVu":
                    CheckTienNode(node);
                    CheckThueNode(node);
                    break;
                case "TToan":
                    CheckTongTienNode(node);
                    break;
            }

            // Removed children are not recursed into; all others are cleaned in turn.
            foreach (XmlNode childnode in node.ChildNodes)
            {
                if ((from x in UnusedNames
                     where x.Equals(childnode.Name, StringComparison.OrdinalIgnoreCase)
                     select true).Any())
                {
                    nodesToRemove.Add(childnode);
                }
                else DelUnusedNode(childnode);
            }
            for (int i = 0; i < nodesToRemove.Count; i++)
            {
                node.RemoveChild(nodesToRemove[i]);
            }
        }

        /// <summary>
        /// Thuế suất nếu không có tag TThue thì lấy từ TTKhac:
        /// <TThue> DLieu khi TTruong = VATAmount hoặc TTruong = Tiền thuế
        /// </summary>
        /// <param name="node"></param>
        private static void CheckThueNode(XmlNode node)
        {
            // Any exception is swallowed, so a malformed entry leaves the node as it was and
            // loading continues.
            try
            {
                // An existing TThue always wins, even if it is empty.
                if ((from XmlNode x in node.ChildNodes
                     where x.Name.Equals("TThue", StringComparison.OrdinalIgnoreCase)
                     select true).Any())
                {
                    return;
                }
                XmlNode tTKhac = (from XmlNode x in node.ChildNodes
                                  where x.Name.Equals("TTKhac", StringComparison.OrdinalIgnoreCase)
                                  select x).FirstOrDefault();
                if (tTKhac == null) return;

                // Each TTKhac child is one entry holding a TTruong label and a DLieu value; only
                // the first entry that matches and has a DLieu is used.
                foreach (XmlNode tTinTKhac in tTKhac.ChildNodes)
                {
                    if ((from XmlNode x in tTinTKhac.ChildNodes
                         where x.Name.Equals("TTruong", StringComparison.OrdinalIgnoreCase) &&
                               (x.InnerText.Equals("VATAmount", StringComparison.OrdinalIgnoreCase) ||
                               x.InnerText.Equals("Tiền thuế", StringComparison.OrdinalIgnoreCase)
                               ) == true
                         select true).Any() == false)
                    {
                        continue;
                    }

                    XmlNode dLieu = (from XmlNode x in tTinTKhac.ChildNodes
                                     where x.Name.Equals("DLieu", StringComparison.OrdinalIgnoreCase)
                                     select x).FirstOrDefault();
                    if (dLieu == null)
                    {
                        continue;
                    }

                    // Create node and finish!
                    XmlElement element = node.OwnerDocument.CreateElement("TThue");
                    element.InnerText = dLieu.InnerText;

                    node.AppendChild(element);
                    return;
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Số tiền của sản phẩm (tag ThTien):
        /// Lấy từ TienTruocCK nếu có.
        /// Nếu không, khi có STCKhau thì lấy từ TTKhac:
        /// <Amount> DLieu khi TTruong = Amount
        /// hoặc cộng ThTien với STCKhau.
        /// </summary>
        /// <param name="node"></param>
        private static void CheckTienNode(XmlNode node)
        {
            // Rewrites ThTien only; if there is no ThTien element, nothing happens. Exceptions are
            // swallowed.
            try
            {
                XmlNode thTien = (from XmlNode x in node.ChildNodes
                                  where x.Name.Equals("ThTien", StringComparison.OrdinalIgnoreCase)
                                  select x).FirstOrDefault();
                if (thTien == null) return;

                XmlNode tienTruocCK = (from XmlNode x in node.ChildNodes
                                       where x.Name.Equals("TienTruocCK", StringComparison.OrdinalIgnoreCase)
                                       select x).FirstOrDefault();
                // TienTruocCK takes priority over everything below, even when the discount is
                // zero.
                if (tienTruocCK != null)
                {
                    thTien.InnerText = tienTruocCK.InnerText;
                    return;
                }

                XmlNode sTCKhau = (from XmlNode x in node.ChildNodes
                                   where x.Name.Equals("STCKhau", StringComparison.OrdinalIgnoreCase)
                                   select x).FirstOrDefault();
                if (sTCKhau == null) return;

                decimal stck = Mapping.ToDec(sTCKhau.InnerText);
                // A missing or zero discount leaves ThTien as it is, so the Amount entry is
                // consulted only when a discount exists.
                if (stck == decimal.Zero) return;

                XmlNode tTKhac = (from XmlNode x in node.ChildNodes
                                  where x.Name.Equals("TTKhac", StringComparison.OrdinalIgnoreCase)
                                  select x).FirstOrDefault();
                decimal amount;
                if (tTKhac != null)
                {
                    // The first Amount entry with a DLieu replaces ThTien as text and ends the
                    // method before the fallback sum.
                    foreach (XmlNode tTinTKhac in tTKhac.ChildNodes)
                    {
                        if ((from XmlNode x in tTinTKhac.ChildNodes
                             where x.Name.Equals("TTruong", StringComparison.OrdinalIgnoreCase) &&
                                   x.InnerText.Equals("Amount", StringComparison.OrdinalIgnoreCase)
                             select true).Any() == false)
                        {
                            continue;
                        }

                        XmlNode dLieu = (from XmlNode x in tTinTKhac.ChildNodes
                                         where x.Name.Equals("DLieu", StringComparison.OrdinalIgnoreCase)
                                         select x).FirstOrDefault();
                        if (dLieu == null)
                        {
                            continue;
                        }

                        thTien.InnerText = dLieu.InnerText;
                        return;
                    }
                }
                // Fallback when there is no usable Amount entry: for example, ThTien 900 and
                // STCKhau 100 become 1000. string.Format uses the current culture for the decimal
                // separator.
                amount = Mapping.ToDec(thTien.InnerText);
                thTien.InnerText = string.Format("{0}", (amount + stck));
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Tổng tiền chưa thuế (tag TgTCThue):
        /// Lấy từ TTKhac: <TotalSaleAmount> DLieu khi TTruong = TotalSaleAmount
        /// </summary>
        /// <param name="node"></param>
        private static void CheckTongTienNode(XmlNode node)
        {
            try
            {
                // Only TgTCThue is changed, and only when a TotalSaleAmount entry with a DLieu
                // exists; otherwise the tag keeps its value.
                XmlNode tgTCThue = (from XmlNode x in node.ChildNodes
                                    where x.Name.Equals("TgTCThue", StringComparison.OrdinalIgnoreCase)
                                    select x).FirstOrDefault();
                if (tgTCThue == null) return;

                XmlNode tTKhac = (from XmlNode x in node.ChildNodes
                                  where x.Name.Equals("TTKhac", StringComparison.OrdinalIgnoreCase)
                                  select x).FirstOrDefault();
                XmlNode tTCKTMai = (from XmlNode x in node.ChildNodes
                                    where x.Name.Equals("TTCKTMai", StringComparison.OrdinalIgnoreCase)
                                    select x).FirstOrDefault();
                if (tTKhac != null)
                {
                    foreach (XmlNode tTinTKhac in tTKhac.ChildNodes)
                    {
                        if ((from XmlNode x in tTinTKhac.ChildNodes
                             where x.Name.Equals("TTruong", StringComparison.OrdinalIgnoreCase) &&
                                   x.InnerText.Equals("TotalSaleAmount", StringComparison.OrdinalIgnoreCase)
                             select true).Any() == false)
                        {
                            continue;
                        }

                        XmlNode dLieu = (from XmlNode x in tTinTKhac.ChildNodes
                                         where x.Name.Equals("DLieu", StringComparison.OrdinalIgnoreCase)
                                         select x).FirstOrDefault();
                        if (dLieu == null)
                        {
                            continue;
                        }

                        tgTCThue.InnerText = dLieu.InnerText;
                        return;
                    }
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Does nothing unless isUpdate is set. It expects at least two column names: the first
        /// gets t_ck added and the second gets t_ck_nt added, on every row of table 0.
        /// </summary>
        public static void CalculateSubtotal(DataSet ds, bool isUpdate, params string[] cols)
        {
            if (!isUpdate) return;
            try
            {
                foreach (DataRow row in ds.Tables[0].Rows)
                {
                    string colt_tien = cols[0],
                           coltien = cols[1];
                    // For example, a total of 900 with t_ck 100 becomes 1000. Any exception stops
                    // the loop silently, leaving the rows already processed updated.
                    row[colt_tien] = row[colt_tien].ToDec() + row["t_ck"].ToDec();
                    row[coltien] = row[coltien].ToDec() + row["t_ck_nt"].ToDec();
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Renumbers stt_rec0 on every row, in every given table, whose trimmed stt_rec equals
        /// sttRec; null tables are skipped.
        /// </summary>
        internal static void ReorderSttrec0(string sttRec, params DataTable[] dtSrc)
        {
            sttRec = sttRec.Trim();
            foreach (DataTable item in dtSrc)
            {
                if (item == null) continue;
                // Rows come in DataView order, which with no sort set is table order; detached and
                // deleted rows are excluded so they take no number.
                DataRowView[] drs = new DataView(item).Cast<DataRowView>().
                                    Where(x =>
                                    {
                                        if (x.Row.RowState == DataRowState.Detached ||
                                            x.Row.RowState == DataRowState.Deleted) return false;
                                        return x["stt_rec"].ToString().Trim() == sttRec;
                                    }).ToArray();
                if (drs.Length == 0) continue;
                for (int i = 0; i < drs.Length; i++)
                {
                    // Numbering starts at 1 for each table, so three matching rows receive
                    // M_FORMAT_STT_REC0 formatted with 1, 2 and 3.
                    drs[i]["stt_rec0"] = string.Format(Var.M_FORMAT_STT_REC0, (i + 1));
                }
            }
        }

        /// <summary>
        /// Returns the MD5 of the file's bytes as 32 lowercase hex characters. It returns an empty
        /// string for an empty name, and when no such file exists it hands the name itself to
        /// Sys.Data.GetMd5Hash.
        /// </summary>
        public static string GetInvHash(string fileName)
        {
            if (string.IsNullOrEmpty(fileName)) return "";
            if (!File.Exists(fileName)) return Sys.Data.GetMd5Hash(fileName);

            using (FileStream stream = new FileStream(fileName, FileMode.Open, FileAccess.Read))
            {
                var md5 = new MD5CryptoServiceProvider();
                byte[] checksum = md5.ComputeHash(stream);
                stream.Close();
                StringBuilder stb = new StringBuilder();
                // MD5 yields 16 bytes, and each is written as two lowercase hex digits.
                for (int i = 0; i < checksum.Length; i++)
                {
                    stb.Append(checksum[i].ToString("x2"));
                }
                return stb.ToString();
            }
        }

        /// <summary>
        /// Allocation steps that spread an invoice-level amount over the invoice's line rows,
        /// adding the rounding remainder to a single row.
        /// </summary>
        internal class Pb
        {
            /// <summary>
            /// Thuế suất
            /// </summary>
            /// <param name="ds"></param>
            internal static void Thue(DataSet ds)
            {
                // Selects which total and line amount columns to use for the current document
                // code; codes not listed leave the data unchanged.
                switch (Imex.Ma_ct)
                {
                    case "PNA":
                    case "PNB":
                    case "PNC":
                    case "PNG":
                    case "PN3":
                        Thue(ds, "t_tien0", "tien0", "thue_suati", "ma_thue_i");
                        return;
                    case "PN1":
                        Thue(ds, "t_tien", "tien", "thue_suati", "ma_thue_i");
                        return;
                    case "PNF":
                    case "HD5":
                        Thue(ds, "t_tien2", "tien2", "thue_suati", "ma_thue_i");
                        return;
                    case "BN1":
                    case "PC1":
                    case "PN2":
                    case "PK1":
                    case "PN9":
                        Thue(ds, "t_tien", "tien", "thue_suati", "ma_thue_i");
                        return;
                    default:
                        return;
                }
            }

            /// <summary>
            /// Requires at least two tables and at least one line row. Lines are matched to their
            /// invoice by hash_inv.
            /// </summary>
            internal static void Thue(DataSet ds, string colt_tien, string coltien, string colts, string colmats)
            {
                if (ds == null || ds.Tables.Count < 2 || ds.Tables[1].Rows.Count == 0) return;

                // The HKD reduction is applied first, so tax shares are computed from the reduced
                // line amounts.
                HKD.Pb(ds, colt_tien, coltien);
                DataRow[] rowsi = null;
                string nt0 = null, hash_inv = null;
                decimal tien = decimal.Zero, thue = decimal.Zero, tien_khac = decimal.Zero, ck = decimal.Zero;
                decimal divideThue = decimal.Zero, tiens = decimal.Zero;
                decimal temp = decimal.Zero;
                foreach (DataRow dri in ds.Tables[0].Rows)
                {
                    nt0 = dri["ma_nt"].ToString().Trim();
                    tien = dri[colt_tien].ToDec();
                    thue = dri["t_thue"].ToDec();
                    // Invoices with a zero total or zero tax are skipped.
                    if (tien == decimal.Zero || thue == decimal.Zero) continue;

                    hash_inv = dri["hash_inv"].ToString();

                    rowsi = ds.Tables[1].Rows.Cast<DataRow>()
                        .Where(x => x["hash_inv"].ToString() == hash_inv)
                        .ToArray();

                    // Tax is distributed only when no line yet carries tax or a rate; if any line
                    // already has one, the invoice is left as it is.
                    if (rowsi.Length == 0 || rowsi.Any(x => x["thue"].ToDec() != decimal.Zero || x[colts].ToDec() != decimal.Zero))
                    {
                        continue;
                    }

                    // The base sums only lines whose trimmed tax code is not "00", and those lines
                    // receive no share.
                    tien = rowsi.Where(a => a[colmats].ToString().Trim() != "00").Select(b => b[coltien].ToDec()).Sum();
                    if (tien == decimal.Zero) continue;

                    // The sua_thue flag is set only if the column exists, while sua_tien is
                    // written without a check for PN2.
                    if (ds.Tables[0].Columns.Contains("sua_thue")) dri["sua_thue"] = 1;
                    if (Imex.Ma_ct == "PN2") dri["sua_tien"] = 1;

                    divideThue = (decimal)(1.0 / rowsi.Length);
                    tiens = decimal.Zero;
                    foreach (DataRow drx in rowsi)
                    {
                        if (drx[colmats].ToString().Trim() == "00") continue;

                        tien_khac = drx[coltien].ToDec();
                        ck = drx["ck"].ToDec();
                        // Each share is (line amount − line ck) / base. With tax 100 and lines of
                        // 600 and 400 without ck, they get 60 and 40; amounts are rounded with
                        // M_ROUND for M_MA_NT0 and with M_ROUND_NT otherwise.
                        divideThue = (tien_khac - ck) / tien;
                        if (nt0 == M_MA_NT0) drx["thue"] = temp = (thue * divideThue).Round(Var.M_ROUND);
                        else drx["thue"] = temp = (thue * divideThue).Round(Var.M_ROUND_NT);

                        tiens += temp;
                    }
                    // The remainder, tax minus the sum of the rounded shares, goes to the row with
                    // the largest tax, the first such row on ties. For example, tax 10 over three
                    // equal lines rounded to whole units gives 3, 3, 3, and the first row becomes
                    // 4.
                    var drItem = rowsi.OrderByDescending(a => a["thue"].ToDec()).FirstOrDefault();
                    drItem["thue"] = drItem["thue"].ToDec() + (thue - tiens);
                }
            }

            /// <summary>
            /// Same document-code mapping as Thue, applied to the discount allocation.
            /// </summary>
            internal static void Ck(DataSet ds)
            {
                switch (Imex.Ma_ct)
                {
                    case "PNA":
                    case "PNB":
                    case "PNC":
                    case "PNG":
                    case "PN3":
                        Ck(ds, "t_tien0", "tien0");
                        return;
                    case "PN1":
                        Ck(ds, "t_tien", "tien");
                        return;
                    case "PNF":
                    case "HD5":
                        Ck(ds, "t_tien2", "tien2");
                        return;
                    case "BN1":
                    case "PC1":
                    case "PN2":
                    case "PK1":
                    case "PN9":
                        Ck(ds, "t_tien", "tien");
                        return;
                    default:
                        return;
                }
            }

            /// <summary>
            /// Chiết khấu
            /// </summary>
            /// <param name="ds"></param>
            /// <param name="colt_tien"></param>
            /// <param name="coltien"></param>
            internal static void Ck(DataSet ds, string colt_tien, string coltien)
            {
                // Spreads any part of the invoice discount t_ck that the lines' ck values do not
                // yet cover. It requires two tables and at least one line row.
                if (ds == null || ds.Tables.Count < 2 || ds.Tables[1].Rows.Count == 0) return;

                string nt0 = null;
                DataRow[] dres = null;
                decimal ck = decimal.Zero, ck2 = decimal.Zero;
                decimal tien = decimal.Zero, tien_nt = decimal.Zero;
                decimal t_ck = decimal.Zero;
                string hash_inv = null;

                foreach (DataRow dri in ds.Tables[0].Rows)
                {
                    nt0 = dri["ma_nt"].ToString().Trim();
                    tien = dri[colt_tien].ToDec();
                    t_ck = dri["t_ck"].ToDec();
                    if (tien == decimal.Zero || t_ck == decimal.Zero) continue;

                    hash_inv = dri["hash_inv"].ToString();

                    dres = ds.Tables[1].Rows.Cast<DataRow>().Where(x => x["hash_inv"].ToString() == hash_inv)
                        .ToArray();
                    if (dres.Length == 0) continue;

                    ck = dres.Sum(x => x["ck"].ToDec());
                    // The header total is replaced by the sum of the line amounts, which then
                    // becomes the base for the shares.
                    tien = dres.Sum(x => x[coltien].ToDec());
                    // Lines whose ck values already add up to t_ck are left alone, so running this
                    // again changes nothing.
                    if (t_ck == ck) continue;

                    // sua_tien is written without checking for the column; co_ck is written only
                    // when the column exists.
                    dri["sua_tien"] = 1;
                    if (ds.Tables[0].Columns.Contains("co_ck")) dri["co_ck"] = 1;

                    ck2 = (decimal)(1.0 / dres.Length);
                    decimal _ck = decimal.Zero, t_tien_x = decimal.Zero;

                    foreach (DataRow dr in dres)
                    {
                        tien_nt = dr[coltien].ToDec();

                        // Each line gets (t_ck − ck) × line amount / base. For example, a missing
                        // 100 over lines of 300 and 700 adds 30 and 70, rounded as in Thue.
                        ck2 = tien_nt / tien;
                        if (nt0 == M_MA_NT0) _ck = ((t_ck - ck) * ck2).Round(Var.M_ROUND);
                        else _ck = ((t_ck - ck) * ck2).Round(Var.M_ROUND_NT);

                        dr["ck"] = dr["ck"].ToDec() + _ck;
                        // tt is recomputed as amount − ck + thue, so it reflects tax already on
                        // the line.
                        dr["tt"] = tien_nt - dr["ck"].ToDec() + dr["thue"].ToDec();
                        t_tien_x += _ck;
                    }

                    // The rounding remainder goes to the row with the largest ck, and that row's
                    // tt is recomputed to match.
                    var drItem = dres.OrderByDescending(a => a["ck"].ToDec()).FirstOrDefault();
                    drItem["ck"] = drItem["ck"].ToDec() + (t_ck - ck - t_tien_x);
                    drItem["tt"] = drItem[coltien].ToDec() - drItem["ck"].ToDec() + drItem["thue"].ToDec();
                }
            }
        }

        /// <summary>
        /// Detects an invoice whose note line states a reduction amount, and subtracts that amount
        /// from the other lines in proportion to their size.
        /// </summary>
        private class HKD
        {
            public bool IsHKD { get; set; }
            public string Ma_nt { get; set; }
            public decimal T_tien { get; set; }
            public decimal Tien_giam { get; set; }

            private HKD()
            {
            }

            DataRow[] Rows = null;

            /// <summary>
            /// Always returns an object; IsHKD stays false unless every check below passes.
            /// </summary>
            internal static HKD Create(string ma_nt, decimal t_tien, DataRow[] rows)
            {
                HKD ret = new HKD();
                ret.IsHKD = false;
                ret.Ma_nt = ma_nt;
                ret.T_tien = t_tien;

                if (rows == null || rows.Length == 0) return ret;
                ret.Rows = rows;

                DataTable dt = rows[0].Table;
                if (dt.Columns.Contains("ten_vt_inv") == false) return ret;

                // Uses only the first line with tchat "4" whose trimmed, lowercased ten_vt_inv
                // contains "đã giảm".
                string note = rows.Cast<DataRow>().Where(x => x["tchat"].ToString() == "4")
                    .Select(a => a["ten_vt_inv"].ToString().Trim().ToLower()).FirstOrDefault(b => b.Contains("đã giảm"));
                if (string.IsNullOrEmpty(note)) return ret;
                // The note must also contain both of these phrases, otherwise nothing is reduced.
                if (!note.Contains("tương ứng") || !note.Contains("mức tỷ lệ")) return ret;

                // Captures the shortest text between "đã giảm" plus whitespace and the next
                // whitespace before "đồng".
                string regexStr = @"(?<=đã giảm\s+)(.*?)(?=\s+đồng)";
                Match m = Regex.Match(note, regexStr, RegexOptions.IgnoreCase);
                if (m.Success == false) return ret;

                NumberFormatInfo dsx = SysObj.SysCultureInfo.NumberFormat;
                string val = m.Value.Trim();
                decimal tien_giam = decimal.Zero;
                // Parsed with SysObj.SysCultureInfo's number format, so group and decimal
                // separators follow that culture. If parsing fails, Tien_giam is 0 but IsHKD is
                // still set true.
                decimal.TryParse(val, NumberStyles.Number, dsx, out tien_giam);

                ret.IsHKD = true;
                ret.Tien_giam = tien_giam;

                return ret;
            }

            /// <summary>
            /// Subtracts Tien_giam from the line amounts in proportion to each line's share, and
            /// must be called only after Create has set Rows.
            /// </summary>
            private void Pb(string coltien)
            {
                // The base total includes the note lines, although those lines are skipped below
                // and take no part of the reduction.
                decimal tien_nt = Rows.Select(b => b[coltien].ToDec()).Sum();
                if (tien_nt == decimal.Zero) return;

                decimal divideTien = (decimal)(1.0 / Rows.Length),
                    tien_khac = decimal.Zero,
                    giam = decimal.Zero,
                    temps = decimal.Zero;
                foreach (DataRow drx in Rows)
                {
                    if (drx["tchat"].ToString() == "4") continue;

                    tien_khac = drx[coltien].ToDec();
                    divideTien = tien_khac / tien_nt;
                    if (tien_khac == 0) continue;

                    // For example, a reduction of 100 over lines of 600 and 400 with a base of
                    // 1000 takes 60 and 40, rounded with M_ROUND for M_MA_NT0 and with M_ROUND_NT
                    // otherwise.
                    if (Ma_nt == M_MA_NT0) temps = (Tien_giam * divideTien).Round(Var.M_ROUND);
                    else temps = (Tien_giam * divideTien).Round(Var.M_ROUND_NT);
                    drx[coltien] = tien_khac - temps;

                    giam += temps;
                }
                // The row with the largest amount after the reduction receives Tien_giam minus the
                // sum of the rounded parts, added to its amount.
                var drItem = Rows.OrderByDescending(a => a[coltien].ToDec()).FirstOrDefault();
                drItem[coltien] = drItem[coltien].ToDec() + (Tien_giam - giam);
            }

            /// <summary>
            /// For each invoice row with a nonzero total, gathers its lines by hash_inv and applies
            /// the reduction only when Create recognises the note.
            /// </summary>
            internal static void Pb(DataSet ds, string colt_tien, string coltien)
            {
                foreach (DataRow row in ds.Tables[0].Rows)
                {
                    string nt0 = row["ma_nt"].ToString().Trim();
                    string hash_inv = row["hash_inv"].ToString();
                    decimal tien = row[colt_tien].ToDec();
                    if (tien == 0) continue;

                    var rows = ds.Tables[1].Rows.Cast<DataRow>().Where(x => x["hash_inv"].ToString() == hash_inv).ToArray();
                    if (rows.Length == 0) continue;

                    var hkd = Create(nt0, tien, rows);
                    if (hkd.IsHKD == false) continue;

                    hkd.Pb(coltien);
                }
            }
        }
    }
}

/*
 * Loads XML files picked by the user into a DataSet after cutting each document down to a few
 * named sections. It then spreads header tax and discount totals across the detail rows. ReadXml
 * calls DeleteNodesAndGetNewPath, which first drops every branch that leads to no kept element
 * (CheckAndDeleteNode) and then removes unwanted children inside what is left (DelUnusedNode).
 * Before those TTKhac blocks are removed, two values are copied out of them. The Pb methods treat
 * table 0 as header rows and table 1 as detail rows, matched on hash_inv. The shared value
 * Imex.Ma_ct sets both the dialog mode and the amount columns Pb uses.
 */
using JalroTra;
using static JalroTra.Sys;
using LorlaNor;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Data;
using System.Xml;
using Microsoft.Win32;
using System.Security.Cryptography;

namespace TordaZo
{
     public class Ult
    {
        /// <summary>
        /// Shared message box; ReadXml uses it to report an XML file that cannot be processed.
        /// </summary>
        internal static MsgBoxEx Msg = new MsgBoxEx("TordaZo");

        /// <summary>
        /// CheckAndDeleteNode keeps elements with these names, with their whole subtree, comparing
        /// names case-sensitively.
        /// </summary>
        static string[] nodes = new[] { "HHDVu", "TTChung", "NBan", "TToan" };
        /// <summary>
        /// DelUnusedNode removes children with these names, ignoring case, at any depth of the
        /// pruned document.
        /// </summary>
        private static string[] UnusedNames = "TTKhac;DSCKS".Split(';');
        /// <summary>
        /// CheckAndDeleteNode keeps nodes with these names, ignoring case, whatever their node
        /// type.
        /// </summary>
        private static string[] KeepNames = "MCCQT".Split(';');

        /// <summary>
        /// Returns the paths chosen in a dialog filtered to .xml files, or an empty array if the
        /// user cancels. Several files may be picked unless Imex.Ma_ct is PNF or HD5.
        /// </summary>
        internal static string[] GetFiles()
        {
            var ofd = new OpenFileDialog();
            ofd.Filter = "Xml files (*.xml)|*.xml";
            ofd.DefaultExt = "*.xml";
            ofd.RestoreDirectory = true;
            ofd.Multiselect = true;
            if (Imex.Ma_ct == "PNF" || Imex.Ma_ct == "HD5")
            {
                ofd.Multiselect = false;
            }
            // ShowDialog returns a nullable bool, so comparing it with true treats both false and
            // null as a cancel.
            if (ofd.ShowDialog() != true) return new string[0];
            return ofd.FileNames;
        }

        /// <summary>
        /// Returns null for an empty or missing path. It also returns null on any failure while
        /// pruning or parsing, after showing a message box. The DataSet is read from the pruned
        /// temp copy.
        /// </summary>
        public static DataSet ReadXml(string filename)
        {
            try
            {
                if (string.IsNullOrEmpty(filename) || !File.Exists(filename)) return null;
                filename = DeleteNodesAndGetNewPath(filename);
                var ds = new DataSet();
                ds.ReadXml(filename);
                ds.DataSetName = "Inv";
                // The temp copy is only needed for loading, so it is deleted at once. A failed
                // delete is ignored so the loaded DataSet is still returned.
                try
                {
                    File.Delete(filename);
                }
                catch (Exception)
                {
                }
                return ds;
            }
            catch (Exception)
            {
                Msg.Show(20, "Tệp XML không hợp lệ!");
            }
            return null;
        }

        /// <summary>
        /// The pruned copy is written to a new file in the temp folder, so the source
        /// file is not touched. Each call gets its own temp path.
        /// </summary>
        internal static string DeleteNodesAndGetNewPath(string filename)
        {
            XmlDocument xDoc = new XmlDocument();
            xDoc.Load(filename);
            var lst = new List<XmlNode>();
            // Top-level nodes that are not elements, such as the XML declaration or comments, get
            // false from CheckAndDeleteNode unless named MCCQT, so they are dropped. A root that
            // holds no kept element is dropped as well.
            foreach (XmlNode node in xDoc.ChildNodes)
            {
                if (!CheckAndDeleteNode(node))
                {
                    lst.Add(node);
                }
            }
            // Nodes are removed in a second pass, because removing them inside the foreach would
            // change the ChildNodes list being walked.
            for (int i = 0; i < lst.Count; i++)
            {
                xDoc.RemoveChild(lst[i]);
            }
            // DelUnusedNode runs only after pruning, so it sees just the kept structure.
            foreach (XmlNode node in xDoc.ChildNodes)
            {
                DelUnusedNode(node);
            }

            var newFilePath = Path.GetTempFileName();
            xDoc.Save(newFilePath);
            return newFilePath;
        }

        /// <summary>
        /// Returns true when the node should stay. A node named in KeepNames, or an element named
        /// exactly as in nodes, is kept without being descended into. Any other non-element is
        /// dropped. Any other element stays only if at least one child stays, and its dropped
        /// children are removed in place. Example: for
        /// &lt;A&gt;&lt;B&gt;x&lt;/B&gt;&lt;TTChung/&gt;&lt;/A&gt;, the text in B is dropped, so B
        /// returns false and is removed. TTChung returns true, so A keeps only TTChung and returns
        /// true.
        /// </summary>
        internal static bool CheckAndDeleteNode(XmlNode node)
        {
            if (KeepNames.Any(x => x.Equals(node.Name, StringComparison.OrdinalIgnoreCase)))
            {
                return true;
            }
            if (node.NodeType != XmlNodeType.Element) return false;
            if (nodes.Any(x => x == node.Name))
            {
                return true;
            }
            // lst collects the children to remove. res turns true at the first kept child, and
            // later false results from other children never reset it.
            var lst = new List<XmlNode>();
            var res = false;
            var bchildres = false;
            foreach (XmlNode child in node.ChildNodes)
            {
                bchildres = CheckAndDeleteNode(child);
                if (!bchildres) lst.Add(child);
                if (!res)
                {
                    if (bchildres) res = true;
                }
            }
            for (int i = 0; i < lst.Count; i++)
            {
                node.RemoveChild(lst[i]);
            }
            return res;
        }

        /// <summary>
        /// Walks the elements left after pruning and removes each child named in UnusedNames.
        /// Removed children are not descended into; every other child is handled recursively.
        /// </summary>
        internal static void DelUnusedNode(XmlNode node)
        {
            if (node.NodeType != XmlNodeType.Element) return;
            var lst = new List<XmlNode>();
            // The HHDVu copies must run before the loop below, because they read the TTKhac child
            // that the loop then removes.
            if (node.Name == "HHDVu")
            {
                CheckTienNode(node);
                CheckThueNode(node);
            }
            foreach (XmlNode childnode in node.ChildNodes)
            {
                if (UnusedNames.Any(x => x.Equals(childnode.Name, StringComparison.OrdinalIgnoreCase)))
                {
                    lst.Add(childnode);
                }
                else
                {
                    DelUnusedNode(childnode);
                }
            }
            for (int i = 0; i < lst.Count; i++)
            {
                node.RemoveChild(lst[i]);
            }
        }

        /// <summary>
        /// Adds a TThue child to an HHDVu element that has none. It searches only the first TTKhac
        /// child, taking each of its children as an entry with a TTruong label and a DLieu value.
        /// The first entry labelled VATAmount or Tiền thuế, ignoring case, that has a DLieu
        /// supplies the text; a matching entry without DLieu is passed over. Any exception stops
        /// the search, and the element stays as it is.
        /// </summary>
        private static void CheckThueNode(XmlNode node)
        {
            try
            {
                if (node.ChildNodes.Cast<XmlNode>().Any(x => x.Name.Equals("TThue", StringComparison.OrdinalIgnoreCase)))
                {
                    return;
                }
                var ttkhac = node.ChildNodes.Cast<XmlNode>().FirstOrDefault(x => x.Name.Equals("TTKhac", StringComparison.OrdinalIgnoreCase));
                if (ttkhac == null)
                {
                    return;
                }
                foreach (XmlNode n in ttkhac.ChildNodes)
                {
                    if (n.ChildNodes.Cast<XmlNode>().Any(x => x.Name.Equals("TTruong", StringComparison.OrdinalIgnoreCase) && ((x.InnerText.Equals("VATAmount", StringComparison.OrdinalIgnoreCase))
                        || x.InnerText.Equals("Tiền thuế", StringComparison.OrdinalIgnoreCase))))
                    {
                        var dlieu = n.ChildNodes.Cast<XmlNode>().FirstOrDefault(x => x.Name.Equals("DLieu", StringComparison.OrdinalIgnoreCase));
                        if (dlieu != null)
                        {
                            var newel = node.OwnerDocument.CreateElement("TThue");
                            newel.InnerText = dlieu.InnerText;
                            node.AppendChild(newel);
                            return;
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Works like CheckThueNode, but fills TienTruocCK from the entry labelled Amount, and
        /// leaves an existing TienTruocCK alone.
        /// </summary>
        private static void CheckTienNode(XmlNode node)
        {
            try
            {
                if (node.ChildNodes.Cast<XmlNode>().Any(x => x.Name.Equals("TienTruocCK", StringComparison.OrdinalIgnoreCase)))
                {
                    return;
                }
                var ttkhac = node.ChildNodes.Cast<XmlNode>().FirstOrDefault(x => x.Name.Equals("TTKhac", StringComparison.OrdinalIgnoreCase));
                if (ttkhac == null)
                {
                    return;
                }
                foreach (XmlNode n in ttkhac.ChildNodes)
                {
                    if (n.ChildNodes.Cast<XmlNode>().Any(x => x.Name.Equals("TTruong", StringComparison.OrdinalIgnoreCase) && ((x.InnerText.Equals("Amount", StringComparison.OrdinalIgnoreCase)))))
                    {
                        var dlieu = n.ChildNodes.Cast<XmlNode>().FirstOrDefault(x => x.Name.Equals("DLieu", StringComparison.OrdinalIgnoreCase));
                        if (dlieu != null)
                        {
                            var newel = node.OwnerDocument.CreateElement("TienTruocCK");
                            newel.InnerText = dlieu.InnerText;
                            node.AppendChild(newel);
                            return;
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }


        /// <summary>
        /// Edits the imported DataSet in place. Rows in table 0 are matched to their rows in table
        /// 1 by equal hash_inv strings.
        /// </summary>
        internal class Pb
        {
            /// <summary>
            /// Picks the header total column, the line amount column and the tax rate column from
            /// Imex.Ma_ct. Any code not listed leaves the data unchanged.
            /// </summary>
            internal static void Thue(DataSet ds)
            {
                switch (Imex.Ma_ct)
                {
                    case "PNA":
                    case "PNB":
                    case "PNC":
                    case "PNG":
                    case "PN3":
                        Thue(ds, "t_tien0", "tien0", "thue_suati");
                        break;
                    case "PN1":
                        Thue(ds, "t_tien", "tien", "thue_suati");
                        break;
                    case "PNF":
                    case "HD5":
                        Thue(ds, "t_tien2", "tien2", "thue_suati");
                        break;
                    case "BN1":
                    case "PC1":
                    case "PN2":
                    case "PK1":
                        Thue(ds, "t_tien", "tien", "thue_suati");
                        break;
                }
            }

            /// <summary>
            /// Splits each header's t_thue over its lines by the share (line amount - ck) / header
            /// total. This is done only where the total and t_thue are nonzero, and no line has a
            /// nonzero thue or tax rate. Rounding uses M_ROUND when the trimmed ma_nt equals
            /// M_MA_NT0, and M_ROUND_NT otherwise.
            /// </summary>
            internal static void Thue(DataSet ds, string colt_tien, string coltien, string colts)
            {
                if (ds == null || ds.Tables.Count == 0 || ds.Tables[1].Rows.Count == 0) return;
                foreach (DataRow dr in ds.Tables[0].Rows)
                {
                    var ma_nt = dr["ma_nt"].ToString().Trim();
                    var t_tien = JalroTra.Sys.Data.ToDec(dr[colt_tien]);
                    var t_thue = JalroTra.Sys.Data.ToDec(dr["t_thue"]);
                    if (t_tien == 0 || t_thue == 0) continue;

                    var hash_inv = dr["hash_inv"].ToString();
                    var drs = ds.Tables[1].Rows.Cast<DataRow>().Where(x => x["hash_inv"].ToString() == hash_inv).ToArray();
                    if (drs.Length == 0) continue;

                    if (drs.Any(x => JalroTra.Sys.Data.ToDec(x["thue"]) != 0 || JalroTra.Sys.Data.ToDec(x[colts]) != 0)) continue;

                    // sua_thue is set only if the column exists. PN2 writes sua_tien without that
                    // check, so the column must exist for PN2.
                    if (ds.Tables[0].Columns.Contains("sua_thue"))
                    {
                        dr["sua_thue"] = 1;
                    }
                    if (Imex.Ma_ct == "PN2")
                    {
                        dr["sua_tien"] = 1;
                    }
                    var heso = (decimal)(1.0 / drs.Length);
                    var tien = 0m;
                    var ck = 0m;
                    var thue = 0m;
                    var tongthue = 0m;
                    foreach (DataRow dr2 in drs)
                    {
                        tien = JalroTra.Sys.Data.ToDec(dr2[coltien]);
                        ck = JalroTra.Sys.Data.ToDec(dr2["ck"]);
                        heso = (tien - ck) / t_tien;
                        if (ma_nt == JalroTra.StartupBase.M_MA_NT0)
                        {
                            dr2["thue"] = thue = SysFunc.Round(t_thue * heso, JalroTra.Sys.Var.M_ROUND);
                        }
                        else
                        {
                            dr2["thue"] = thue = SysFunc.Round(t_thue * heso, JalroTra.Sys.Var.M_ROUND_NT);
                        }
                        tongthue += thue;
                    }
                    // Rounding can leave a remainder, which is added to the line with the largest
                    // thue (the first such line on a tie) so the lines add up exactly to t_thue.
                    // Example with rounding to whole units: t_thue 100 over three lines of 100 and
                    // a total of 300 gives 33 each, a sum of 99, so the first line becomes 34.
                    var thuemax = drs.OrderByDescending(a => JalroTra.Sys.Data.ToDec(a["thue"])).FirstOrDefault();
                    thuemax["thue"] = JalroTra.Sys.Data.ToDec(thuemax["thue"]) + (t_thue - tongthue);
                }
            }

            /// <summary>
            /// Column choice matches Thue(DataSet) without the tax rate column, and PN9 is also
            /// handled here.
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
                        break;
                    case "PN1":
                        Ck(ds, "t_tien", "tien");
                        break;
                    case "PNF":
                    case "HD5":
                        Ck(ds, "t_tien2", "tien2");
                        break;
                    case "BN1":
                    case "PC1":
                    case "PN2":
                    case "PK1":
                    case "PN9":
                        Ck(ds, "t_tien", "tien");
                        break;
                }
            }
            /// <summary>
            /// For each header with a nonzero total and t_ck, the part of t_ck not yet on the lines
            /// is shared out by each line's amount over the sum of line amounts. The header total
            /// is used only for that nonzero test. Unlike Thue, lines that already carry ck are not
            /// skipped; their ck is topped up.
            /// </summary>
            internal static void Ck(DataSet ds, string colt_tien, string coltien)
            {
                if (ds == null || ds.Tables.Count == 0 || ds.Tables[1].Rows.Count == 0) return;
                foreach (DataRow dr in ds.Tables[0].Rows)
                {
                    var ma_nt = dr["ma_nt"].ToString().Trim();
                    var t_tien = JalroTra.Sys.Data.ToDec(dr[colt_tien]);
                    var t_ck = JalroTra.Sys.Data.ToDec(dr["t_ck"]);
                    if (t_tien == 0 || t_ck == 0) continue;

                    var hash_inv = dr["hash_inv"].ToString();
                    var drs = ds.Tables[1].Rows.Cast<DataRow>().Where(x => x["hash_inv"].ToString() == hash_inv).ToArray();
                    if (drs.Length == 0) continue;

                    var sumck = drs.Sum(x => JalroTra.Sys.Data.ToDec(x["ck"]));
                    var sumTien2 = drs.Sum(x => JalroTra.Sys.Data.ToDec(x[coltien]));

                    // sua_tien is written without a column check, so the column must exist; co_ck
                    // is set only if present.
                    dr["sua_tien"] = 1;
                    if (ds.Tables[0].Columns.Contains("co_ck"))
                    {
                        dr["co_ck"] = 1;
                    }

                    var heso = (decimal)(1.0 / drs.Length);
                    var tien = 0m;
                    var ck = 0m;
                    var totalck = 0m;
                    foreach (DataRow dr2 in drs)
                    {
                        tien = JalroTra.Sys.Data.ToDec(dr2[coltien]);
                        ck = JalroTra.Sys.Data.ToDec(dr2["ck"]);
                        heso = tien / sumTien2;
                        if (ma_nt == JalroTra.StartupBase.M_MA_NT0)
                        {
                            // Each line's ck gets its share of the header discount not
                            // yet on the lines (t_ck - sumck) added, weighted by its amount over the
                            // line total.
                            dr2["ck"] = ck = ck + SysFunc.Round((t_ck - sumck) * heso, JalroTra.Sys.Var.M_ROUND);
                        }
                        else
                        {
                            dr2["ck"] = ck = ck + SysFunc.Round((t_ck - sumck) * heso, JalroTra.Sys.Var.M_ROUND_NT);
                        }
                        // tt is rebuilt as amount minus the new ck plus the line's thue.
                        dr2["tt"] = tien - ck + JalroTra.Sys.Data.ToDec(dr2["thue"]);
                        totalck += ck;
                    }
                    // Example: t_ck 30 over lines of 100 and 200 with no ck gives 10 and 20, so
                    // totalck is 30 and no correction is needed. Any rounding remainder goes to
                    // the line with the largest ck, and that line's tt is recomputed.
                    var ckmax = drs.OrderByDescending(a => JalroTra.Sys.Data.ToDec(a["ck"])).FirstOrDefault();
                    ckmax["ck"] = JalroTra.Sys.Data.ToDec(ckmax["ck"]) + (t_ck - totalck);
                    ckmax["tt"] = JalroTra.Sys.Data.ToDec(ckmax[coltien]) - JalroTra.Sys.Data.ToDec(ckmax["ck"]) + JalroTra.Sys.Data.ToDec(ckmax["thue"]);
                }
            }
        }

        /// <summary>
        /// Numbers stt_rec0 as 1, 2, 3… through M_FORMAT_STT_REC0. It covers rows in each table
        /// whose trimmed stt_rec equals sttRec, skips deleted and detached rows, and follows the
        /// DataView's row order.
        /// </summary>
        internal static void ReorderSttrec0(string sttRec, params DataTable[] dtSrc)
        {
            sttRec = sttRec.Trim();
            foreach (DataTable dt in dtSrc)
            {
                var drs = new DataView(dt).Cast<DataRowView>().Where(x => x.Row.RowState != DataRowState.Detached && x.Row.RowState != DataRowState.Deleted && x["stt_rec"].ToString().Trim() == sttRec).ToArray();
                // A table with no matching rows ends the loop, so the tables after it in dtSrc are
                // left unchanged.
                if (drs.Length == 0) break;
                for (var j = 0; j < drs.Length; j++)
                {
                    drs[j]["stt_rec0"] = string.Format(JalroTra.Sys.Var.M_FORMAT_STT_REC0, j + 1);
                }
            }
        }

        /// <summary>
        /// Returns the MD5 of the file's bytes as lowercase hex, or an empty string for a null or
        /// empty name. A name that is not an existing file is passed as a string to Data.GetMd5Hash
        /// instead.
        /// </summary>
        public static string GetInvHash(string fileName)
        {
            if (string.IsNullOrEmpty(fileName))
            {
                return "";
            }
            if (!File.Exists(fileName))
            {
                return JalroTra.Sys.Data.GetMd5Hash(fileName);
            }
            var file = new FileStream(fileName, FileMode.Open, FileAccess.Read);
            var md5 = new MD5CryptoServiceProvider();
            byte[] retval = md5.ComputeHash(file);
            file.Close();
            var res = new System.Text.StringBuilder();
            for (int i = 0; i < retval.Length; i++)
            {
                // "x2" writes each byte as two lowercase hex digits, so the 16-byte MD5 gives 32
                // characters.
                res.Append(retval[i].ToString("x2"));
            }
            return res.ToString();
        }
    }
}

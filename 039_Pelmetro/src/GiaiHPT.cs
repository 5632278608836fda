/*
 * Works out a value per stock group by setting up and solving a linear system. Giaihe groups the
 * input rows by ma_vt, ma_vv, ma_kho and lot_nbr, and each group becomes one unknown. It fills two
 * augmented matrices that share their coefficients but use different right-hand columns.
 * BacThangDuoi then does forward elimination and BacThangTren does back substitution on each
 * matrix, always in that order. The solved last column becomes the gia and gia_nt of one new row
 * per group in tbresult. When Xuat_he is set, MatrixText snapshots of the first matrix go to a
 * temp log.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using LorlaNor;
using System.Windows;
using System.IO;
namespace Pelmetro
{
    /// <summary>
    /// Holds the system builder and the two Gaussian elimination passes it relies on; BacThangTren
    /// assumes BacThangDuoi has already left the matrix upper-triangular.
    /// </summary>
    class GiaiHPT
    {
        /// <summary>
        /// Reads the rounding digits once and caches them in _round_gia, with -1 meaning "not read
        /// yet". Convert.ToInt16 throws if the system variable is not numeric or is out of short
        /// range.
        /// </summary>
        public static int M_ROUND_GIA
        {
            get
            {
                if (_round_gia != -1) return _round_gia;
                _round_gia = Convert.ToInt16(
                    JalroTra.StartupBase.SysObj.GetSysVar("M_ROUND_GIA"));
                return _round_gia;
            }
        }
        /// <summary>
        /// Cached the same way as M_ROUND_GIA, but is used to round gia_nt.
        /// </summary>
        public static int M_ROUND_GIA_NT
        {
            get
            {
                if (_round_gia_nt != -1) return _round_gia_nt;
                _round_gia_nt = Convert.ToInt16(
                    JalroTra.StartupBase.SysObj.GetSysVar("M_ROUND_GIA_NT"));
                return _round_gia_nt;
            }
        }
      
        /// <summary>
        /// Both are static, so once loaded the values hold for the rest of the process.
        /// </summary>
        static int _round_gia = -1;
        static int _round_gia_nt = -1;

        /// <summary>
        /// Static switch shared by all instances; when true, Giaihe writes matrix snapshots to
        /// HPT.log in the temp folder.
        /// </summary>
        public static bool Xuat_he = false;
        /// <summary>
        /// Appends one result row to tbresult per group found in tbPN. An exception anywhere, such
        /// as a null or non-decimal value in a summed column, is shown in a message box and not
        /// rethrown. Rows added to tbresult before the failure stay there.
        /// </summary>
        public void Giaihe(DataTable tbPN, DataTable tbresult)
        {
            try
            {
                // Rows whose trimmed ma_kho is empty form no group. Sorting by ma_vt, then ma_vv,
                // then lot_nbr fixes the unknown order, so index i means the same group in both
                // matrices and in the output.
                List<GroupItem> oma_khos = tbPN.Rows.Cast<DataRow>().Where(r1 => r1["ma_kho"].ToString().Trim() != "").
                    GroupBy(r1 => new
                    {
                        lot_nbr = r1["lot_nbr"].ToString().Trim(),
                        ma_vv = r1["ma_vv"].ToString().Trim(),
                        ma_kho = r1["ma_kho"].ToString().Trim(),
                        ma_vt = r1["ma_vt"].ToString().Trim()
                    }).OrderBy(g => g.Key.ma_vt).ThenBy(g => g.Key.ma_vv).ThenBy(g => g.Key.lot_nbr).
                    Select(g => new GroupItem()
                    {
                        lot_nbr = g.Key.lot_nbr,
                        ma_vv = g.Key.ma_vv,
                        ma_kho = g.Key.ma_kho,
                        ma_vt = g.Key.ma_vt
                    }).ToList();
                List<string> dbg = new List<string>();
                // An n by n+1 augmented matrix, where column n is the right-hand side. With no
                // groups both arrays are empty and nothing is added to tbresult.
                decimal[,] _arrHPT = new decimal[oma_khos.Count, oma_khos.Count + 1];
                decimal[,] _arrHPT_GIA_NT = new decimal[oma_khos.Count, oma_khos.Count + 1];
                for (int i = 0; i < oma_khos.Count; i++)
                {
                    var item1 = oma_khos[i];
                    for (int j = 0; j < oma_khos.Count + 1; j++) {
                        // The diagonal holds the group's own quantity, summed over every row that
                        // matches all four key parts.
                        if (i == j)
                        {
                            var q10 = tbPN.Rows.Cast<DataRow>().Where(x => {
                                if (x["ma_vt"].ToString().Trim() != item1.ma_vt) return false;
                                if (x["ma_kho"].ToString().Trim() != item1.ma_kho) return false;
                                if (x["ma_vv"].ToString().Trim() != item1.ma_vv) return false;
                                if (x["lot_nbr"].ToString().Trim() != item1.lot_nbr) return false;
                                return true;
                                 }).GroupBy(a => "").Select(
                                b => new {
                                    SUM_TON_CK = b.Sum(c => (decimal)c["ton_ck"])
                                   ,
                                    SUM_SL_XUAT_GIA0 = b.Sum(c => (decimal)c["sl_xuat_gia0"])
                                    ,
                                    SUM_SL_NHAP_GIA0_DC0 = b.Sum(c => (decimal)c["sl_nhap_gia0_dc0"])
                                }).ToArray();
                            // Grouping on a constant key yields one group if any row matches and
                            // none otherwise, so an empty array means no matching row.
                            if (q10.Length > 0)
                            {
                                decimal ton_ck = q10[0].SUM_TON_CK;
                                decimal sl_xuat_gia0 = q10[0].SUM_SL_XUAT_GIA0;
                                decimal sl_nhap_gia0_dc0 = q10[0].SUM_SL_NHAP_GIA0_DC0;

                                // The coefficient is the same in both matrices; only the
                                // right-hand column differs between them.
                                _arrHPT[i, j] = ton_ck + sl_xuat_gia0 - sl_nhap_gia0_dc0;
                                _arrHPT_GIA_NT[i, j] = ton_ck + sl_xuat_gia0 - sl_nhap_gia0_dc0;
                            }
                            else
                            {
                                _arrHPT[i, j] = 0;
                                _arrHPT_GIA_NT[i, j] = 0;
                            }
                        }
                        else if (j == oma_khos.Count)
                        {
                            // The right-hand side is opening amount plus incoming amount minus
                            // outgoing amount. The first matrix uses the plain columns and the
                            // second uses the _nt columns.
                            var q11 = tbPN.Rows.Cast<DataRow>().Where(x => {
                                if (x["ma_vt"].ToString().Trim() != item1.ma_vt) return false;
                                if (x["ma_kho"].ToString().Trim() != item1.ma_kho) return false;
                                if (x["ma_vv"].ToString().Trim() != item1.ma_vv) return false;
                                if (x["lot_nbr"].ToString().Trim() != item1.lot_nbr) return false;
                                return true;
                            }).GroupBy(a => "").Select(
                               b => new
                               {
                                   DU_DK=b.Sum(c=>(decimal)c["du_dk"])
                                   ,
                                   TIEN_NHAP_GIA = b.Sum(c => (decimal)c["tien_nhap_gia"])
                                   ,
                                   TIEN_XUAT_GIA = b.Sum(c => (decimal)c["tien_xuat_gia"])
                                   ,
                                   DU_DK_NT = b.Sum(c => (decimal)c["du_dk_nt"])
                                   ,
                                   TIEN_NHAP_GIA_NT = b.Sum(c => (decimal)c["tien_nhap_gia_nt"])
                                   ,
                                   TIEN_XUAT_GIA_NT = b.Sum(c => (decimal)c["tien_xuat_gia_nt"])
                               }).ToArray();
                            if (q11.Length > 0)
                            {
                                decimal DU_DK = q11[0].DU_DK;
                                decimal TIEN_NHAP_GIA = q11[0].TIEN_NHAP_GIA;
                                decimal TIEN_XUAT_GIA = q11[0].TIEN_XUAT_GIA;
                                _arrHPT[i, j] = DU_DK + TIEN_NHAP_GIA - TIEN_XUAT_GIA;
                                decimal DU_DK_NT = q11[0].DU_DK_NT;
                                decimal TIEN_NHAP_GIA_NT = q11[0].TIEN_NHAP_GIA_NT;
                                decimal TIEN_XUAT_GIA_NT = q11[0].TIEN_XUAT_GIA_NT;
                                _arrHPT_GIA_NT[i, j] = DU_DK_NT + TIEN_NHAP_GIA_NT - TIEN_XUAT_GIA_NT;
                            }
                            else
                            {
                                _arrHPT[i, j] = 0;
                                _arrHPT_GIA_NT[i, j] = 0;
                             }
                        }
                        else
                        { 
                            // An off-diagonal cell links group i to group j through rows that
                            // belong to group i and whose ma_khon and ma_vv_n name group j's
                            // warehouse and ma_vv.
                            var item2 = oma_khos[j];
                            var q11 = tbPN.Rows.Cast<DataRow>().Where(x => {
                                if (x["ma_vt"].ToString().Trim() != item1.ma_vt) return false;
                                if (x["ma_kho"].ToString().Trim() != item1.ma_kho) return false;
                                if (x["ma_vv"].ToString().Trim() != item1.ma_vv) return false;
                                if (x["lot_nbr"].ToString().Trim() != item1.lot_nbr) return false;
                                // Because ma_vt and lot_nbr must equal both groups' values, cells
                                // linking groups with a different item or lot always stay zero.
                                if (x["ma_vt"].ToString().Trim() != item2.ma_vt) return false;
                                if (x["ma_khon"].ToString().Trim() != item2.ma_kho) return false;
                                if (x["ma_vv_n"].ToString().Trim() != item2.ma_vv) return false;
                                if (x["lot_nbr"].ToString().Trim() != item2.lot_nbr) return false;
                                return true;
                            }).GroupBy(a => "").Select(
                                b => new
                                {
                                    SUM_SL_NHAP_GIA0_DC = b.Sum(c => (decimal)c["sl_nhap_gia0_dc"])
                                }).ToArray();
                            if (q11.Length > 0)
                            {
                                decimal SUM_SL_NHAP_GIA0_DC = q11[0].SUM_SL_NHAP_GIA0_DC;
                                // The sum is negated, so the row reads own quantity times own
                                // value minus linked quantity times linked value equals the
                                // amount.
                                _arrHPT[i, j] = -SUM_SL_NHAP_GIA0_DC;
                                _arrHPT_GIA_NT[i, j] = -SUM_SL_NHAP_GIA0_DC;
                            }
                            else
                            {
                                _arrHPT[i, j] = 0;
                                _arrHPT_GIA_NT[i, j] = 0;
                            }
                        }
                    }
                }
                string s = "";
                // The log is built up in s: first the raw matrix, then the matrix after forward
                // elimination, then the solved matrix. Only the first matrix is written out.
                if (Xuat_he)
                {
                    s = MatrixText(_arrHPT, oma_khos);
                    dbg.Add(s);
                }
                // Must run before BacThangTren on the same array, because back substitution only
                // reads the upper triangle.
                BacThangDuoi(_arrHPT, oma_khos);
                BacThangDuoi(_arrHPT_GIA_NT, oma_khos);
                if (Xuat_he)
                {
                    s += "\n------------------------------------------------\n";
                    s += MatrixText(_arrHPT, oma_khos);
                    dbg.Add(s);
                }
                BacThangTren(_arrHPT, oma_khos);
                BacThangTren(_arrHPT_GIA_NT, oma_khos);
                if (Xuat_he)
                {
                    s += "\n------------------------------------------------\n";
                    s += MatrixText(_arrHPT, oma_khos);
                    dbg.Add(s);
                    try
                    {
                        // Any error while writing the log is swallowed, so logging never stops the
                        // calculation.
                        File.WriteAllText(Path.Combine(Path.GetTempPath(), "HPT.log"), s);
                    }
                    catch (Exception)
                    {
                    }
                }
                // Column n now holds each unknown's solved value. The other columns of the output
                // row come from the group key, StartUp and the current process.
                for (int i = 0; i < oma_khos.Count; i++)
                {
                    var item = oma_khos[i];
                    DataRow dr = tbresult.NewRow();
                    dr["nam"] = StartUp._nam1;
                    dr["ky"] = StartUp._ky1;
                    dr["lot_nbr"] = item.lot_nbr;
                    dr["ma_vv"] = item.ma_vv;
                    dr["ma_kho"] = item.ma_kho;
                    dr["ma_vt"] = item.ma_vt;
                    // For example, 12.3456 with M_ROUND_GIA equal to 2 is stored as 12.35,
                    // assuming SysFunc.Round rounds to that many digits.
                    dr["gia"] = SysFunc.Round(_arrHPT[i, oma_khos.Count], M_ROUND_GIA);
                    dr["gia_nt"] = SysFunc.Round(_arrHPT_GIA_NT[i, oma_khos.Count], M_ROUND_GIA_NT);
                    dr["computername"] = Environment.MachineName;
                    dr["processid"] = System.Diagnostics.Process.GetCurrentProcess().Id.ToString();
                    tbresult.Rows.Add(dr);
                }
            }
            catch (Exception excep)
            {
                MessageBox.Show(string.Format("loi: {0}", excep.Message));
            }
        }
        /// <summary>
        /// Forward elimination in place over all n+1 columns, making every entry below the diagonal
        /// zero.
        /// </summary>
        public void BacThangDuoi(decimal[,] _arrHPT,List<GroupItem> _oma_khos)
        {
            decimal temp = 0;
            decimal hs = 0;
            decimal k;
            for (int i = 0; i < _oma_khos.Count; i++)
            {
                // A zero pivot is swapped with the first lower row that has a nonzero entry in
                // column i. Only columns i and beyond are swapped, since both rows are already
                // zero to the left. If no such row exists, every lower entry is zero and the
                // elimination loop below skips them all.
                if (_arrHPT[i, i] == 0)
                {
                    for (int n = i + 1; n < _oma_khos.Count; n++)
                    {
                        if (_arrHPT[n, i] == 0)
                            continue;

                        for (int k2 = i; k2 <= _oma_khos.Count; k2++)
                        {
                            temp = _arrHPT[i, k2];
                            _arrHPT[i, k2] = _arrHPT[n, k2];
                            _arrHPT[n, k2] = temp;
                        }
                        break;
                    }
                }
                // k is read after any swap, so it is the pivot actually used.
                k = _arrHPT[i, i];
                for (int m = _oma_khos.Count-1;m>i; m--)
                {
                    if (_arrHPT[m, i] == 0)
                        continue;

                    hs = _arrHPT[m, i];
                    for (int k2 = i; k2 <= _oma_khos.Count; k2++)
                    {
                        // Row m is scaled to row m divided by hs, times k, minus row i. For
                        // example, with pivot row [2, -1 | 10] and row m [4, 3 | 6], hs is 4 and k
                        // is 2, so row m becomes [2, 1.5 | 3] minus [2, -1 | 10], which is [0, 2.5
                        // | -7].
                        _arrHPT[m, k2] = _arrHPT[m, k2] / hs;
                        _arrHPT[m, k2] = _arrHPT[m, k2] * k;
                        _arrHPT[m, k2] = _arrHPT[m, k2] - _arrHPT[i, k2];
                    }

                }
            }
        }
        /// <summary>
        /// Back substitution from the last row upward. When row i is reached, the cells right of
        /// its diagonal were already zeroed by earlier iterations, so only the diagonal and column
        /// n need updating.
        /// </summary>
        public static void BacThangTren(decimal[,] _arrHPT, List<GroupItem> _oma_khos)
        {
            for (int i = _oma_khos.Count-1; i >= 0; i--)
            {
                // A zero pivot leaves the unknown without a unique value, and it is set to 0
                // instead of dividing.
                if (_arrHPT[i, i] == 0)
                {
                    _arrHPT[i, _oma_khos.Count] = 0;
                }
                else
                {
                    // For example, with rows [2, 1 | 8] and [0, 4 | 12], the last unknown is 12 /
                    // 4 = 3. Row 0 then becomes 8 - 1 * 3 = 5, and the first unknown is 5 / 2 =
                    // 2.5.
                    _arrHPT[i, _oma_khos.Count] = _arrHPT[i, _oma_khos.Count] / _arrHPT[i, i];
                    _arrHPT[i, i] = 1;
                }
                for (int j = 0; j < i; j++)
                {
                    // The solved value is removed from every row above, so later rows see only
                    // their own pivot.
                    _arrHPT[j, _oma_khos.Count] = _arrHPT[j, _oma_khos.Count] - _arrHPT[j, i] * _arrHPT[i, _oma_khos.Count];
                    _arrHPT[j, i] = 0;
                }
            }
        }
        /// <summary>
        /// Renders the matrix as tab-separated lines joined by "\n": a header of group labels, then
        /// one line per row with its label and all n+1 values. The header has no label for the
        /// right-hand column.
        /// </summary>
        public static string MatrixText(decimal[,] _arrHPT, List<GroupItem> items)
        {
            string s = "";
            string s2 = "";
            // Labels show only ma_kho when every group has the same ma_vt; otherwise they show
            // "[ma_vt, ma_kho]".
            int c = items.Select(x => x.ma_vt).Distinct().Count();
            List<string> xx = new List<string>();
            for (int i = 0; i < items.Count; i++)
            {
                if (c > 1)
                    s2 += string.Format("\t[{0}, {1}]", items[i].ma_vt, items[i].ma_kho);
                else
                    s2 += string.Format("\t{0}", items[i].ma_kho);
            }
            xx.Add(s2);
            s2 = "";
            for (int i= 0;i<items.Count;i++)
            {
                if (c > 1)
                    s2 = string.Format("[{0}, {1}]", items[i].ma_vt, items[i].ma_kho);
                else
                    s2 = string.Format("{0}", items[i].ma_kho);
                for(int j=0;j<items.Count + 1; j++)
                    s2 += string.Format("\t{0}", _arrHPT[i, j]);
                xx.Add(s2);
                s2 = "";
            }
            s = string.Join("\n", xx.ToArray());
            return s;
        }
       
    }
    /// <summary>
    /// Key of one unknown; Giaihe compares its four parts against trimmed cell text.
    /// </summary>
    public class GroupItem
    {
        string _lot_nbr;
        public string lot_nbr { get => _lot_nbr; set => _lot_nbr = value; }

        string _ma_vv;
        public string ma_vv { get => _ma_vv; set => _ma_vv = value; }

        string _ma_vt;
        public string ma_vt { get => _ma_vt; set => _ma_vt = value; }

        string _ma_kho;
        public string ma_kho { get => _ma_kho; set => _ma_kho = value; }
    }
    /// <summary>
    /// Orders and compares items by the text "ma_vt - lot_nbr", and both Equals and GetHashCode use
    /// that same text.
    /// </summary>
    public class CalItem: IComparable
    {
        public CalItem(string ma_vt,string lot_nbr)
        {
            this.ma_vt = ma_vt;
            this.lot_nbr = lot_nbr;
        }
        string _lot_nbr;
        public string lot_nbr { get => _lot_nbr; set => _lot_nbr = value; }

        string _ma_vt;
        public string ma_vt { get => _ma_vt; set => _ma_vt = value; }
        public int CompareTo(object obj)
        {
            // A null argument compares equal only when both fields are null or empty; otherwise
            // this instance sorts after it. A non-null argument that is not a CalItem throws
            // InvalidCastException.
            if (obj == null || ((CalItem)obj) == null)
            {
                if (string.IsNullOrEmpty(this.ma_vt) && string.IsNullOrEmpty(this.lot_nbr))
                    return 0;
                else return 1;
            }
            else {
                var a = ((CalItem)obj);
                // Uses the current culture's string comparison on the two "ma_vt - lot_nbr"
                // strings.
                return this.ToString().CompareTo(a.ToString());
            }
        }
        public override int GetHashCode()
        {
            return this.ToString().GetHashCode();
        }
        /// <summary>
        /// Two items are equal exactly when CompareTo returns 0, so equality follows the same
        /// culture-sensitive text comparison.
        /// </summary>
        public override bool Equals(object obj)
        {
            return this.CompareTo(obj) == 0;
        }
        public override string ToString()
        {
            return string.Format("{0} - {1}", ma_vt, lot_nbr);
        }
    }
}

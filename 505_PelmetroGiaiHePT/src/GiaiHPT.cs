/*
 * Solves, in place, the n×(n+1) augmented systems built in App by Gaussian elimination in two
 * passes, and formats a matrix as text. BacThangDuoi zeroes every entry below the diagonal,
 * swapping in a lower row when a pivot is zero. BacThangTren then works upward from the last row,
 * setting each nonzero diagonal entry to 1 and leaving the solution in the last column. The item
 * list only supplies n and, for MatrixText, the labels; the matrix's second dimension must be n+1.
 */
using System.Linq;

namespace Pelmetro_GiaiHePT
{
    class GiaiHPT
    {
        /// <summary>
        /// Each lower row with a nonzero entry in pivot column i is replaced by row × (pivot /
        /// row[i]) − pivot row, which makes row[i] exactly zero. Example: pivot [12, −4 | 1200] and
        /// row [−3, 9 | 300] give [1, −3 | −100], then [12, −36 | −1200], then [0, −32 | −2400].
        /// </summary>
        public static void BacThangDuoi(double[,] _arrHPT, System.Collections.Generic.List<GroupItem> _oma_khos)
        {
            double minus;
            double dev;
            double next_dev = 0;
            for (int i = 0; i < _oma_khos.Count; i++)
            {
                // A zero pivot is exchanged with the first lower row that is nonzero in column i.
                // Only columns from i on are swapped, because both rows already hold zeros to the
                // left.
                if (_arrHPT[i, i] == 0)
                {
                    for (int j = i + 1; j < _oma_khos.Count; j++)
                    {
                        if (_arrHPT[j, i] == 0)
                            continue;
                        for (int l = i; l <= _oma_khos.Count; l++)
                        {
                            minus = _arrHPT[i, l];
                            _arrHPT[i, l] = _arrHPT[j, l];
                            _arrHPT[j, l] = minus;
                        }
                        break;
                    }
                }
                next_dev = _arrHPT[i, i];
                // Each lower row uses only the pivot row, so the order of n does not change the
                // result. Columns before i are skipped because they are already zero.
                for (int n = _oma_khos.Count - 1; n > i; n--)
                {
                    if (_arrHPT[n, i] == 0)
                        continue;
                    dev = _arrHPT[n, i];

                    for (int l = i; l <= _oma_khos.Count; l++)
                    {
                        _arrHPT[n, l] = _arrHPT[n, l] / dev;
                        _arrHPT[n, l] = _arrHPT[n, l] * next_dev;
                        _arrHPT[n, l] = _arrHPT[n, l] - _arrHPT[i, l];
                    }
                }
            }
        }

        /// <summary>
        /// When row l is reached, its columns after l are already cleared, so it reads diagonal × x
        /// = rhs. Dividing gives x, and x times column l is then subtracted from each row above.
        /// Example: [0, −32 | −2400] gives 75, the first row's rhs becomes 1200 − (−4)(75) = 1500,
        /// and 1500 / 12 = 125.
        /// </summary>
        public static void BacThangTren(double[,] _arrHPT, System.Collections.Generic.List<GroupItem> _oma_khos)
        {
            for (int l = _oma_khos.Count - 1; l >= 0; l--)
            {
                if (_arrHPT[l, l] != 0)
                {
                    _arrHPT[l, _oma_khos.Count] = _arrHPT[l, _oma_khos.Count] / _arrHPT[l, l];
                    _arrHPT[l, l] = 1;
                }
                else
                    _arrHPT[l, _oma_khos.Count] = 0;

                for (int j = 0; j < l; j++)
                {
                    _arrHPT[j, _oma_khos.Count] = _arrHPT[j, _oma_khos.Count] - _arrHPT[j, l] * _arrHPT[l, _oma_khos.Count];
                    _arrHPT[j, l] = 0;
                }
            }
        }
        /// <summary>
        /// A label uses only the key fields that take more than one distinct value among the items,
        /// each quoted and joined with '+', so items differing only in ma_kho are labelled 'K1',
        /// 'K2'. The header starts each label with a tab, which lines the labels up over the
        /// coefficient columns after the row label.
        /// </summary>
        public static string MatrixText(double[,] _arrHPT, System.Collections.Generic.List<GroupItem> items)
        {
            string text = "";

            string line = "";

            var maVts = items.Select(x => x.ma_vt).Distinct().Count();
            var maKhos = items.Select(x => x.ma_kho).Distinct().Count();
            var maVvs = items.Select(x => x.ma_vv).Distinct().Count();
            var lotNbrs = items.Select(x => x.lot_nbr).Distinct().Count();

            var count = new System.Collections.Generic.Dictionary<string, int>();
            count.Add("ma_vt", maVts);
            count.Add("ma_kho", maKhos);
            count.Add("ma_vv", maVvs);
            count.Add("lot_nbr", lotNbrs);

            var arrLines = new System.Collections.Generic.List<string>();

            for (int i = 0; i < items.Count; i++)
            {
                line = "";
                if (count["ma_vt"] > 1)
                    line += string.Format("+'{0}'", items[i].ma_vt);

                if (count["ma_kho"] > 1)
                    line += string.Format("+'{0}'", items[i].ma_kho);

                if (count["ma_vv"] > 1)
                    line += string.Format("+'{0}'", items[i].ma_vv);

                if (count["lot_nbr"] > 1)
                    line += string.Format("+'{0}'", items[i].lot_nbr);

                text += "\t" + line.Trim('+');
            }
            arrLines.Add(text);
            text = "";

            for (int j = 0; j < items.Count; j++)
            {
                text = "";
                if (count["ma_vt"] > 1)
                    text += string.Format("+'{0}'", items[j].ma_vt);

                if (count["ma_kho"] > 1)
                    text += string.Format("+'{0}'", items[j].ma_kho);

                if (count["ma_vv"] > 1)
                    text += string.Format("+'{0}'", items[j].ma_vv);

                if (count["lot_nbr"] > 1)
                    text += string.Format("+'{0}'", items[j].lot_nbr);

                // With any item present, each of the four counts is at least 1, so the sum is at
                // least 4 and every row label is bracketed, as [] when all keys are shared.
                if (count.Values.Sum() > 1)
                    text = "[" + text.Trim('+') + "]";

                // Writes n+1 values, the last being the right-hand side, formatted in the current
                // culture.
                for (int i = 0; i < items.Count + 1; i++)
                    text += string.Format("\t{0}", _arrHPT[j, i]);

                arrLines.Add(text);
                text = "";
            }

            text = string.Join("\n", arrLines.ToArray());

            return text;
        }
    }
}

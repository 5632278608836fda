/*
 * Turns a table of calculation steps into an ordered list of ExecuteInfo items and runs them
 * through a progress window. The DataTable constructor keeps only rows whose tag is true, sorts
 * them by stt, and stamps each item with the year, period and unit held in StartUp.filterInfo, so
 * that filter must be filled before construction. Start then hands the list to FrmProcess, which
 * executes each item's configured methods.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using DalnoLio;
using LorlaNor;

namespace COSXLSX.TGTTH
{
    public class ExecuteInfo
    {
        private DataTable _dataSource;
        /// <summary>
        /// Built once in the DataTable constructor. It stays null after the parameterless
        /// constructor or for an empty table, and FrmProcess then closes at once.
        /// </summary>
        private List<ExecuteInfo> list;

        public ExecuteInfo()
        {
        }

        public ExecuteInfo(DataTable dataSource)
        {
            _dataSource = dataSource;
            list = GetList();
        }

        public string stt_rec { get; set; }
        public string stt_rec0 { get; set; }
        public int stt { get; set; }
        public string ma_tinh_gia { get; set; }
        public string ten_tinh_gia { get; set; }
        public string ten_tinh_gia2 { get; set; }
        public string file_name { get; set; }
        public string class_name { get; set; }
        public string method { get; set; }
        public string parameter { get; set; }

        public string ma_gd { get; set; }
        public string ma_ytcp { get; set; }
        public string ma_kho { get; set; }
        public string tk_vt { get; set; }
        public string ht_cl { get; set; }
        public string tk_ht_cl { get; set; }
        public string ngay_gia_px { get; set; }
        public string ma_qs { get; set; }
        public string so_ct { get; set; }
        public int nam { get; set; }
        public int ky { get; set; }
        public string ma_dvcs { get; set; }

        private List<ExecuteInfo> GetList()
        {
            if (_dataSource != null && _dataSource.Rows.Count > 0)
            {
                // The tag column must read as True or False, because bool.Parse throws for any
                // other text, including an empty cell. A table whose rows are all untagged yields
                // an empty list rather than null.
                var list = _dataSource.AsEnumerable().Where(row => bool.Parse(row["tag"].ToString())).OrderBy(row => row["stt"]).Select(row => new ExecuteInfo
                {
                    stt_rec = row["stt_rec"].ToString(),
                    stt_rec0 = row["stt_rec0"].ToString(),
                    stt = int.Parse(row["stt"].ToString()),
                    ma_tinh_gia = row["ma_tinh_gia"].ToString(),
                    ten_tinh_gia = row["ten_tinh_gia"].ToString(),
                    ten_tinh_gia2 = row["ten_tinh_gia2"].ToString(),
                    file_name = row["file_name"].ToString(),
                    class_name = row["class_name"].ToString(),
                    method = row["method"].ToString(),
                    parameter = row["parameter"].ToString(),

                    ma_gd = row["ma_gd"].ToString(),
                    ma_ytcp = row["ma_ytcp"].ToString(),
                    ma_kho = row["ma_kho"].ToString(),
                    tk_vt = row["tk_vt"].ToString(),
                    ht_cl = row["ht_cl"].ToString(),
                    tk_ht_cl = row["tk_ht_cl"].ToString(),
                    ngay_gia_px = row["ngay_gia_px"].ToString(),
                    ma_qs = row["ma_qs"].ToString(),
                    so_ct = row["so_ct"].ToString(),
                    nam = StartUp.filterInfo.Nam,
                    ky = StartUp.filterInfo.Ky,
                    ma_dvcs = StartUp.filterInfo.Ma_dvcs,
                }).ToList();

                return list;
            }
            else
            {
                return null;
            }
        }

        public void Start()
        {
            var frmProcess = new FrmProcess(list);
            // The title uses the bar text when M_LAN is V and bar2 otherwise.
            frmProcess.Title = SysFunc.Cat_Dau(StartupBase.M_LAN.Equals("V") ? StartUp.CommandInfo["bar"].ToString() : StartUp.CommandInfo["bar2"].ToString());
            // ShowDialog blocks until the progress window closes, so Start returns only after
            // every step has run or the run was stopped.
            frmProcess.ShowDialog();
        }
    }
}

/*
 * Starts the application with a menu id and an optional record key from the command line, and
 * recomputes the dependent money columns of a grid line whenever one of its cells changes. Each
 * static entry point builds a fresh calculator whose constructor takes a snapshot of the header
 * row (the first row of the default view of table 0 in StartUpTrans.DsTrans) and of the line's
 * cells. The calculator then runs one chain of steps and writes the results back to the cells or
 * to the row's DataRowView. CellChangedCalculator carries quantity and price changes through
 * amounts, discount, customs value, duties and unit costs, while CellNkChangedCalculator reruns
 * only the duty and unit-cost part when a duty rate changes. Nothing is kept between calls.
 */
using System.Linq;
using System.Windows;
using SmVcLib4;
using DalnoLio;
using static DalnoLio.Sys;
using LorlaNor;
using System;
using System.Data;

namespace POCTPNB
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    ///
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            // Initialises the remoting object in StartupBase.SysObj before anything else runs.
            // With no arguments the menu id falls back to "05.01.07", and Editing_Stt_Rec is
            // filled only when a second argument is given.
            SysLib.RemotingClient.InitClientRemoteObject(ref StartupBase.SysObj);
            StartUp startup = new StartUp();
            StartupBase.Menu_Id = (e.Args.Count() > 0) ? e.Args[0].ToString() : "05.01.07";
            StartUpTrans.Editing_Stt_Rec = (e.Args.Count() > 1) ? e.Args[1].ToString() : string.Empty;
            startup.Run();
        }
    }

    #region CellChangedCalculator
    /// <summary>
    /// Calculator for cell changed.
    /// </summary>
    ///
    internal sealed class CellChangedCalculator
    {
        #region Variables
        /// <summary>
        /// Working copies of the header and line values. Each is read once in the constructor and
        /// then overwritten as the private steps write results, so later steps see the values
        /// produced by earlier ones.
        /// </summary>
        private string ma_nt = "VND";
        private decimal ty_gia = 0;
        private decimal so_luong = 0;
        private decimal gia_nt0 = 0;
        private decimal gia0 = 0;
        private decimal gia_nt1 = 0;
        private decimal gia1 = 0;
        private decimal tien_nt0 = 0;
        private decimal tien0 = 0;
        private decimal tien_nt1 = 0;
        private decimal tien1 = 0;
        private decimal tien_sau_ck_nt = 0;
        private decimal tien_sau_ck = 0;
        private decimal ts_nk = 0;
        private decimal nk_nt = 0;
        private decimal nk = 0;
        private decimal ts_db = 0;
        private decimal db_nt = 0;
        private decimal db = 0;
        private decimal tl_ck = 0;
        private decimal ck_nt = 0;
        private decimal ck = 0;
        /// <summary>
        /// sua_gia is read from the line's cell and sua_tien from the header row; a nonzero value
        /// stops parts of the chain from overwriting prices or amounts that are already there.
        /// </summary>
        private int sua_gia = 0;
        private int sua_tien = 0;
        /// <summary>
        /// Grid cells of the edited line. Most steps read and write through these, but UpdateGia
        /// writes to the DataRowView behind the same record.
        /// </summary>
        private Infragistics.Windows.DataPresenter.CellCollection cells = null;
        #endregion
        #region Constructor
        /// <summary>
        /// ty_gia, ma_nt and sua_tien come from the header row and every other value from the
        /// line's cells. ma_nt is trimmed so that it matches StartUp.M_MA_NT0 even when the stored
        /// code is padded.
        /// </summary>
        public CellChangedCalculator(Infragistics.Windows.DataPresenter.CellCollection cells)
        {
            this.cells = cells;
            DataRowView item = StartUpTrans.DsTrans.Tables[0].DefaultView[0];
            ty_gia = Data.ToDec((item)["ty_gia"]);
            ma_nt = (item)["ma_nt"].ToString().Trim();
            so_luong = Data.ToDec((cells)["so_luong"].Value);
            gia_nt0 = Data.ToDec((cells)["gia_nt0"].Value);
            gia0 = Data.ToDec((cells)["gia0"].Value);
            gia_nt1 = Data.ToDec((cells)["gia_nt1"].Value);
            gia1 = Data.ToDec((cells)["gia1"].Value);

            tien0 = Data.ToDec((cells)["tien0"].Value);
            tien_nt0 = Data.ToDec((cells)["tien_nt0"].Value);
            tien_nt1 = Data.ToDec((cells)["tien_nt1"].Value);
            tien1 = Data.ToDec((cells)["tien1"].Value);

            tien_sau_ck_nt = Data.ToDec((cells)["tien_sau_ck_nt"].Value);
            tien_sau_ck = Data.ToDec((cells)["tien_sau_ck"].Value);

            ts_nk = Data.ToDec((cells)["ts_nk"].Value);
            nk_nt = Data.ToDec((cells)["nk_nt"].Value);
            nk = Data.ToDec((cells)["nk"].Value);
            ts_db = Data.ToDec((cells)["ts_db"].Value);
            db_nt = Data.ToDec((cells)["db_nt"].Value);
            db = Data.ToDec((cells)["db"].Value);
            tl_ck = Data.ToDec((cells)["tl_ck"].Value);
            ck_nt = Data.ToDec((cells)["ck_nt"].Value);
            ck = Data.ToDec((cells)["ck"].Value);
            sua_tien = (int)Data.ToDec(item["sua_tien"]);
            sua_gia = Data.ToInt((cells)["sua_gia"].Value);
        }
        #endregion
        #region Public method
        /// <summary>
        /// OnSo_luong_Changed already ends in UpdateGia through Ontien_nt0_Changed, so UpdateGia
        /// runs a second time here on the values the first pass left in the fields.
        /// </summary>
        internal static void So_luong_Changed(Infragistics.Windows.DataPresenter.CellCollection cells)
        {
            CellChangedCalculator calculator = new CellChangedCalculator(cells);
            calculator.OnSo_luong_Changed();
            //Tinh gia
            calculator.UpdateGia();

        }

        /// <summary>
        /// The one-argument overload recomputes the line amounts as well; passing false to the
        /// other overload updates gia0 and the later steps but leaves tien_nt0 and tien0 as they
        /// are.
        /// </summary>
        internal static void Gia_nt0_Changed(Infragistics.Windows.DataPresenter.CellCollection cells)
        {
            Gia_nt0_Changed(cells, true);
        }
        internal static void Gia_nt0_Changed(Infragistics.Windows.DataPresenter.CellCollection cells, bool IsUpdateTien0)
        {
            CellChangedCalculator calculator = new CellChangedCalculator(cells);
            calculator.OnGia_nt0_Changed(IsUpdateTien0);
            //Tinh gia
            calculator.UpdateGia();
        }

        internal static void Tien_nt0_Changed(Infragistics.Windows.DataPresenter.CellCollection cells)
        {
            CellChangedCalculator calculator = new CellChangedCalculator(cells);
            calculator.Ontien_nt0_Changed();
            //Tinh gia
            calculator.UpdateGia();
        }

        /// <summary>
        /// Discount and base-price changes skip the amount and discount steps. UpdateGia runs on
        /// the current cell values, with ck_nt and tien_sau_ck taken as they stand.
        /// </summary>
        internal static void Ck_Changed(Infragistics.Windows.DataPresenter.CellCollection cells)
        {
            CellChangedCalculator calculator = new CellChangedCalculator(cells);
            calculator.UpdateGia();
        }

        internal static void Gia0_Changed(Infragistics.Windows.DataPresenter.CellCollection cells)
        {
            CellChangedCalculator calculator = new CellChangedCalculator(cells);
            calculator.UpdateGia();
        }

        internal static void UpdateGia(Infragistics.Windows.DataPresenter.CellCollection cells)
        {
            CellChangedCalculator calculator = new CellChangedCalculator(cells);
            calculator.UpdateGia();
        }
        #endregion
        #region Private method
        /// <summary>
        /// Amount equals price × quantity. In the base currency one figure, rounded with
        /// M_ROUND_NT, fills both tien_nt0 and tien0. Otherwise each side uses its own price and
        /// rounding. A zero product leaves the existing amount in place, so clearing a price does
        /// not wipe an entered amount.
        /// </summary>
        private void OnSo_luong_Changed()
        {
            ////tien_nt0
            if ((ma_nt) == (StartUp.M_MA_NT0))
            {
                if ((gia_nt0 * so_luong) != (0))
                {
                    (cells)["tien_nt0"].Value = tien_nt0 = tien0 = SysFunc.Round((gia_nt0 * so_luong), StartUpTrans.M_ROUND_NT);
                    (cells)["tien0"].Value = (tien0);
                }
            }
            else
            {
                if ((gia_nt0 * so_luong) != (0))
                {
                    (cells)["tien_nt0"].Value = tien_nt0 = SysFunc.Round((gia_nt0 * so_luong), StartUpTrans.M_ROUND_NT);
                }
                if ((gia0 * so_luong) != (0))
                {
                    (cells)["tien0"].Value = tien0 = SysFunc.Round((gia0 * so_luong), StartUpTrans.M_ROUND);
                }
            }
            #region thue bvmt
            // Environmental tax is written straight into the row, for example so_luong 10,
            // muc_thue 2000 and tl_tinh_thue 50 give 10 × 2000 × 50 / 100 = 10000. When
            // StartUp.M_SD_THUE_BVMT is not 1, the stored value is kept and UpdateGia uses it as
            // is.
            System.Data.DataRowView item = (cells)["so_luong"].Record.DataItem as System.Data.DataRowView;
            var tl_tinh_thue = Data.ToDec((item)["tl_tinh_thue"]);
            var muc_thue = Data.ToDec((item)["muc_thue"]);
            if (StartUp.M_SD_THUE_BVMT == 1) (item)["thue_bvmt"] = SysFunc.Round(so_luong * muc_thue * tl_tinh_thue / 100, StartUpTrans.M_ROUND);
            #endregion

            ////tien_sau_ck_nt
            Ontien_nt0_Changed();
        }


        private void OnGia_nt0_Changed()
        {
            OnGia_nt0_Changed(true);
        }

        /// <summary>
        /// In the base currency gia0 always mirrors gia_nt0; in a foreign currency gia0 = gia_nt0 ×
        /// ty_gia, rounded with M_ROUND_GIA. Amounts are rewritten only when IsUpdateTien0 is true
        /// and the product is nonzero.
        /// </summary>
        private void OnGia_nt0_Changed(bool IsUpdateTien0)
        {
            if ((ma_nt) == (StartUp.M_MA_NT0))
            {
                //tien_nt0
                if (IsUpdateTien0 && (gia_nt0 * so_luong) != (0))
                {
                    // A nonzero sua_tien keeps the entered amount untouched in the base currency,
                    // where gia0 is still synced below.
                    if (sua_tien == 0)
                    {
                        (cells)["tien_nt0"].Value = tien_nt0 = SysFunc.Round((so_luong * gia_nt0), StartUpTrans.M_ROUND_NT);
                        (cells)["tien0"].Value = tien0 = (tien_nt0);
                    }
                }

                (cells)["gia0"].Value = gia0 = (gia_nt0);
            }
            else
            {
                //tien_nt0
                if (IsUpdateTien0 && (gia_nt0 * so_luong) != (0))
                {
                    // When sua_tien is nonzero, tien_nt0 keeps its entered value, but tien0 is
                    // still recomputed from it at ty_gia below; for example 1000 × 23000 =
                    // 23000000 before M_ROUND.
                    if (sua_tien == 0)
                        (cells)["tien_nt0"].Value = tien_nt0 = SysFunc.Round((so_luong * gia_nt0), StartUpTrans.M_ROUND_NT);
                }
                //gia0
                if ((gia_nt0 * ty_gia) != (0))
                {
                    (cells)["gia0"].Value = gia0 = SysFunc.Round((gia_nt0 * ty_gia), StartUpTrans.M_ROUND_GIA);
                }
                //tien0
                if (IsUpdateTien0 && (tien_nt0 * ty_gia) != (0))
                {
                    (cells)["tien0"].Value = tien0 = SysFunc.Round(
                        (tien_nt0 * ty_gia), StartUpTrans.M_ROUND);
                }
            }

            ////tien_sau_ck_nt
            Ontien_nt0_Changed();
        }

        /// <summary>
        /// Discount must come first because UpdateGia reads ck_nt and tien_sau_ck, which TinhCk
        /// sets.
        /// </summary>
        private void Ontien_nt0_Changed()
        {
            TinhCk();
            UpdateGia();
        }

        /// <summary>
        /// Discount comes from its rate, for example tien_nt0 1000 and tl_ck 5 give ck_nt 50 and
        /// tien_sau_ck_nt 950.
        /// </summary>
        private void TinhCk()
        {
            //ck_nt
            (cells)["ck_nt"].Value = ck_nt = SysFunc.Round((tien_nt0 * tl_ck / 100), StartUpTrans.M_ROUND_NT);
            //tien_sau_ck_nt
            (cells)["tien_sau_ck_nt"].Value = tien_sau_ck_nt = (tien_nt0 - ck_nt);
            // In the base currency, ck and tien_sau_ck are the foreign figures rounded with
            // M_ROUND.
            if ((ma_nt) == StartUp.M_MA_NT0)
            {
                //ck
                (cells)["ck"].Value = ck = SysFunc.Round((ck_nt), StartUpTrans.M_ROUND);
                //tien_sau_ck
                (cells)["tien_sau_ck"].Value = tien_sau_ck = SysFunc.Round((tien_nt0 - ck_nt), StartUpTrans.M_ROUND);
            }
            else
            {
                // In a foreign currency, the ck already in the cell is kept only when sua_tien is
                // 1 and ck is nonzero; otherwise ck = ck_nt × ty_gia, for example 50 × 23000 =
                // 1150000. Only the cell receives ck0, not the ck field, and tien_sau_ck = tien0 −
                // ck0 without rounding.
                decimal ck0 = Data.ToDec((cells)["ck"].Value);
                if (sua_tien != 1 || ck0 == 0)
                    ck0 = SysFunc.Round((ck_nt * ty_gia), StartUpTrans.M_ROUND);
                (cells)["ck"].Value = (ck0);
                //tien_sau_ck
                (cells)["tien_sau_ck"].Value = tien_sau_ck = (tien0 - ck0);
            }
        }

        /// <summary>
        /// Update gia 1
        /// </summary>
        private void UpdateGia()
        {
            // Per-unit price including pthq_nt net of discount comes first, then its conversion at
            // ty_gia, then the customs value and duties, and last the unit costs. Every division
            // by quantity is skipped when so_luong is 0, which falls back to the undivided price.
            DataRowView item = StartUpTrans.DsTrans.Tables[0].DefaultView[0];
            // Results from here on go to this DataRowView, not through cells, so the grid shows
            // them through its binding to the record.
            DataRowView item0 = (cells)["so_luong"].Record.DataItem as System.Data.DataRowView;

            // ty_gia_hq drives gia1, tien1 and the duties, while ty_gia drives pthq and
            // gia_gom_pthq. For example, with sua_gia 0, tien1 1000000, ts_nk 10 and ts_db 20 give
            // nk 100000 and db (1000000 + 100000) × 20 / 100 = 220000. When sua_gia is nonzero, nk
            // and db keep the values read in the constructor.
            decimal ty_gia10 = Data.ToDec((item)["ty_gia_hq"]);
            // gia_gom_pthq_nt = gia_nt0 + (pthq_nt − ck_nt) / so_luong, for example 10 + (30 − 10)
            // / 4 = 15.
            decimal gia_gom_pthq_nt0 = Data.ToDec((item0)["gia_gom_pthq_nt"]);
            decimal pthq_nt = Data.ToDec((item0)["pthq_nt"]);
            decimal pthq = Data.ToDec((item0)["pthq"]);
            decimal gia_gom_pthq0 = Data.ToDec((item0)["gia_gom_pthq"]);
            // Reread from the row, so a thue_bvmt just written by OnSo_luong_Changed is included.
            decimal thue_bvmt0 = Data.ToDec((item0)["thue_bvmt"]);
            // cp enters only gia, which is the full total (tien_sau_ck + pthq + db + nk +
            // thue_bvmt + cp) divided by quantity. gia2 and tien2 leave cp out.
            decimal cp0 = Data.ToDec((item0)["cp"]);

            //Gia_gom_pthq_nt
            if (so_luong == 0)
                (item0)["gia_gom_pthq_nt"] = gia_gom_pthq_nt0 = gia_nt0;
            else
                (item0)["gia_gom_pthq_nt"] = gia_gom_pthq_nt0 = gia_nt0 +
                    SysFunc.Round((pthq_nt - ck_nt) / so_luong, StartUpTrans.M_ROUND_GIA_NT);
            //pthq
            if ((item)["ma_nt"].ToString().Equals(StartUp.M_MA_NT0))
            {
                (item0)["pthq"] = pthq = pthq_nt;
                //Gia_gom_pthq
                (item0)["gia_gom_pthq"] = gia_gom_pthq0 = gia_gom_pthq_nt0;
            }
            else
            {
                (item0)["pthq"] = pthq = SysFunc.Round((pthq_nt * ty_gia), StartUpTrans.M_ROUND);
                //Gia_gom_pthq
                (item0)["gia_gom_pthq"] = gia_gom_pthq0 = SysFunc.Round((gia_gom_pthq_nt0 * ty_gia), StartUpTrans.M_ROUND_GIA);
            }

            //Gia_f
            if (sua_gia == 0)
            {
                (item0)["gia1"] = gia1 =
                    SysFunc.Round((gia_gom_pthq_nt0 * ty_gia10), StartUpTrans.M_ROUND_GIA);
                (item0)["tien1"] = tien1 =
                    SysFunc.Round(((tien_nt0 + pthq_nt - ck_nt) * ty_gia10), StartUpTrans.M_ROUND);

                ////nk
                (item0)["nk"] = nk = SysFunc.Round((tien1 * ts_nk / 100), StartUpTrans.M_ROUND);
                ////db
                (item0)["db"] = db = SysFunc.Round(((tien1 + nk) * ts_db / 100), StartUpTrans.M_ROUND);
            }

            //Gia_2
            if (so_luong == 0)
                item0["gia2"] = (item0)["gia"] = gia_gom_pthq0;
            else
            {
                (item0)["gia2"] = gia_gom_pthq0 + SysFunc.Round((nk + db + thue_bvmt0) / so_luong, StartUpTrans.M_ROUND_GIA);
                (item0)["gia"] = SysFunc.Round((tien_sau_ck + pthq + db + nk + thue_bvmt0 + cp0) / so_luong, StartUpTrans.M_ROUND_GIA);
            }
            //Tien_2
            (item0)["tien2"] = tien_sau_ck + pthq + db + nk + thue_bvmt0;
        }
        #endregion
    }
    #endregion

    #region CellNkChangedCalculator
    /// <summary>
    /// Calculator for import duty and special tax cell changes.
    /// </summary>
    ///
    internal sealed class CellNkChangedCalculator
    {
        #region Variables
        /// <summary>
        /// Same snapshot as CellChangedCalculator plus ty_gia_hq. It holds no discount fields,
        /// because each step reads ck_nt from the row.
        /// </summary>
        private string ma_nt = "VND";
        private decimal ty_gia = 0;
        private decimal ty_gia_hq = 0;
        private decimal so_luong = 0;
        private decimal gia_nt0 = 0;
        private decimal gia0 = 0;
        private decimal gia_nt1 = 0;
        private decimal gia1 = 0;
        private decimal tien_nt0 = 0;
        private decimal tien0 = 0;
        private decimal tien_nt1 = 0;
        private decimal tien1 = 0;
        private decimal ts_nk = 0;
        private decimal nk_nt = 0;
        private decimal nk = 0;
        private decimal ts_db = 0;
        private decimal db_nt = 0;
        private decimal db = 0;
        private int sua_gia = 0;
        private int sua_tien = 0;
        private Infragistics.Windows.DataPresenter.CellCollection cells = null;
        #endregion
        #region Constructor
        /// <summary>
        /// Fills the fields the same way as the other constructor, with ty_gia_hq also taken from
        /// the header row.
        /// </summary>
        public CellNkChangedCalculator(Infragistics.Windows.DataPresenter.CellCollection cells)
        {
            this.cells = cells;
            DataRowView item = StartUpTrans.DsTrans.Tables[0].DefaultView[0];
            ty_gia = Data.ToDec((item)["ty_gia"]);
            ty_gia_hq = Data.ToDec((item)["ty_gia_hq"]);
            ma_nt = (item)["ma_nt"].ToString().Trim();
            so_luong = Data.ToDec((cells)["so_luong"].Value);
            gia_nt0 = Data.ToDec((cells)["gia_nt0"].Value);
            gia0 = Data.ToDec((cells)["gia0"].Value);
            gia_nt1 = Data.ToDec((cells)["gia_nt1"].Value);
            gia1 = Data.ToDec((cells)["gia1"].Value);

            tien0 = Data.ToDec((cells)["tien0"].Value);
            tien_nt0 = Data.ToDec((cells)["tien_nt0"].Value);
            tien_nt1 = Data.ToDec((cells)["tien_nt1"].Value);
            tien1 = Data.ToDec((cells)["tien1"].Value);

            ts_nk = Data.ToDec((cells)["ts_nk"].Value);
            nk_nt = Data.ToDec((cells)["nk_nt"].Value);
            nk = Data.ToDec((cells)["nk"].Value);
            ts_db = Data.ToDec((cells)["ts_db"].Value);
            db_nt = Data.ToDec((cells)["db_nt"].Value);
            db = Data.ToDec((cells)["db"].Value);
            sua_tien = (int)Data.ToDec(item["sua_tien"]);
            sua_gia = Data.ToInt((cells)["sua_gia"].Value);
        }
        #endregion
        #region Public method
        internal static void Ts_nk_Changed(Infragistics.Windows.DataPresenter.CellCollection cells)
        {
            CellNkChangedCalculator calculator = new CellNkChangedCalculator(cells);
            calculator.OnTs_nk_Changed();
        }
        #endregion
        #region Private method
        /// <summary>
        /// Locals read from the row shadow the fields of the same name, such as tien1, ts_nk, nk
        /// and db, so the new rate and the stored amounts come from the row. gia_nt0, tien_nt0,
        /// ty_gia and the sua flags still come from the constructor snapshot, and quantity is
        /// so_luong0 from the row.
        /// </summary>
        private void OnTs_nk_Changed()
        {
            System.Data.DataRowView item = (cells)["so_luong"].Record.DataItem as System.Data.DataRowView;
            decimal so_luong0 = Data.ToDec((item)["so_luong"]);
            decimal tien1 = Data.ToDec((item)["tien1"]);
            decimal tien_sau_ck = Data.ToDec((item)["tien_sau_ck"]);
            decimal gia_gom_pthq_nt = Data.ToDec((item)["gia_gom_pthq_nt"]);
            decimal pthq_nt = Data.ToDec((item)["pthq_nt"]);
            decimal pthq = Data.ToDec((item)["pthq"]);
            decimal ck_nt = Data.ToDec((item)["ck_nt"]);
            decimal ck = Data.ToDec((item)["ck"]);
            decimal thue_bvmt0 = Data.ToDec((item)["thue_bvmt"]);
            decimal gia_gom_pthq = Data.ToDec((item)["gia_gom_pthq"]);
            decimal tien0 = Data.ToDec((item)["tien0"]);
            decimal gia0 = Data.ToDec((item)["gia0"]);
            decimal ts_nk = Data.ToDec((item)["ts_nk"]);
            decimal nk = Data.ToDec((item)["nk"]);
            decimal ts_db = Data.ToDec((item)["ts_db"]);
            decimal db = Data.ToDec((item)["db"]);

            // Same per-unit formula as in UpdateGia, with the zero-quantity fallback to gia_nt0.
            if (so_luong0 == 0)
                (item)["gia_gom_pthq_nt"] = gia_gom_pthq_nt = gia_nt0;
            else
                (item)["gia_gom_pthq_nt"] = gia_gom_pthq_nt = gia_nt0 +
                    SysFunc.Round((pthq_nt - ck_nt) / so_luong0, StartUpTrans.M_ROUND_GIA_NT);

            // In a foreign currency, pthq and gia_gom_pthq are recomputed only when sua_tien is 0;
            // otherwise the row values carry into the unit costs below.
            if (ma_nt == StartUp.M_MA_NT0)
            {
                (item)["pthq"] = pthq = pthq_nt;
                (item)["gia_gom_pthq"] = gia_gom_pthq = gia_gom_pthq_nt;
            }
            else
            {
                if (sua_tien == 0)
                {
                    (item)["pthq"] = pthq = SysFunc.Round((pthq_nt * ty_gia), StartUpTrans.M_ROUND);

                    (item)["gia_gom_pthq"] = gia_gom_pthq = SysFunc.Round((gia_gom_pthq_nt * ty_gia), StartUpTrans.M_ROUND_GIA);
                }
            }
            // When sua_gia is nonzero, tien1 stays at its row value and the duties below are
            // recomputed from it.
            if (sua_gia == 0)
            {
                (item)["gia1"] = gia1 = SysFunc.Round((gia_gom_pthq_nt * ty_gia_hq), StartUpTrans.M_ROUND_GIA);
                (item)["tien1"] = tien1 = SysFunc.Round(((tien_nt0 + pthq_nt - ck_nt) * ty_gia_hq), StartUpTrans.M_ROUND);

                //Neu sua tay thi ko tinh lai
                if (sua_tien == 1 && ma_nt != StartUp.M_MA_NT0)
                {
                    // With entered amounts in a foreign currency and no foreign pthq, the row's
                    // base-currency pthq is added on top of the customs-rate figures.
                    if (pthq_nt == 0)
                    {
                        //Xu ly loi lam tron
                        decimal gia10, tien10;
                        gia10 = SysFunc.Round((gia_gom_pthq_nt * ty_gia_hq), StartUpTrans.M_ROUND_GIA);
                        tien10 = SysFunc.Round(((tien_nt0 - ck_nt) * ty_gia_hq), StartUpTrans.M_ROUND) + pthq;
                        // The per-unit share is not rounded; for example 15 × 23000 = 345000 plus
                        // pthq 40000 over so_luong0 4 gives gia1 355000.
                        gia10 = gia10 + (so_luong0 == 0 ? 0 : (pthq / so_luong0));
                        (item)["gia1"] = gia1 = gia10;
                        (item)["tien1"] = tien1 = tien10;
                    }
                }
            }

            (item)["nk"] = nk = SysFunc.Round((tien1 * ts_nk / 100), StartUpTrans.M_ROUND);
            (item)["db"] = db = SysFunc.Round(((tien1 + nk) * ts_db / 100), StartUpTrans.M_ROUND);

            // gia2 = gia_gom_pthq + (db + nk + thue_bvmt) / qty, and gia = gia2 + cp / qty, each
            // share rounded separately. For example 100000 + 50000 / 10 = 105000, then + 20000 /
            // 10 = 107000. tien2 leaves cp out.
            decimal gia2 = 0, tien2 = 0, gia = 0;
            decimal cp0 = Data.ToDec((item)["cp"]);
            if (so_luong0 == 0)
            {
                (item)["gia2"] = gia2 = gia_gom_pthq;
            }
            else
            {
                (item)["gia2"] = gia2 = gia_gom_pthq + SysFunc.Round((db + nk + thue_bvmt0) / so_luong0, StartUpTrans.M_ROUND_GIA);
            }
            (item)["tien2"] = tien2 = tien_sau_ck + pthq + db + nk + thue_bvmt0;
            (item)["gia"] = gia = gia2 + (so_luong0 == 0 ? 0 : SysFunc.Round(cp0 / so_luong0, StartUpTrans.M_ROUND_GIA));

        }

        /// <summary>
        /// Entry point for a change of ts_db. It builds a fresh snapshot and reruns only the
        /// special-tax step and the unit costs.
        /// </summary>
        internal static void Ts_db_Changed(Infragistics.Windows.DataPresenter.CellCollection cells)
        {
            CellNkChangedCalculator calculator = new CellNkChangedCalculator(cells);
            calculator.OnTs_db_Changed();
        }

        /// <summary>
        /// Only db is recomputed, from tien1 and the nk stored in the row, so db = (tien1 + nk) ×
        /// ts_db / 100. nk and the customs value stay as they are.
        /// </summary>
        private void OnTs_db_Changed()
        {
            System.Data.DataRowView item = (cells)["so_luong"].Record.DataItem as System.Data.DataRowView;
            decimal so_luong0 = Data.ToDec((item)["so_luong"]);
            decimal tien_sau_ck = Data.ToDec((item)["tien_sau_ck"]);
            decimal gia0 = Data.ToDec((item)["gia0"]);
            decimal tien0 = Data.ToDec((item)["tien0"]);
            decimal tien1 = Data.ToDec((item)["tien1"]);
            decimal gia_gom_pthq = Data.ToDec((item)["gia_gom_pthq"]);
            decimal pthq = Data.ToDec((item)["pthq"]);
            decimal ts_nk = Data.ToDec((item)["ts_nk"]);
            decimal nk = Data.ToDec((item)["nk"]);
            decimal ts_db = Data.ToDec((item)["ts_db"]);
            decimal db = Data.ToDec((item)["db"]);
            decimal thue_bvmt0 = Data.ToDec((item)["thue_bvmt"]);

            (item)["db"] = db = SysFunc.Round(((tien1 + nk) * ts_db / 100), StartUpTrans.M_ROUND);

            // The unit-cost part is the same as in OnTs_nk_Changed: a zero so_luong0 sets gia2 to
            // gia_gom_pthq, and cp is added to gia only when quantity is nonzero.
            decimal gia2 = 0, tien2 = 0, gia = 0;
            decimal cp0 = Data.ToDec((item)["cp"]);
            decimal ck_nt0 = Data.ToDec((item)["ck_nt"]);
            decimal ck0 = Data.ToDec((item)["ck"]);
            if (so_luong0 == 0)
            {
                (item)["gia2"] = gia2 = gia_gom_pthq;
            }
            else
            {
                (item)["gia2"] = gia2 = gia_gom_pthq + SysFunc.Round((db + nk + thue_bvmt0) / so_luong0, StartUpTrans.M_ROUND_GIA);
            }
            (item)["tien2"] = tien2 = tien_sau_ck + pthq + db + nk + thue_bvmt0;

            (item)["gia"] = gia = gia2 + (so_luong0 == 0 ? 0 : SysFunc.Round(cp0 / so_luong0, StartUpTrans.M_ROUND_GIA));
        }
        #endregion
    }
    #endregion
}

/*
 * A WPF grid layout whose grid (GrdCt) is bound to a DataView. On Loaded it fetches shared binding
 * objects from its resources and sets two of them from startup and option values. UpdateDataSource
 * rebuilds the grid's table from another view, merging rows that match on item, unit, prices, tax
 * and discount. The fields stay null until Loaded has run.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Infragistics.Windows.DataPresenter;
using DalnoLio;
using static DalnoLio.Sys;

namespace INSOCTPN4.Components
{
    public partial class CTGopVT : GridLayout
    {
        public CodeValueBindingObject IsInEditMode;
        public CodeValueBindingObject IsInEInvoice;
        public CodeValueBindingObject Voucher_Ma_nt0;
        CodeValueBindingObject Voucher_Lan0;
        CodeValueBindingObject Sd2Dvt;
        private FrmINSOCTPN4 _owner = null;

        /// <summary>
        /// Lazily casts the hosting window and caches it. It returns null in the designer, and it
        /// looks the window up again while no window is found.
        /// </summary>
        private FrmINSOCTPN4 Owner
        {
            get
            {
                if (DesignerProperties.GetIsInDesignMode(this))
                    return null;

                if (_owner == null)
                    _owner = (FrmINSOCTPN4)Window.GetWindow(this);
                return _owner;
            }
        }
        public CTGopVT()
        {
            this.InitializeComponent();
        }

        private void GridLayout_Loaded(object sender, RoutedEventArgs e)
        {
            // Skips resource lookups and startup/option reads at design time.
            if (DesignerProperties.GetIsInDesignMode(this)) return;

            // FindResource throws if a key is missing, so every key must exist in this control's
            // resources or an ancestor's.
            IsInEditMode = (CodeValueBindingObject)this.FindResource("IsInEditMode");
            IsInEInvoice = (CodeValueBindingObject)this.FindResource("IsInEInvoice");
            Voucher_Ma_nt0 = (CodeValueBindingObject)this.FindResource("Voucher_Ma_nt0");
            Voucher_Lan0 = (CodeValueBindingObject)FindResource("Voucher_Lan0");
            Sd2Dvt = (CodeValueBindingObject)FindResource("sd2dvt");
            

            // Biến cho Độc lập dữ liệu khi nhập ngôn ngữ ngoại tệ
            Voucher_Lan0.Value = StartupBase.M_LAN.Equals("V");

            // Set Option
            Sd2Dvt.Text = Option.M_2DVT_CK;
            // Text keeps the raw option string, while Value is true only when it equals "1"
            // exactly.
            Sd2Dvt.Value = Option.M_2DVT_CK == "1";
        }

        /// <summary>
        /// Groups rows of tbl on trimmed text keys and decimal prices and rates. Quantities,
        /// amounts, discounts and taxes are summed, the tax rate takes the maximum, and names come
        /// from the group's first row. For example, two matching rows with so_luong 2 and 3 become
        /// one row with 5.
        /// </summary>
        internal void UpdateDataSource(DataView tbl)
        {
            var dtd = ((DataPresenterBase)GrdCt).DataSource as DataView;
            DataTable tbl_ = dtd.Table;

            // The query is deferred and only runs when the loop below enumerates it, after tbl_
            // has been cleared.
            var query = from DataRowView r in tbl
                group r by new { stt_rec = r["stt_rec"].ToString().Trim(), 
                    ma_vt = r["ma_vt"].ToString().Trim(),
                    dvt = r["dvt"].ToString().Trim(),
                    gia_nt2 = r["gia_nt2"].ToDec(),
                    gia2 = r["gia2"].ToDec(),
                    ma_thue_i = r["ma_thue_i"].ToString().Trim(),
                    tl_ck = r["tl_ck"].ToDec(), 
                    km_ck = r["km_ck"].ToString().Trim()
                                                } 
                    into g
                select new
                {
                    g.Key.stt_rec,
                    stt_rec0 = g.Min(x => x["stt_rec0"].ToString()),
                    g.Key.ma_vt,
                    g.Key.dvt,
                    ten_vt = g.First()["ten_vt"].ToString(),
                    ten_vt2 = g.First()["ten_vt2"].ToString(),
                    g.Key.gia_nt2,
                    g.Key.gia2,
                    so_luong = g.Sum(c => c["so_luong"].ToDec()),
                    tien_nt2 = g.Sum(c => c["tien_nt2"].ToDec()),
                    tien2 = g.Sum(c => c["tien2"].ToDec()),
                    g.Key.ma_thue_i,
                    g.Key.tl_ck,
                    g.Key.km_ck,
                    ck_nt = g.Sum(c => c["ck_nt"].ToDec()),
                    ck = g.Sum(c => c["ck"].ToDec()),
                    thue_suati = g.Max(c => c["thue_suati"].ToDec()),
                    thue_nt = g.Sum(c => c["thue_nt"].ToDec()),
                    thue = g.Sum(c => c["thue"].ToDec()),
                };
            
            // Views the whole underlying table, ignoring any filter on tbl, and sorts it so
            // FindRows can search by record and line.
            DataView dvsql = new DataView(tbl.Table);
            dvsql.Sort = "stt_rec,stt_rec0";

            tbl_.Clear();
            foreach (var row in query)
            {
                var r = tbl_.NewRow();

                var rw = dvsql.FindRows(new[] {row.stt_rec,row.stt_rec0});
                // Copies that row's values as a base for the columns not aggregated. The copy is
                // positional, so both tables need the same column layout.
                if (rw.Any()) r.ItemArray = rw[0].Row.ItemArray;

                r["ma_vt"] = (object)row.ma_vt;
                r["dvt"] = (object)row.dvt;
                r["ten_vt"] = (object)row.ten_vt;
                r["ten_vt2"] = (object)row.ten_vt2;

                r["so_luong"] = (object)row.so_luong;
                r["gia_nt2"] = (object)row.gia_nt2;
                r["gia2"] = (object)row.gia2;
                r["tien_nt2"] = (object)row.tien_nt2;
                r["tien2"] = (object)row.tien2;
                r["ma_thue_i"] = (object)row.ma_thue_i;
                r["tl_ck"] = (object)row.tl_ck;
                r["km_ck"] = (object)row.km_ck;
                r["ck_nt"] = (object)row.ck_nt;
                r["ck"] = (object)row.ck;
                r["thue_suati"] = (object)row.thue_suati;
                r["thue_nt"] = (object)row.thue_nt;
                r["thue"] = (object)row.thue;
                
                tbl_.Rows.Add(r);
            }
            // Marks the rebuilt rows as unchanged so they don't count as pending inserts.
            tbl_.AcceptChanges();
        }
    }
}

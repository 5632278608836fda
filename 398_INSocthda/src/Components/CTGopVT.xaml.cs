/*
 * A grid layout component that, once loaded, takes shared binding objects from its resources and
 * sets a language flag and two-unit option flags from startup settings. UpdateDataSource rebuilds
 * the grid's own table from a detail view by merging rows that share record, item, unit, prices,
 * tax code, discount rate and km_ck, summing their quantities, amounts, discounts and taxes. Each
 * merged row starts as a copy of the source row with the smallest stt_rec0 in its group, and the
 * merged values then overwrite it. Owner finds the hosting window on first use and caches it.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using JalroTra;
using SmVoucherLib;
using static JalroTra.Sys;
using System.Data;
using System.ComponentModel;
using Infragistics.Windows.DataPresenter;
using INSocthda;
namespace INSocthda.Components
{
    public partial class CTGopVT : GridLayout
    {
        /// <summary>
        /// These public binding objects stay null until GridLayout_Loaded fills them from
        /// resources.
        /// </summary>
        public CodeValueBindingObject IsInEditMode;
        public CodeValueBindingObject IsInEInvoice;
        public CodeValueBindingObject Voucher_Ma_nt0;
        CodeValueBindingObject Voucher_Lan0, Sd2Dvt;
        /// <summary>
        /// Cached host window, filled by the first Owner read outside the designer.
        /// </summary>
        private FrmINSocthda _owner = null;

        public CTGopVT()
        {
            InitializeComponent();
        }


        private void GridLayout_Loaded(object sender, RoutedEventArgs e)
        {
            // Resource lookups and startup option reads run only at runtime, never in the
            // designer.
            if (DesignerProperties.GetIsInDesignMode(this))
                return;
            this.IsInEditMode = (CodeValueBindingObject)this.FindResource("IsInEditMode");
            this.IsInEInvoice = (CodeValueBindingObject)this.FindResource("IsInEInvoice");
            this.Voucher_Ma_nt0 = (CodeValueBindingObject)this.FindResource("Voucher_Ma_nt0");
            this.Voucher_Lan0 = (CodeValueBindingObject)this.FindResource("Voucher_Lan0");
            this.Sd2Dvt = (CodeValueBindingObject)this.FindResource("sd2dvt");
            // Voucher_Lan0 is true only when the startup language code is exactly "V".
            this.Voucher_Lan0.Value = StartUpTrans.M_LAN.Equals("V");
            this.Sd2Dvt.Text = JalroTra.Sys.Option.M_2DVT_CK;
            // Sd2Dvt keeps the raw option text in Text and a boolean in Value that is true only
            // for "1".
            this.Sd2Dvt.Value = JalroTra.Sys.Option.M_2DVT_CK == "1";
        }

        private FrmINSocthda Owner
        {
            get
            {
                if (DesignerProperties.GetIsInDesignMode(this))
                    return null;
                // If the control is not yet in a window, GetWindow gives null, nothing is cached,
                // and the lookup is retried on the next read.
                return this._owner ?? (this._owner = (FrmINSocthda)Window.GetWindow(this));
            }
        }

        internal void UpdateDataSource(DataView tbl)
        {
            // The grid's DataSource must be a DataView; with any other source, as yields null and
            // the next line throws.
            DataView sdataview = (this.GrdCt.DataSource as DataView);
            DataTable sdt = (DataTable)sdataview.Table;
            // String keys are trimmed, so "A" and "A " fall into one group. For example, two rows
            // with the same key and so_luong 2 and 3 become one row with so_luong 5; thue_suati
            // takes the group's largest rate instead of a sum.
            var list = tbl.Cast<DataRowView>().GroupBy(a => new
            {
                stt_rec = a["stt_rec"].ToString().Trim(),
                ma_vt = a["ma_vt"].ToString().Trim(),
                dvt = a["dvt"].ToString().Trim(),
                gia_nt2 = JalroTra.Sys.Data.ToDec(a["gia_nt2"]),
                gia2 = JalroTra.Sys.Data.ToDec(a["gia2"]),
                ma_thue_i = a["ma_thue_i"].ToString().Trim(),
                tl_ck = JalroTra.Sys.Data.ToDec(a["tl_ck"]),
                km_ck = a["km_ck"].ToString().Trim(),
                
            }).Select(b => new
            {
                stt_rec = b.Key.stt_rec,
                stt_rec0 = b.Min(x => x["stt_rec0"].ToString()),
                ma_vt = b.Key.ma_vt,
                dvt = b.Key.dvt,
                ten_vt = b.First()["ten_vt"].ToString(),
                ten_vt2 = b.First()["ten_vt2"].ToString(),
                gia_nt2 = b.Key.gia_nt2,
                gia2 = b.Key.gia2,
                so_luong = b.Sum(c => JalroTra.Sys.Data.ToDec(c["so_luong"])),
                tien_nt2 = b.Sum(c => JalroTra.Sys.Data.ToDec(c["tien_nt2"])),
                tien2 = b.Sum(c => JalroTra.Sys.Data.ToDec(c["tien2"])),
                ma_thue_i = b.Key.ma_thue_i,
                tl_ck = b.Key.tl_ck,
                km_ck = b.Key.km_ck,
                ck_nt = b.Sum(c => JalroTra.Sys.Data.ToDec(c["ck_nt"])),
                ck = b.Sum(c => JalroTra.Sys.Data.ToDec(c["ck"])),
                thue_suati = b.Max(c => JalroTra.Sys.Data.ToDec(c["thue_suati"])),
                thue_nt = b.Sum(c => JalroTra.Sys.Data.ToDec(c["thue_nt"])),
                thue = b.Sum(c => JalroTra.Sys.Data.ToDec(c["thue"])),
            });
            // A fresh view over the whole underlying table ignores any filter on tbl. The sort on
            // stt_rec,stt_rec0 is what lets FindRows search by those two values.
            DataView sdataview2 = new DataView(tbl.Table);
            sdataview2.Sort = "stt_rec,stt_rec0";
            sdt.Clear();
            foreach (var o in list)
            {
                var snewrow = sdt.NewRow();
                var dtlp = sdataview2.FindRows(new string[] { o.stt_rec, o.stt_rec0 });//tìm dòng sẽ lấy dữ liệu
                if (dtlp.Any())
                    snewrow.ItemArray = dtlp[0].Row.ItemArray;
                snewrow["ma_vt"] = o.ma_vt;
                snewrow["dvt"] = o.dvt;
                snewrow["ten_vt"] = o.ten_vt;
                snewrow["ten_vt2"] = o.ten_vt2;
                snewrow["so_luong"] = o.so_luong;
                snewrow["gia_nt2"] = o.gia_nt2;
                snewrow["gia2"] = o.gia2;
                snewrow["tien_nt2"] = o.tien_nt2;
                snewrow["tien2"] = o.tien2;
                snewrow["ma_thue_i"] = o.ma_thue_i;
                snewrow["tl_ck"] = o.tl_ck;
                snewrow["km_ck"] = o.km_ck;
                snewrow["ck_nt"] = o.ck_nt;
                snewrow["ck"] = o.ck;
                snewrow["thue_suati"] = o.thue_suati;
                snewrow["thue_nt"] = o.thue_nt;
                snewrow["thue"] = o.thue;
                sdt.Rows.Add(snewrow);
            }
            // Accepting changes marks the rebuilt rows as unchanged, so they are not reported as
            // added rows.
            sdt.AcceptChanges();
        }
    }
}

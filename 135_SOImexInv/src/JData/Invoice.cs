/*
 * Plain data types shape JSON invoice lists read with Newtonsoft.Json. InvoiceCollection carries
 * an array of Invoice in datas alongside total, state and time. Each Invoice holds TaxRate rows
 * and Other entries. Public fields are matched to JSON keys by name. Most amounts stay strings,
 * while TaxRate uses nullable decimals, so a missing amount becomes null instead of zero.
 */
using System;
using Newtonsoft.Json;

namespace SOImexInv.JData
{
    public class Invoice
    {
        public string nbmst;

        public string khmshdon;

        public string khhdon;

        public string shdon;

        public string mhdon;

        public string dvtte;

        public string hdon;

        public string hsgcma;

        public string hsgoc;

        public string hthdon;

        public TaxRate[] thttltsuat;

        public Other[] ttkhac;

        public string thtttoan;

        public string id;

        public string nbdchi;

        public string nbten;

        public string nmdchi;

        public string nmmst;

        public string nmten;

        /// <summary>
        /// These fields are non-nullable, so a JSON null cannot be read into them, while an absent
        /// key leaves default(DateTimeOffset). The offset in the text is kept.
        /// </summary>
        [JsonProperty("tdlap")] public DateTimeOffset tdlap;

        [JsonProperty("ncnhat")] public DateTimeOffset ncnhat;

        public string tgia;

        public string tgtcthue;

        public string tgtthue;

        public string ttcktmai;

        public string tgtttbso;

        public string tgtphi;

        public string tgtttbchu;

        public string thdon;

        public string tthai;

        public string ttxly;

        public string mkhang;//mã khách hàng
        public string nbcks;


    }

    /// <summary>
    /// This is the top-level list wrapper. datas holds the invoices, and total and time are read as
    /// integers.
    /// </summary>
    public class InvoiceCollection
    {
        public Invoice[] datas;

        public int total;

        public string state;

        public int time;
    }

    public class Other
    {
        public string ttruong;

        public string kdlieu;

        public string dlieu;
    }

    public class Signing
    {
        public string Subject;

        [JsonProperty("SigningTime")] public DateTimeOffset SigningTime;
    }

    /// <summary>
    /// Nullable amounts distinguish an absent or null value from a real zero.
    /// </summary>
    public class TaxRate
    {
        public string tsuat;

        public decimal? thtien;

        public decimal? tthue;
    }
}

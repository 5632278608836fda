/*
 * Small predicate holders that LINQ filters over key/value pairs, string lists and DataRows use.
 * Each class stores the value to match in a public field, and its methods compare a row or item
 * against that field. The field must be set before a method is passed as a delegate, or the
 * comparison runs against null. All string tests use ==, which is ordinal and case-sensitive.
 * AdjustmentResult also carries a DocumentTypeLookup in HeaderFilter, so one object can hold both
 * the header voucher-type test and the error-code test.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using JalroTra;

namespace CALMEVIA
{
    public partial class CALMEVIA : StartupBase
    {
        private sealed partial class DocumentTypeLookup
        {
            public string HeaderVoucherType;

            /// <summary>
            /// Compares only the pair's Key; the Value is ignored.
            /// </summary>
            public bool MatchesHeaderType(KeyValuePair<string, string> x) => x.Key == HeaderVoucherType;
        }

        private sealed class AdjustmentResult
        {
            public DocumentTypeLookup HeaderFilter;
            public string error_code;

            /// <summary>
            /// The four error-code classes below work the same way; a null error_code matches only
            /// null items.
            /// </summary>
            public bool MatchesErrorCodeHeader(string x) => x == error_code;
        }

        private sealed class ErrorCodeMatcher
        {
            public string error_code;

            public bool MatchesErrorCodeValue(string x) => x == error_code;
        }

        private sealed class DestroyResult
        {
            public string error_code;

            public bool HasErrorCode(string x) => x == error_code;
        }

        private sealed class ErrorCodeTester
        {
            public string error_code;

            public bool IsErrorCode(string x) => x == error_code;
        }

        private sealed class ErrorCodeVerifier
        {
            public string error_code;

            public bool IsSameErrorCode(string x) => x == error_code;
        }

        private sealed class DestroyErrorInfo
        {
            public string error_code;

            public bool EqualsErrorCode(string x) => x == error_code;
        }

        private sealed class TaxRowFilter
        {
            public string stt_rec;

            /// <summary>
            /// Field&lt;string&gt; returns null for DBNull, so a DBNull key matches only when
            /// stt_rec is null.
            /// </summary>
            public bool MatchesVoucherNumber(DataRow x) => (x).Field<string>("key") == stt_rec;

            /// <summary>
            /// The &amp;&amp; stops early, so is_tax is read only on rows whose key matches. The
            /// three methods after this one run the same test.
            /// </summary>
            public bool IsTaxedVoucher(DataRow x) => (x).Field<string>("key") == stt_rec && JalroTra.Sys.Data.ToBool(x["is_tax"]);

            public bool IsTaxedVoucherRow(DataRow x) => (x).Field<string>("key") == stt_rec && JalroTra.Sys.Data.ToBool(x["is_tax"]);

            public bool IsTaxedVoucherLine(DataRow x) => (x).Field<string>("key") == stt_rec && JalroTra.Sys.Data.ToBool(x["is_tax"]);

            public bool IsTaxedVoucherEntry(DataRow x) => (x).Field<string>("key") == stt_rec && JalroTra.Sys.Data.ToBool(x["is_tax"]);
        }

        private sealed class RowFilter
        {
            public string VoucherType;

            /// <summary>
            /// Unlike ma_loai below, ma_ct is compared without trimming, so padded values do not
            /// match.
            /// </summary>
            public bool MatchesVoucherType(DataRow x) => x["ma_ct"].ToString() == VoucherType;
        }

        private sealed class ReleaseVoucherInfo
        {
            public string VoucherType;
            public string stt_rec;

            /// <summary>
            /// A row matches only when both stt_rec and ma_ct are equal.
            /// </summary>
            public bool MatchesVoucherKey(DataRow r) => r.Field<string>("stt_rec") == stt_rec && r.Field<string>("ma_ct") == VoucherType;
        }

        private sealed class ReleaseInvoiceKey
        {
            public string VoucherType;
            public string stt_rec;

            public bool MatchesVoucherKeyRow(DataRow r) => r.Field<string>("stt_rec") == stt_rec && r.Field<string>("ma_ct") == VoucherType;
        }

        private sealed class AdjustmentFilter
        {
            public string stt_rec;

            /// <summary>
            /// ma_loai is trimmed first, so " 90 " counts as "90". Together with IsOtherKind this
            /// splits the rows of one key into two sets; rows with another key are in neither.
            /// </summary>
            public bool IsSpecialKind(DataRow x) => x["key"].ToString() == stt_rec && x["ma_loai"].ToString().Trim() == "90";

            public bool IsOtherKind(DataRow x) => x["key"].ToString() == stt_rec && x["ma_loai"].ToString().Trim() != "90";
        }

        private sealed class DateFilter
        {
            public string date;

            public bool MatchesDate(string x) => x == date;
        }

        private sealed class DateKeyFilter
        {
            public string date;

            public bool MatchesDateKey(string x) => x == date;
        }

        private sealed class TaxRateContext
        {
            public DataSet data;

            /// <summary>
            /// Excludes a row when the second table of data has an xu_ly column and the row's
            /// trimmed xu_ly equals GetTinhChat("4"), or when the row's own table has thue_suati
            /// and it parses to -9. Either test alone is enough.
            /// </summary>
            public bool IsExcludedTaxRow(DataRow x) => (data.Tables[1].Columns.Contains("xu_ly") && x["xu_ly"].ToString().Trim() == GetTinhChat("4")) || (x.Table.Columns.Contains("thue_suati") && ParseDecimal(x["thue_suati"], 0) == -9);
        }

    }
}

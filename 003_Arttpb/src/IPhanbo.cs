using JalroTra;
using System.Data.SqlClient;
using Infragistics.Windows.Editors;
using System.Windows;
using System.Windows.Controls;
using SmErrorLib;
using LorlaNor;
using System.Windows.Threading;


namespace Arttpb
{
    /// <summary>
    /// Settings a payment-allocation view reads: date range, account, customer, business unit and
    /// view title.
    /// </summary>
    public interface IPhanbo
    {
        /// <summary>
        /// Dates and account are typed object, so callers must cast before use.
        /// </summary>
        object M_NGAY_CT1 { get; set; }
        object M_NGAY_CT2 { get; set; }
        object M_TK { get; set; }
        string Ma_kh { get; set; }
        string Ma_Dvcs { get; set; }        
        string TitleView { get; set; }
    }



    /// <summary>
    /// How payments are allocated: by invoice or by due date. HoaDon and ThanhToan, the names
    /// ArttpbView uses, are the same two values.
    /// </summary>
    public enum LoaiPb
    {
        Hoa_don,
        Han_tt,
        HoaDon = Hoa_don, ThanhToan = Han_tt
    }

}

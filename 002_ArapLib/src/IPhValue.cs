/*
 * Declares what a voucher data source exposes: its SysObject, rounding precisions, settable
 * exchange rates and amount edits, and identifying fields such as date, voucher number, customer
 * and account. GetPhValue and SetPhValue read and write columns by name, and UpdateChanged is also
 * declared. Implementers define all behaviour.
 */
using System;
using SysLib;

namespace ArapLib
{
    public interface IPhValue
    {
        SysObject SysObj { get; }

        int M_Round { get; }

        int M_Round_nt { get; }

        int M_ROUND_TY_GIA { get; }

        decimal Sua_tien { get; set; }

        decimal Sua_tggs { get; set; }

        decimal Ty_gia { get; set; }

        decimal Ty_gia_ht { get; set; }

        decimal Ty_giaf { get; set; }

        decimal Ty_gia_htf { get; set; }

        decimal mLoai_tg { get; set; }

        String M_Ma_nt0 { get; }

        DateTime Ngay_ct { get; set; }

        String Stt_rec { get; set; }

        String Ma_ct { get; set; }

        String Ma_gd { get; set; }

        String Ma_nt { get; set; }

        String Ma_kh { get; set; }

        String Ma_dvcs { get; set; }

        String Tk { get; set; }

        String So_ct { get; set; }

        Object GetPhValue(String columnName);

        void SetPhValue(String columnName, Object value);

        void UpdateChanged();
    }
}

/*
 * Returns a boolean for a WPF multi-binding by looking up gia_ton in dbo.dmvt for the item code in
 * values[1]. StartUp.M_GIA_TB_NT picks the rule. Under "0", false is returned only when values[0]
 * parses as true and gia_ton is 2. Under "1", false is returned when gia_ton is 1 or 2. Any other
 * setting, or no matching row, returns true.
 */
using System;
using System.Windows.Data;
using System.Windows;
using System.Data;
using System.Data.SqlClient;
using JalroTra;
using System.Windows.Controls;
namespace INSD0
{
	class BindingReadonly: IMultiValueConverter
	{
		public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			string _strSQL;
			SqlCommand mscmd;
			DataTable dt;
			bool _returnBoolean=true;
			_strSQL="SELECT gia_ton FROM dbo.dmvt WHERE ma_vt = @ma_vt";
                mscmd = new SqlCommand(_strSQL);
                // A null item code is sent as an empty string, so the query still runs.
                mscmd.Parameters.AddWithValue("@ma_vt", (values[1] ?? "").ToString());
                dt=StartupBase.SysObj.ExcuteReader(mscmd).Tables[0];
                if (StartUp.M_GIA_TB_NT.Equals("0"))
                {
                    bool c;
                    int a;
                    c = false;
                    bool.TryParse(values[0].ToString(), out c);
                    a = 0;
                    // A missing row or a non-integer gia_ton leaves a at 0, which matches no rule.
                    if (dt.Rows.Count > 0) int.TryParse(dt.Rows[0]["gia_ton"].ToString(), out a);
                    if (c && dt.Rows.Count > 0 && a == 2) _returnBoolean = false;
                }
                if (StartUp.M_GIA_TB_NT.Equals("1"))
                {
                    bool c;
                    int a;
                    c = false;
                    bool.TryParse(values[0].ToString(), out c);
                    a = 0;
                    if (dt.Rows.Count > 0) int.TryParse(dt.Rows[0]["gia_ton"].ToString(), out a);
                    // This overwrites the parsed values[0], so under "1" the bound flag has no
                    // effect. For example, gia_ton 1 with a false flag still returns false.
                    c = dt.Rows.Count > 0 && (a == 2 || a == 1);
                    if (c) _returnBoolean = false;
                }
			return _returnBoolean;
		}
		public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}
}

using System;

namespace JalroTra
{
    /// <summary>
    /// Members of Sys that the modules call and Sys.cs lacks.
    /// </summary>
    public sealed partial class Sys
    {
        public partial class Sysvar
        {
            /// <summary>
            /// Caption of the export button (indicated by field M_EXPORT_SIGN of table sysvar)
            /// </summary>
            public string M_EXPORT_SIGN
            {
                get
                {
                    if (StartupBase.SysObj == null) return "";
                    return this["M_EXPORT_SIGN"].ToString().Trim();
                }
            }
        }

        private static Sysvar2 _sysvar2 = new Sysvar2();
        /// <summary>
        /// The second table of system variables (sysvar2), read by name.
        /// </summary>
        public static Sysvar2 Var2
        {
            get { return _sysvar2; }
        }

        /// <summary>
        /// Values of sysvar2 by name, read through the SysObject each time (as DalnoLio's Sys.Var2).
        /// </summary>
        public class Sysvar2
        {
            internal Sysvar2()
            {
            }

            public object this[string name]
            {
                get { return StartupBase.SysObj.GetSysVar2(name); }
            }
        }

        public partial class Data
        {
            public static long ToLong(object value)
            {
                return ToLong(value, 0);
            }
            /// <summary>
            /// Like ToInt, for 64-bit values: null and DBNull give defval, a number or numeric
            /// text is converted ("9000000000" gives 9000000000).
            /// </summary>
            public static long ToLong(object value, long defval)
            {
                if (value == null || value == DBNull.Value) return defval;
                if (value is IConvertible) return System.Convert.ToInt64(value);
                return defval;
            }
        }
    }
}

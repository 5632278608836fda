using System.ComponentModel;
using System.Windows;
using JalroTra;

namespace SmReport
{
    /// <summary>
    /// Base window of the report filter dialogs (written from its callers; no copy of it is in the
    /// tree). It is a JalroTra.Form and adds the filter values the dialogs bind to the window itself
    /// (ElementName=..., Path=M_NGAY_CT1, TwoWay) and read back after OK. Each value but
    /// M_MAU_BC_NT starts as the session variable of the same name (SysObject.GetSysVar, "" when
    /// the session has none).
    /// </summary>
    public class FormFilter : Form
    {
        public static readonly DependencyProperty M_NGAY_CT1Property = Register("M_NGAY_CT1");
        public static readonly DependencyProperty M_NGAY_CT2Property = Register("M_NGAY_CT2");
        public static readonly DependencyProperty M_NGAY_MSProperty = Register("M_NGAY_MS");
        public static readonly DependencyProperty M_THANG1Property = Register("M_THANG1");
        public static readonly DependencyProperty M_THANG2Property = Register("M_THANG2");
        public static readonly DependencyProperty M_TKProperty = Register("M_TK");
        public static readonly DependencyProperty M_MA_KHProperty = Register("M_MA_KH");
        public static readonly DependencyProperty M_MA_DVCSProperty = Register("M_MA_DVCS");
        public static readonly DependencyProperty M_MAU_BC_NTProperty = DependencyProperty.Register("M_MAU_BC_NT",
            typeof(object), typeof(FormFilter), new PropertyMetadata(0));

        public FormFilter()
        {
            if (DesignerProperties.GetIsInDesignMode(this) || StartupBase.SysObj == null)
                return;
            foreach (DependencyProperty property in new[] { M_NGAY_CT1Property, M_NGAY_CT2Property, M_NGAY_MSProperty,
                M_THANG1Property, M_THANG2Property, M_TKProperty, M_MA_KHProperty, M_MA_DVCSProperty })
                SetValue(property, StartupBase.SysObj.GetSysVar(property.Name));
        }

        /// <summary>Start date of the filter.</summary>
        public object M_NGAY_CT1
        {
            get { return GetValue(M_NGAY_CT1Property); }
            set { SetValue(M_NGAY_CT1Property, value); }
        }

        /// <summary>End date of the filter.</summary>
        public object M_NGAY_CT2
        {
            get { return GetValue(M_NGAY_CT2Property); }
            set { SetValue(M_NGAY_CT2Property, value); }
        }

        /// <summary>Book-opening date of the filter.</summary>
        public object M_NGAY_MS
        {
            get { return GetValue(M_NGAY_MSProperty); }
            set { SetValue(M_NGAY_MSProperty, value); }
        }

        /// <summary>First month of the filter.</summary>
        public object M_THANG1
        {
            get { return GetValue(M_THANG1Property); }
            set { SetValue(M_THANG1Property, value); }
        }

        /// <summary>Last month of the filter.</summary>
        public object M_THANG2
        {
            get { return GetValue(M_THANG2Property); }
            set { SetValue(M_THANG2Property, value); }
        }

        /// <summary>Account code of the filter.</summary>
        public object M_TK
        {
            get { return GetValue(M_TKProperty); }
            set { SetValue(M_TKProperty, value); }
        }

        /// <summary>Customer code of the filter.</summary>
        public object M_MA_KH
        {
            get { return GetValue(M_MA_KHProperty); }
            set { SetValue(M_MA_KHProperty, value); }
        }

        /// <summary>Unit (company) code of the filter.</summary>
        public object M_MA_DVCS
        {
            get { return GetValue(M_MA_DVCSProperty); }
            set { SetValue(M_MA_DVCSProperty, value); }
        }

        /// <summary>
        /// Report form of the filter (boxed int, 0 by default; callers cast it to int): 0 the
        /// first browse layout of the report, any other value the second. It is no session
        /// variable, so it is not seeded from the session.
        /// </summary>
        public object M_MAU_BC_NT
        {
            get { return GetValue(M_MAU_BC_NTProperty); }
            set { SetValue(M_MAU_BC_NTProperty, value); }
        }

        private static DependencyProperty Register(string name)
        {
            return DependencyProperty.Register(name, typeof(object), typeof(FormFilter), new PropertyMetadata(null));
        }
    }
}

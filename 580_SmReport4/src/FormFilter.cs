using System.ComponentModel;
using System.Windows;
using DalnoLio;

namespace SmReport4
{
    /// <summary>
    /// Base window of the v4 report filter dialogs (written from its callers; no copy of it is in
    /// the tree). It is a DalnoLio.Form and adds the filter dates and unit the dialogs read and set
    /// as their own members (M_NGAY_CT1, M_NGAY_CT2, M_MA_DVCS). Each starts as the session
    /// variable of the same name (SysObject.GetSysVar, "" when the session has none), as
    /// SmReport.FormFilter does for v3.
    /// </summary>
    public class FormFilter : Form
    {
        public static readonly DependencyProperty M_NGAY_CT1Property = Register("M_NGAY_CT1");
        public static readonly DependencyProperty M_NGAY_CT2Property = Register("M_NGAY_CT2");
        public static readonly DependencyProperty M_MA_DVCSProperty = Register("M_MA_DVCS");

        public FormFilter()
        {
            if (DesignerProperties.GetIsInDesignMode(this) || StartupBase.SysObj == null)
                return;
            foreach (DependencyProperty property in new[] { M_NGAY_CT1Property, M_NGAY_CT2Property, M_MA_DVCSProperty })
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

        /// <summary>Unit (company) code of the filter.</summary>
        public object M_MA_DVCS
        {
            get { return GetValue(M_MA_DVCSProperty); }
            set { SetValue(M_MA_DVCSProperty, value); }
        }

        private static DependencyProperty Register(string name)
        {
            return DependencyProperty.Register(name, typeof(object), typeof(FormFilter), new PropertyMetadata(null));
        }
    }
}

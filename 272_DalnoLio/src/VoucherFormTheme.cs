/*
 * Supplies the "Voucher" theme's background with the same M_FORM_BG selection as the standard
 * theme, differing only in the name it registers under.
 */
using System;
using System.Windows.Media;

namespace DalnoLio
{
    public class VoucherFormTheme:FormTheme
    {
        public override string Name
        {
            get { return "Voucher"; }
        }

        public override Brush Background
        {
            get
            {
                try
                {
                    if (FormParent != null)
                    {
                        // Each case from 1 to 5 maps to its own resource key, such as 1 to
                        // "FormBackground" and 5 to "FormBackground5". A value like 0 or 6 matches
                        // no case and reaches the default below.
                        switch (Sys.Option.M_FORM_BG)
                        {
                            case 1: return (LinearGradientBrush)FormParent.FindResource("FormBackground");
                            case 2: return (LinearGradientBrush)FormParent.FindResource("FormBackground2");
                            case 3: return (LinearGradientBrush)FormParent.FindResource("FormBackground3");
                            case 4: return (LinearGradientBrush)FormParent.FindResource("FormBackground4");
                            case 5: return (LinearGradientBrush)FormParent.FindResource("FormBackground5");
                        }
                    }


                }
                catch (Exception ex)
                {

                }

                // Without a FormParent the system window brush is returned, since there is no
                // element to look resources up from.
                if (FormParent == null)
                    return System.Windows.SystemColors.WindowBrush;
                // This lookup is outside the try. A missing "FormBackground" resource
                // propagates from here.
                return (LinearGradientBrush)FormParent.FindResource("FormBackground");
            }
        }
    }
}

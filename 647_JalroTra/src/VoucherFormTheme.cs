/*
 * Theme named "Voucher", which chooses its background brush exactly as the Standard theme does:
 * from the owning form's resources, keyed by the numeric background option.
 */
using System;
using System.Windows.Media;

namespace JalroTra
{
    /// <summary>
    /// 'Voucher' theme
    /// </summary>
    public class VoucherFormTheme : FormTheme
    {
        public override string Name
        {
            get
            {
                return "Voucher";
            }
        }
        public override System.Windows.Media.Brush Background
        {
            get
            {
                try
                {
                    if (this.FormParent != null)
                    {
                        // Values 1 to 5 map to FormBackground and FormBackground2 through
                        // FormBackground5; e.g. 5 gives the FormBackground5 brush, while 0 or 6
                        // fall through.
                        switch (JalroTra.Sys.Option.M_FORM_BG)
                        {
                            case 1:
                                return (LinearGradientBrush)this.FormParent.FindResource("FormBackground");
                            case 2:
                                return (LinearGradientBrush)this.FormParent.FindResource("FormBackground2");
                            case 3:
                                return (LinearGradientBrush)this.FormParent.FindResource("FormBackground3");
                            case 4:
                                return (LinearGradientBrush)this.FormParent.FindResource("FormBackground4");
                            case 5:
                                return (LinearGradientBrush)this.FormParent.FindResource("FormBackground5");
                            default:
                                break;
                        }

                    }
                }
                catch (Exception ex)
                {                    
                }

                // Errors from the switch lookups are swallowed and land here; with no form, the
                // application resource FormBackground is tried and null is returned if it or the
                // application is absent.
                if (this.FormParent == null)
                    return System.Windows.Application.Current != null ? System.Windows.Application.Current.TryFindResource("FormBackground") as Brush : null;
                // Outside the try, so a missing FormBackground on the form propagates.
                return (LinearGradientBrush)this.FormParent.FindResource("FormBackground");
            }
        }
    }

}

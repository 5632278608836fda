/*
 * Theme named "Standard" whose background is a gradient brush chosen from the owning form's
 * resources by the numeric background option.
 */
using System;
using System.Windows.Media;

namespace JalroTra
{
    /// <summary>
    /// 'Standard' theme
    /// </summary>
    public class StandardFormTheme : FormTheme
    {
        public override string Name
        {
            get
            {
                return "Standard";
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
                        // Options 1 to 5 pick FormBackground, FormBackground2 up to
                        // FormBackground5; e.g. 3 returns the FormBackground3 brush, and any other
                        // value falls through.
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

                // A failed lookup or cast inside the switch is swallowed and ends here; without a
                // form the application's FormBackground is tried, giving null when it or the
                // application is missing.
                if (this.FormParent == null)
                    return System.Windows.Application.Current != null ? System.Windows.Application.Current.TryFindResource("FormBackground") as Brush : null;
                // This fallback lookup sits outside the try, so a missing resource here
                // propagates.
                return (LinearGradientBrush)this.FormParent.FindResource("FormBackground");
            }
        }
    }
}

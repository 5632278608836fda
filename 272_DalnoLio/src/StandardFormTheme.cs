/*
 * Supplies the "Standard" theme's background by picking one of FormParent's FormBackground
 * resources according to Sys.Option.M_FORM_BG.
 */
using System;
using System.Windows;
using System.Windows.Media;

namespace DalnoLio
{
    public  class StandardFormTheme:FormTheme
    {
        
        public override string Name
        {
            get { return "Standard"; }
        }

        public override Brush Background
        {
            get
            {
                try
                {
                    if (FormParent != null)
                    {
                        // Values 1 to 5 select FormBackground through FormBackground5; for
                        // example, 3 looks up "FormBackground3". Any other value, or any exception
                        // from the lookup or cast inside this try, falls through to the default
                        // below.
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
                // With no FormParent there are no resources to search, so the system window brush
                // is used.
                if (FormParent == null)
                    return SystemColors.WindowBrush;
                return (LinearGradientBrush)FormParent.FindResource("FormBackground");
            }
        }
    }
}

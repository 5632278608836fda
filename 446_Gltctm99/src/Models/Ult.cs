/*
 * Builds one shared en-US culture with "." as the decimal separator, "," for grouping and "-" for
 * dates, so values formatted with it do not follow the machine's regional settings.
 */
using System;
using System.Globalization;

namespace Gltctm99.Models
{  
    class Ult
    {
        public static CultureInfo enusCulture;

        static Ult()
        {
            enusCulture = new CultureInfo("en-US");
            try
            {
                enusCulture.NumberFormat.NumberDecimalSeparator = ".";
                enusCulture.NumberFormat.NumberGroupSeparator = ",";
                enusCulture.DateTimeFormat.DateSeparator = "-";
            }
            catch (Exception) { }
        }
    }
}

namespace FAHSPBTK.Languages
{
    using System;

    #region LAN_G

    public class LAN_G
    {
        #region array

        public String[] array = new String[2000];

        #endregion
    }

    #endregion 
}

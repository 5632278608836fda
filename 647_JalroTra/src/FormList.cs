/*
 * A Form whose window size is fixed, with ResizeMode set to NoResize.
 */
using System.Windows;

namespace JalroTra
     
{
   public class FormList : Form 
    {

        public FormList()  
        {
            this.ResizeMode = ResizeMode.NoResize;
        }
    }
}

/*
 * Window type whose constructor only switches off user resizing.
 */
using System.Windows.Forms;
using System.Windows;

namespace JalroTra
{
    public class FormList : Form
    {
        public FormList()
        {
            ResizeMode = ResizeMode.NoResize;
        }
    }
}

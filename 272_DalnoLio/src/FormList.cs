/*
 * Form that, after the base constructor runs, sets ResizeMode to NoResize so the window cannot be
 * resized.
 */
using System.Windows;
using System.Windows.Controls;

using Infragistics.Windows.DataPresenter.Events;
using Infragistics.Windows.DataPresenter;

namespace DalnoLio
{
    public class FormList : Form
    {
        public FormList()
            : base()
        {
            this.ResizeMode = ResizeMode.NoResize;
        }

        
    }
}

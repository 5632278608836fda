/*
 * Carries what was dropped, the drop point and the container it landed on to ItemDropped handlers;
 * the three-argument constructor fills all three public fields.
 */
using System;
using System.Windows;

namespace DalnoLio 
{
    public class DragDropEventArgs : EventArgs
    {
        public Object Content;
        public Point TargetPosition;
        public Object parentControl; 

        public DragDropEventArgs()
        {
        }

        public DragDropEventArgs(Object content, Point tp,  Object pr)
        {
            this.Content = content;
            this.TargetPosition = tp;
            this.parentControl = pr;
        }
    }
}

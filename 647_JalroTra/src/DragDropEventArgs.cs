/*
 * Holds a drag-drop payload, target point and parent object in public fields, filled by the
 * three-argument constructor.
 */
namespace JalroTra
{
	using System;
	using System.Windows;

	public class DragDropEventArgs : EventArgs
	{
		public object Content;
		public Point TargetPosition;
		public object parentControl;

		public DragDropEventArgs()
		{
		}

		public DragDropEventArgs(object content, Point tp, object pr)
		{
			Content = content;
			TargetPosition = tp;
			parentControl = pr;
		}
	}
}

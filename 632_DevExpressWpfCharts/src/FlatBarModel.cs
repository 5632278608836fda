/*
 * Obsolete name with no members of its own; it behaves exactly as FlatBar2DModel.
 */
using System;
using System.Windows;
namespace DevExpress.Wpf.Charts {
	[Obsolete("The FlatBarModel class is obsolete now. Use the FlatBar2DModel class instead.")]
	public class FlatBarModel : FlatBar2DModel {
	}
}

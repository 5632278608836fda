/*
 * Obsolete name with no members of its own; it behaves exactly as FlatGlassBar2DModel.
 */
using System;
using System.Windows;
namespace DevExpress.Wpf.Charts {
	[Obsolete("The FlatGlassBarModel class is obsolete now. Use the FlatGlassBar2DModel class instead.")]
	public class FlatGlassBarModel : FlatGlassBar2DModel {
	}
}

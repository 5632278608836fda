/*
 * Obsolete name with no members of its own; it behaves exactly as SteelColumnBar2DModel.
 */
using System;
using System.Windows;
namespace DevExpress.Wpf.Charts {
	[Obsolete("The SteelColumnModel class is obsolete now. Use the SteelColumnBar2DModel class instead.")]
	public class SteelColumnModel : SteelColumnBar2DModel {
	}
}

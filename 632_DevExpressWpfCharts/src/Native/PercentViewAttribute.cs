/*
 * Empty marker attribute that PercentView checks to decide where PercentOptions is browsable.
 */
using System;

namespace DevExpress.Wpf.Charts.Native {
	public class PercentViewAttribute : Attribute {
	}
}

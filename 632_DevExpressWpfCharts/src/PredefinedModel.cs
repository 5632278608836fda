#pragma warning disable 1591
using System.Windows;

namespace DevExpress.Wpf.Charts {
	/// <summary>
	/// Fixes the two settings shared by all predefined models, leaving subclasses to supply only
	/// ActualSource and ModelName.
	/// </summary>
	public abstract class PredefinedPie3DModel : Pie3DModel {
		protected override bool IsInternalModel {
			get { return true; }
		}
		/// <summary>
		/// Always true here, so every ActualSource below is looked up as a resource path, not a
		/// file path.
		/// </summary>
		protected override bool ActualLoadFromResources {
			get { return true; }
		}
	}

	/// <summary>
	/// Pie3DKindList shows the ModelName string, and ToString on the kind returns it.
	/// </summary>
	public class CirclePie3DModel : PredefinedPie3DModel {
		protected override string ActualSource {
			get { return "pie3D/circle.xaml"; }
		}
		public override string ModelName {
			get { return "Circle"; }
		}
	}
	public class RectanglePie3DModel : PredefinedPie3DModel {
		protected override string ActualSource {
			get { return "pie3D/rectangle.xaml"; }
		}
		public override string ModelName {
			get { return "Rectangle"; }
		}
	}
	public class PentagonPie3DModel : PredefinedPie3DModel {
		protected override string ActualSource {
			get { return "pie3D/pentagon.xaml"; }
		}
		public override string ModelName {
			get { return "Pentagon"; }
		}
	}
	public class HexagonPie3DModel : PredefinedPie3DModel {
		protected override string ActualSource {
			get { return "pie3D/hexagon.xaml"; }
		}
		public override string ModelName {
			get { return "Hexagon"; }
		}
	}
	/// <summary>
	/// Names may contain spaces; they are display text, not identifiers.
	/// </summary>
	public class RoundedRectanglePie3DModel : PredefinedPie3DModel {
		protected override string ActualSource {
			get { return "pie3D/rounded_rectangle.xaml"; }
		}
		public override string ModelName {
			get { return "Rounded Rectangle"; }
		}
	}
	/// <summary>
	/// The semi models pair with the full ones above, each with its own XAML file under pie3D.
	/// </summary>
	public class SemiCirclePie3DModel : PredefinedPie3DModel {
		protected override string ActualSource {
			get { return "pie3D/semi_circle.xaml"; }
		}
		public override string ModelName {
			get { return "Semi Circle"; }
		}
	}
	public class SemiRectanglePie3DModel : PredefinedPie3DModel {
		protected override string ActualSource {
			get { return "pie3D/semi_rectangle.xaml"; }
		}
		public override string ModelName {
			get { return "Semi Rectangle"; }
		}
	}
	public class SemiPentagonPie3DModel : PredefinedPie3DModel {
		protected override string ActualSource {
			get { return "pie3D/semi_pentagon.xaml"; }
		}
		public override string ModelName {
			get { return "Semi Pentagon"; }
		}
	}
	public class SemiHexagonPie3DModel : PredefinedPie3DModel {
		protected override string ActualSource {
			get { return "pie3D/semi_hexagon.xaml"; }
		}
		public override string ModelName {
			get { return "Semi Hexagon"; }
		}
	}
	/// <summary>
	/// Last entry added to Pie3DKindList, so it appears at the end of that list.
	/// </summary>
	public class SemiRoundedRectanglePie3DModel : PredefinedPie3DModel {
		protected override string ActualSource {
			get { return "pie3D/semi_rounded_rectangle.xaml"; }
		}
		public override string ModelName {
			get { return "Semi Rounded Rectangle"; }
		}
	}
}

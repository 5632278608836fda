/*
 * Pie 3D model whose outline source and resource-loading flag come from two user-settable
 * dependency properties instead of being fixed. A change to either property runs
 * Model.PropertyChanged. The overrides pass the current values straight to the base model as its
 * actual source and loading mode, and mark the model as not internal.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace DevExpress.Wpf.Charts {
	public class CustomPie3DModel : Pie3DModel {
		static CustomPie3DModel() {
			Type ownerType = typeof(CustomPie3DModel);
			SourceProperty = DependencyProperty.Register("Source", typeof(string), ownerType,
				new FrameworkPropertyMetadata(Model.PropertyChanged));
			// Defaults to false, so Source is read as a plain path unless resource loading is
			// turned on; Source itself has no default.
			LoadFromResourcesProperty = DependencyProperty.Register("LoadFromResources", typeof(bool), ownerType,
				new FrameworkPropertyMetadata(false, Model.PropertyChanged));
		}
		public static readonly DependencyProperty SourceProperty;
		public static readonly DependencyProperty LoadFromResourcesProperty;
		public string Source {
			get { return (string)GetValue(SourceProperty); }
			set { SetValue(SourceProperty, value); }
		}
		public bool LoadFromResources {
			get { return (bool)GetValue(LoadFromResourcesProperty); }
			set { SetValue(LoadFromResourcesProperty, value); }
		}
		protected override bool IsInternalModel {
			get { return false; }
		}
		protected override string ActualSource { get { return Source; } }
		protected override bool ActualLoadFromResources { get { return LoadFromResources; } }
		public override string ModelName {
			get { return "Custom"; }
		}
	}
}

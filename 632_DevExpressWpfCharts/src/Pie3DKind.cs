/*
 * Pairs a pie 3D model type with its display name for listing. One shared list holds the ten
 * predefined models, built by creating each model once to read its ModelName.
 */
using System;
using System.Collections.Generic;
using DevExpress.Wpf.Charts.Native;
using System.Windows.Controls;
using System.Windows;

namespace DevExpress.Wpf.Charts {
	public class Pie3DKind {
		Type type;
		string name;
		public Type Type {
			get { return type; }
		}
		public string Name {
			get { return name; }
		}
		public Pie3DKind(Type type, string name) {
			this.type = type;
			this.name = name;
		} 
		public override string ToString() {
			return name;
		}
	}
}
namespace DevExpress.Wpf.Charts.Native {
	public class Pie3DKindList : List<Pie3DKind> {
		/// <summary>
		/// Built once when the class is first used, with entries in the order of the Add calls
		/// below.
		/// </summary>
		static Pie3DKindList pie3dKindList = new Pie3DKindList();
		public static Pie3DKindList Instance { get { return pie3dKindList; } }
		/// <summary>
		/// Each type needs a public parameterless constructor and must derive from Pie3DModel, or
		/// creation or the cast throws.
		/// </summary>
		private void Add(Type type) {
			Pie3DModel model = (Pie3DModel)Activator.CreateInstance(type);
			Add(new Pie3DKind(model.GetType(), model.ModelName));
		}
		Pie3DKindList() {
			Add(typeof(CirclePie3DModel));
			Add(typeof(RectanglePie3DModel));
			Add(typeof(PentagonPie3DModel));
			Add(typeof(HexagonPie3DModel));
			Add(typeof(RoundedRectanglePie3DModel));
			Add(typeof(SemiCirclePie3DModel));
			Add(typeof(SemiRectanglePie3DModel));
			Add(typeof(SemiPentagonPie3DModel));
			Add(typeof(SemiHexagonPie3DModel));
			Add(typeof(SemiRoundedRectanglePie3DModel));
		}
	}
}

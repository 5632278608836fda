namespace App {
	using System;
	/// <summary>
	/// Loads a library packed as a resource once per process, and returns it from the resolve
	/// handler when the runtime asks for a matching name.
	/// </summary>
	internal class EmbeddedAssemblyLoader {
		static readonly System.Reflection.Assembly embeddedAssembly;
		static EmbeddedAssemblyLoader() {
			if ((object) embeddedAssembly == null) {
				System.Reflection.Assembly assembly = SingletonHolder49.Invoke();
				string resourceName = TimerWheel.Call(TraceLog.Call(assembly));
				foreach (string name in SingletonHolder144.Call(assembly)) {
					if (ServiceProxy141.Invoke(resourceName, name)) {
						System.IO.Stream stream = AnchorHolder.Call(assembly, resourceName);
						byte[] bytes = StreamBytes.ReadAll(stream);
						// Stops at the first resource matching the computed name; if none matches,
						// the packed library stays null and resolution is skipped.
						embeddedAssembly = ServiceProxy038.Invoke(bytes);
						return ;
					}
				}
			}
		}
		public EmbeddedAssemblyLoader() {
		}
		internal static void RegisterResolver()
		{
			InstanceHolder0452.Call(
				InstanceHolder0062.Invoke()
				, new ResolveEventHandler(ResolveAssembly));
		}
		private static System.Reflection.Assembly ResolveAssembly(object sender, ResolveEventArgs args)
		{
			// With no packed library, returns null so the runtime keeps its normal failure.
			if ((object) embeddedAssembly != null)
			{
				foreach (string name in SingletonHolder144.Call(embeddedAssembly))
				{
					if (ServiceProxy141.Invoke(name, InstanceHolder039.Call(args)))
						return embeddedAssembly;
				}
				return null;
			}
			return embeddedAssembly;
		}
	}
}

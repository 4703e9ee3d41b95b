namespace com.renrador.jnbproxy {
	using System;
	using System.Security.Policy;
	using com.renrador.jnbcore;

	/// <summary>
	/// Remote version of assembly loader
	/// </summary>
	public class DotNetAssemblies : MarshalByRefObject {
		/// <summary>
		/// Constructor
		/// </summary>
		public DotNetAssemblies() {
		}

		/// <summary>
		/// Delegate to the BELTATRACore Loader static method 
		/// </summary>
		/// <param name="assemblyNames">Names of assemblies to load</param>
		public String[] loadAssemblies(String[] assemblyNames) {
			// Because this class derives from MarshalByRefObject, a caller in another AppDomain
			// gets a proxy, and the loading runs in the domain where this instance was created.
			return DotNetSide.loadAssemblies(assemblyNames);
		}
	}
}

namespace com.renrador.jnbproxy {
	using System;
	using System.Reflection;

	/// <summary>
	/// Makes the class info of a class to generate: .NET reflection (J2N) or the Java side's (N2J).
	/// </summary>
	public abstract class ClassInfoFactory {
		private ClassInfoFactory() {}

		/// J2NGENERATION: a DotNetClassInfo made in ad (a missing class throws MissingTypeException inside a
		/// TargetInvocationException); JAVA_SIDE_STATIC: the Java side's ClassInfo. classes, the set being
		/// generated, is what JavaProxyClass checks field and event types against.
		public static IClassInfo createClassInfo(CIOrigination o, string className, string[] classes, AppDomain ad) {
			JavaProxyClass.setKnown(classes);
			if (o == CIOrigination.JAVA_SIDE_STATIC) {
				return new ClassInfo(className, classes);
			}
			object[] args = { className, classes };
			return (IClassInfo)ad.CreateInstanceAndUnwrap("ixvevio", "com.renrador.jnbproxy.DotNetClassInfo",
				false, BindingFlags.Default, null, args, null, null);
		}
	}
}

namespace com.renrador.jnbproxy {
	using System;
	using System.Collections;

	[Serializable]
	public partial class BELTATRAConstructorInfo {
		public string declaringClassName;
		public string[] modifiers;
		public string[] paramClasses;
		public bool isPublic, isGeneratable, isVarArgs;

		public bool refersToExistingClasses(Hashtable classes) {
			return JavaProxyClass.refersTo(classes, paramClasses);
		}
	}
}

namespace com.renrador.jnbproxy {
	using System;
	using System.Collections;

	[Serializable]
	public partial class BELTATRAMethodInfo {
		public string declaringClassName;
		public string methodName;
		public string[] modifiers;
		public string[] paramClasses;
		public string returnClass;
		public bool isPublic, isGeneratable, isVarArgs, isSpecialName;

		public bool refersToExistingClasses(Hashtable classes) {
			return JavaProxyClass.refersTo(classes, paramClasses) && JavaProxyClass.refersTo(classes, returnClass);
		}
	}
}

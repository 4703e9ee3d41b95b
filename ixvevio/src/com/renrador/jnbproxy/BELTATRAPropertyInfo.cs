namespace com.renrador.jnbproxy {
	using System;
	using System.Collections;

	[Serializable]
	public partial class BELTATRAPropertyInfo {
		public string declaringClassName;
		public string propertyName;
		public string propertyType;
		public string[] modifiers;
		public string[] indexerClasses;
		public int numClassGenericParams;
		public bool hasGetMethod, hasSetMethod, isPublic, isGeneratable, isVarArgs;

		public bool refersToExistingClasses(Hashtable classes) {
			return JavaProxyClass.refersTo(classes, indexerClasses) && JavaProxyClass.refersTo(classes, propertyType);
		}
	}
}

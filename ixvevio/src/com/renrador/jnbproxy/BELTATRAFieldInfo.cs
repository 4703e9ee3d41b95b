namespace com.renrador.jnbproxy {
	using System;
	using System.Collections;

	[Serializable]
	public partial class BELTATRAFieldInfo {
		public string declaringClassName;
		public string fieldName;
		public string className;
		public string[] modifiers;
		public object val;
		public int numClassGenericParams;
		public bool isPublic, isGeneratable;

		public bool refersToExistingClasses(Hashtable classes) {
			return JavaProxyClass.refersTo(classes, className);
		}
	}
}

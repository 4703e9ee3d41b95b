namespace com.renrador.jnbproxy {
	using System;
	using System.Collections;

	[Serializable]
	public partial class BELTATRAEventInfo {
		public string declaringClassName;
		public string eventName;
		public string eventType;
		public string[] modifiers;
		public int numClassGenericParams;
		public bool hasAddMethod, hasRemoveMethod, isPublic;

		public bool refersToExistingClasses(Hashtable classes) {
			return JavaProxyClass.refersTo(classes, eventType);
		}
	}
}

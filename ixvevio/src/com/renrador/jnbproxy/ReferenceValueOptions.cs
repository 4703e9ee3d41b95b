namespace com.renrador.jnbproxy {
	/// <summary>
	/// How a class's objects are passed: by reference, by value, by value mapped to a native type, or fragile.
	/// </summary>
	public enum ReferenceValueOptions {
		REFERENCE,
		VALUE,
		VALUE_MAPPED,
		FRAGILE
	}
}

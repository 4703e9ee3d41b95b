namespace com.renrador.jnbproxy {
	/// <summary>
	/// Where class information comes from: the Java side (N2J) or .NET reflection (J2N).
	/// </summary>
	public enum CIOrigination {
		JAVA_SIDE_STATIC,
		J2NGENERATION
	}
}

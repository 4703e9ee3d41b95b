namespace com.renrador.jnbproxy {
	using System;

	/// <summary>
	/// No Java class path, or no jnbcore and bcel path, to start the Java side with.
	/// </summary>
	public class MissingClasspathException : ApplicationException {}

	/// <summary>
	/// No folder of jnbcore.properties to start the Java side with.
	/// </summary>
	public class MissingPropspathException : ApplicationException {}
}

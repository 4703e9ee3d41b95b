namespace com.renrador.jnbproxy {
	/// <summary>
	/// Values used in the SigningAction property of the Options class
	/// </summary>
	public enum Signing {
		/// <summary>
		/// None is the first member and so equals default(Signing).
		/// </summary>
		None, Key, DelaySignOnly
	}
}

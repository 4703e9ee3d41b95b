// Part of the licence stand-in: the exception the licence manager raises for a licence it refuses.
namespace com.renrador.jnbproxy {
	using System;

	[Serializable]
	public class InvalidLicenseException : ApplicationException {
		public InvalidLicenseException(String message) : base(message) {}
	}
}

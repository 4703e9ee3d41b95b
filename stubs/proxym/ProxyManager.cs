// Stand-in for the product's licence manager (not the real one): it holds no licence and ALWAYS REFUSES.
// No key, date, setting or switch makes it accept.
namespace com.renrador.jnbproxy.proxym {
	using System;
	using System.Security.Cryptography;
	using System.Text;

	public class ProxyMFactory {
		private static ProxyManager instance = new ProxyManager();

		private ProxyMFactory() {}

		public static ProxyManager getInstance(String name) {
			return instance;
		}
	}

	public class ProxyManager {
		private String activationKey;
		private bool ee;
		private bool se;

		internal ProxyManager() {}

		public bool checkProxy() { return false; }
		public bool checkProxy(bool verbose) { return false; }
		public bool canGenerate() { return false; }
		public bool isTrial() { return false; }
		public bool isTime() { return false; }
		public bool isExpress() { return false; }
		public bool isEE() { return ee; }
		public bool isSE() { return se; }

		/// <summary>
		/// A key computed from this machine: its name hashed, the desktop flavour and the platform.
		/// </summary>
		public String getRegistrationKey() {
			byte[] hash = MD5.Create().ComputeHash(Encoding.UTF8.GetBytes(Environment.MachineName));
			String platform = Environment.Is64BitOperatingSystem ? "-x64-" : "-x86-";
			return "JNBPRO41-dsk" + platform + BitConverter.ToString(hash, 0, 6).Replace("-", "");
		}

		public String getInfo() {
			return "No valid RenraDorPro licence is installed on this machine.\r\n";
		}

		/// <summary>
		/// Keeps the key; no key is ever valid here.
		/// </summary>
		public void setActivationKey(String key) {
			activationKey = key;
		}

		public void toggleEESE(bool ee) {
			this.ee = ee;
			se = !ee;
		}

		public void rollback() {
			activationKey = null;
			ee = false;
			se = false;
		}
	}
}

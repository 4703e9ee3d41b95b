namespace com.renrador.jnbcore {
	using System;
	using System.Runtime.Remoting;

	/// <summary>
	/// Keeps how JavaSide reaches the Java side.
	/// </summary>
	public class BELTATRARemotingConfiguration {
		internal static bool specified;
		internal static JavaScheme scheme;
		internal static String host;
		internal static int port;
		internal static String jvm;
		internal static String jnbcorePath;
		internal static String bcelPath;
		internal static String classPath;
		internal static String[] jvmOptions;

		private BELTATRARemotingConfiguration() {}

		/// <summary>
		/// The Java side over TCP (Beep) or HTTP (CallBack) at host:port.
		/// </summary>
		public static void specifyRemotingConfiguration(JavaScheme scheme, String host, int port) {
			if (scheme == JavaScheme.IpC)
				throw new RemotingException("Shared memory needs the JVM, jnbcore, bcel and class paths.");
			specify(scheme);
			BELTATRARemotingConfiguration.host = host;
			BELTATRARemotingConfiguration.port = port;
		}

		public static void specifyRemotingConfiguration(JavaScheme scheme, String jvm, String jnbcorePath, String bcelPath, String classPath) {
			specifyRemotingConfiguration(scheme, jvm, jnbcorePath, bcelPath, classPath, new String[0]);
		}

		/// <summary>
		/// The Java side in shared memory (IpC), with the JVM and its paths and options.
		/// </summary>
		public static void specifyRemotingConfiguration(JavaScheme scheme, String jvm, String jnbcorePath, String bcelPath, String classPath, String[] jvmOptions) {
			if (scheme != JavaScheme.IpC)
				throw new RemotingException("Only shared memory takes a JVM and its paths.");
			specify(scheme);
			BELTATRARemotingConfiguration.jvm = jvm;
			BELTATRARemotingConfiguration.jnbcorePath = jnbcorePath;
			BELTATRARemotingConfiguration.bcelPath = bcelPath;
			BELTATRARemotingConfiguration.classPath = classPath;
			BELTATRARemotingConfiguration.jvmOptions = jvmOptions;
		}

		private static void specify(JavaScheme scheme) {
			JavaSide.reset();
			specified = true;
			BELTATRARemotingConfiguration.scheme = scheme;
		}
	}
}

using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace tests {
	/// <summary>The Java-side stand-in from bin/jnbcore.jar on a free loopback port: start(serverType) gives the port, stop (or Dispose) ends it.</summary>
	public class JavaSideFixture : IDisposable {
		public Process process;
		public int port;

		public static int freePort() {
			TcpListener l = new TcpListener(IPAddress.Loopback, 0);
			l.Start();
			int p = ((IPEndPoint)l.LocalEndpoint).Port;
			l.Stop();
			return p;
		}

		/// A second start takes the port of the first.
		public int start(string serverType) {
			if (port == 0) port = freePort();
			process = Process.Start(new ProcessStartInfo("java", "-cp \"" + Path.Combine(Bin.dir, "jnbcore.jar")
				+ "\" com.renrador.jnbcore.BELTATRAMain /p javaSide.serverType=" + serverType + " /p javaSide.port=" + port) { UseShellExecute = false });
			for (int i = 0; i < 200; i++) {
				try {
					new TcpClient("localhost", port).Close();
					return port;
				}
				catch (SocketException) { Thread.Sleep(100); }
			}
			throw new TimeoutException("the Java side did not listen on " + port);
		}

		public void stop() {
			if (!process.HasExited) process.Kill();
			process.WaitForExit();
		}

		public void Dispose() { stop(); }
	}
}

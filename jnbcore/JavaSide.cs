namespace com.renrador.jnbcore {
	using System;
	using System.Collections.Generic;
	using System.Configuration;
	using System.Diagnostics;
	using System.IO;
	using System.Net;
	using System.Net.Sockets;
	using System.Text;
	using System.Threading;
	using Cfg = BELTATRARemotingConfiguration;

	/// <summary>
	/// The connection to the Java side (tcp or http; IpC: a Java-side child process reached by tcp), and the dispatcher of the proxies' calls.
	/// </summary>
	public class JavaSide {
		static JavaSide instance;
		static readonly object instanceLock = new object();

		string host = "localhost";
		int port;
		bool http;
		internal Process process;
		TcpClient client;
		StreamReader reader;
		StreamWriter writer;

		public static JavaSide getInstance() {
			lock (instanceLock) {
				if (instance == null) instance = new JavaSide();
				return instance;
			}
		}

		/// Drops the current connection without shutting the Java side down.
		internal static void reset() {
			lock (instanceLock) {
				if (instance != null) instance.disconnect();
				instance = null;
				ObjectWrapper.forget();
			}
		}

		/// Without BELTATRARemotingConfiguration, the Java side of appSettings javaSide.serverType (tcp|http) at javaSide.host:javaSide.port.
		JavaSide() {
			if (!Cfg.specified) {
				http = ConfigurationManager.AppSettings["javaSide.serverType"] == "http";
				host = ConfigurationManager.AppSettings["javaSide.host"] ?? host;
				port = int.Parse(ConfigurationManager.AppSettings["javaSide.port"] ?? "8085");
				return;
			}
			if (Cfg.scheme != JavaScheme.IpC) {
				host = Cfg.host;
				port = Cfg.port;
				http = Cfg.scheme == JavaScheme.CallBack;
				return;
			}
			TcpListener l = new TcpListener(IPAddress.Loopback, 0);
			l.Start();
			port = ((IPEndPoint)l.LocalEndpoint).Port;
			l.Stop();
			List<string> cp = new List<string>();
			foreach (string p in new string[] { Cfg.jnbcorePath, Cfg.bcelPath, Cfg.classPath })
				if (!String.IsNullOrEmpty(p)) cp.Add(p);
			string args = "-cp \"" + String.Join(Path.PathSeparator.ToString(), cp.ToArray()) + "\" "
				+ String.Join(" ", Cfg.jvmOptions ?? new string[0])
				+ " com.renrador.jnbcore.BELTATRAMain /p javaSide.serverType=tcp /p javaSide.port=" + port + " /p javaSide.endsWithInput=true";
			foreach (string java in new string[] { Cfg.jvm, "java" }) {
				if (String.IsNullOrEmpty(java) || java != "java" && !File.Exists(java)) continue;
				try {
					// The child ends when its input closes, that is when this process ends, however it ends.
					process = Process.Start(new ProcessStartInfo(java, args) { UseShellExecute = false, RedirectStandardInput = true });
					break;
				}
				catch (Exception e) {
					if (java == "java") throw new JavaSideInitializationException("The Java side could not be started: java " + args, e);
				}
			}
			if (!waitUntilReady(100, 150)) {
				if (!process.HasExited) process.Kill();
				throw new JavaSideInitializationException("The Java side did not answer on port " + port, null);
			}
		}

		/// True once the Java side answers a ping.
		public bool waitUntilReady(int sleepMs, int tries) {
			for (int i = 0; i < tries; i++) {
				try {
					request("ping", "", "", null, new object[0]);
					return true;
				}
				catch (Exception) {
					disconnect();
					if (process != null && process.HasExited) return false;
					Thread.Sleep(sleepMs);
				}
			}
			return false;
		}

		/// Asks the Java side to shut down; an IpC child is waited for.
		public void close() {
			try { request("shutdown", "", "", null, new object[0]); }
			catch (Exception) {}
			disconnect();
			if (process != null && !process.WaitForExit(10000)) process.Kill();
			lock (instanceLock) {
				if (instance == this) instance = null;
				ObjectWrapper.forget();
			}
		}

		void disconnect() {
			lock (this) {
				if (client != null) client.Close();
				client = null;
			}
		}

		object request(string op, string target, string member, string[] sigs, Array args) {
			List<string> toks = new List<string> { op, target, member, sigs == null ? "" : String.Join(",", sigs) };
			foreach (object a in args) Wire.encode(a, toks, objToken);
			string line = Wire.join(toks), answer;
			if (http) {
				using (WebClient wc = new WebClient()) {
					wc.Proxy = null;
					wc.Encoding = Encoding.UTF8;
					answer = wc.UploadString("http://" + host + ":" + port + "/", line).TrimEnd('\n', '\r');
				}
			}
			else {
				lock (this) {
					if (client == null) {
						client = new TcpClient(host, port) { NoDelay = true };
						reader = new StreamReader(client.GetStream(), new UTF8Encoding(false));
						writer = new StreamWriter(client.GetStream(), new UTF8Encoding(false));
						writer.NewLine = "\n";
					}
					try {
						writer.WriteLine(line);
						writer.Flush();
						answer = reader.ReadLine();
						if (answer == null) throw new IOException("The Java side closed the connection");
					}
					catch (Exception) {
						// the next request connects anew
						disconnect();
						throw;
					}
				}
			}
			string[] r = Wire.split(answer, 4);
			if (r[0] == "ex") throw new BELTATRAException(r[1], r[2], r[3]);
			int i = 1;
			return Wire.decode(r, ref i, objID);
		}

		static string objToken(object v) {
			BELTATRAObjID id = v as BELTATRAObjID;
			if (id == null) throw new ArgumentException("Not a Java-side object: " + v.GetType().FullName);
			return "o" + id.javaObjID + ":" + id.className;
		}

		static object objID(string s) {
			int c = s.IndexOf(':');
			return new BELTATRAObjID { javaObjID = int.Parse(s.Substring(0, c)), className = s.Substring(c + 1) };
		}

		public BELTATRAObjID construct(string cls, string[] sigs, Array args) {
			return (BELTATRAObjID)request("new", cls, "", sigs, args);
		}

		public void voidVirtualCall(int objID, string m, string[] sigs, Array args) {
			request("call", objID.ToString(), m, sigs, args);
		}

		public object objectVirtualCall(int objID, string m, string[] sigs, Array args) {
			return request("call", objID.ToString(), m, sigs, args);
		}

		public void voidStaticCall(string cls, string m, string[] sigs, Array args) {
			request("static", cls, m, sigs, args);
		}

		public object objectStaticCall(string cls, string m, string[] sigs, Array args) {
			return request("static", cls, m, sigs, args);
		}

		public object getField(int objID, string f) {
			return request("get", objID.ToString(), f, null, new object[0]);
		}

		public void setField(int objID, string f, object v) {
			request("set", objID.ToString(), f, null, new object[] { v });
		}

		public object getStaticField(string cls, string f) {
			return request("get", cls, f, null, new object[0]);
		}

		public void setStaticField(string cls, string f, object v) {
			request("set", cls, f, null, new object[] { v });
		}
	}
}

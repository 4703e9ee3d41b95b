namespace com.renrador.jnbcore {
	using System;
	using System.Collections.Generic;
	using System.Configuration;
	using System.IO;
	using System.Net;
	using System.Net.Sockets;
	using System.Reflection;
	using System.Runtime.Serialization;
	using System.Text;
	using System.Threading;

	/// <summary>
	/// The .NET side: assembly and type lookup, and the server that answers the wire protocol by reflection on .NET objects.
	/// </summary>
	public class DotNetSide {
		static TcpListener tcp;
		static HttpListener web;
		static readonly List<TcpClient> clients = new List<TcpClient>();
		static ObjectIDGenerator ids = new ObjectIDGenerator();
		static Dictionary<long, object> table = new Dictionary<long, object>();

		public static Assembly getAssembly(string file) {
			string full = Path.GetFullPath(file);
			foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
				if (!(a is System.Reflection.Emit.AssemblyBuilder) && String.Equals(a.Location, full, StringComparison.OrdinalIgnoreCase)) return a;
			return Assembly.LoadFrom(full);
		}

		/// Loads the files' assemblies; returns their full names.
		public static string[] loadAssemblies(string[] files) {
			List<string> r = new List<string>();
			foreach (string f in files)
				if (f.Trim().Length > 0) r.Add(getAssembly(f.Trim()).FullName);
			return r.ToArray();
		}

		/// The type of that full name in any loaded assembly, or null.
		public static Type getType(string name) {
			try {
				Type t = Type.GetType(name);
				if (t != null) return t;
				foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies()) {
					t = a.GetType(name);
					if (t != null) return t;
				}
			}
			catch (ArgumentException) {}
			return null;
		}

		/// Starts the server of appSettings dotNetSide.serverType (tcp|http) on dotNetSide.port, after loading dotNetSide.assemblyList.
		public static void startDotNetSide() {
			string type = ConfigurationManager.AppSettings["dotNetSide.serverType"] ?? "tcp";
			int port = int.Parse(ConfigurationManager.AppSettings["dotNetSide.port"] ?? "8086");
			loadAssemblies((ConfigurationManager.AppSettings["dotNetSide.assemblyList"] ?? "").Split(';'));
			if (type == "http") {
				web = new HttpListener();
				web.Prefixes.Add("http://localhost:" + port + "/");
				web.Start();
				thread(serveHttp, web);
			}
			else {
				tcp = new TcpListener(IPAddress.Loopback, port);
				tcp.Start();
				thread(acceptTcp, tcp);
			}
		}

		public static void stopDotNetSide() {
			if (tcp != null) tcp.Stop();
			if (web != null) web.Close();
			tcp = null;
			web = null;
			lock (clients) {
				foreach (TcpClient c in clients) c.Close();
				clients.Clear();
			}
			lock (table) {
				table.Clear();
				ids = new ObjectIDGenerator();
			}
		}

		static void thread(ParameterizedThreadStart run, object arg) {
			new Thread(run) { IsBackground = true }.Start(arg);
		}

		static void acceptTcp(object listener) {
			try {
				while (true) {
					TcpClient c = ((TcpListener)listener).AcceptTcpClient();
					lock (clients) clients.Add(c);
					thread(serveTcp, c);
				}
			}
			catch (Exception) {}
		}

		static void serveTcp(object client) {
			TcpClient c = (TcpClient)client;
			try {
				StreamReader r = new StreamReader(c.GetStream(), new UTF8Encoding(false));
				StreamWriter w = new StreamWriter(c.GetStream(), new UTF8Encoding(false)) { NewLine = "\n" };
				string line;
				while ((line = r.ReadLine()) != null) {
					w.WriteLine(answer(line));
					w.Flush();
					if (line.StartsWith("shutdown")) stopDotNetSide();
				}
			}
			catch (Exception) {}
			lock (clients) clients.Remove(c);
			c.Close();
		}

		static void serveHttp(object listener) {
			try {
				while (true) {
					HttpListenerContext ctx = ((HttpListener)listener).GetContext();
					try {
						string line = new StreamReader(ctx.Request.InputStream, Encoding.UTF8).ReadToEnd().TrimEnd('\n', '\r');
						byte[] body = Encoding.UTF8.GetBytes(answer(line) + "\n");
						ctx.Response.ContentLength64 = body.Length;
						ctx.Response.OutputStream.Write(body, 0, body.Length);
						ctx.Response.Close();
						if (line.StartsWith("shutdown")) stopDotNetSide();
					}
					// a client that went away ends its own request only
					catch (Exception) { ctx.Response.Abort(); }
				}
			}
			catch (Exception) {}
		}

		/// One request line's response line.
		internal static string answer(string line) {
			List<string> r = new List<string>();
			try {
				string[] t = Wire.split(line, 4);
				string op = t[0], target = t[1], member = t[2];
				string[] sigs = t[3].Length == 0 ? new string[0] : t[3].Split(',');
				Type[] ps = new Type[sigs.Length];
				for (int k = 0; k < sigs.Length; k++) ps[k] = typeOf(sigs[k]);
				List<object> args = new List<object>();
				for (int i = 4; i < t.Length;) args.Add(Wire.convert(Wire.decode(t, ref i, lookup), args.Count < ps.Length ? ps[args.Count] : null));
				bool isId = target.Length > 0 && target.Trim("0123456789".ToCharArray()).Length == 0;
				object obj = isId ? lookup(target) : null;
				Type type = isId ? obj.GetType() : op == "ping" || op == "shutdown" ? null : typeOf(target);
				BindingFlags bf = BindingFlags.Public | (isId ? BindingFlags.Instance : BindingFlags.Static);
				object result = null;
				if (op == "new") {
					ConstructorInfo c = type.GetConstructor(ps);
					result = c == null && ps.Length == 0 && type.IsValueType ? Activator.CreateInstance(type) : must(c, target).Invoke(args.ToArray());
				}
				else if (op == "call" || op == "static")
					result = must(type.GetMethod(member, bf, null, ps, null), member).Invoke(obj, args.ToArray());
				else if (op == "get")
					result = must(type.GetField(member, bf), member).GetValue(obj);
				else if (op == "set") {
					FieldInfo f = must(type.GetField(member, bf), member);
					f.SetValue(obj, Wire.convert(args[0], f.FieldType));
				}
				r.Add("ok");
				Wire.encode(result, r, objToken);
			}
			catch (Exception e) {
				if (e is TargetInvocationException && e.InnerException != null) e = e.InnerException;
				r = new List<string> { "ex", e.GetType().FullName, e.Message, e.StackTrace ?? "" };
			}
			return Wire.join(r);
		}

		static Type typeOf(string name) {
			Type t = getType(name);
			if (t == null) throw new TypeLoadException("No type " + name);
			return t;
		}

		static T must<T>(T member, string name) where T : class {
			if (member == null) throw new MissingMemberException("No public member fits " + name);
			return member;
		}

		static object lookup(string idAndClass) {
			long id = long.Parse(idAndClass.Split(':')[0]);
			lock (table) {
				if (!table.ContainsKey(id)) throw new ArgumentException("No object " + id);
				return table[id];
			}
		}

		static string objToken(object v) {
			bool first;
			lock (table) {
				long id = ids.GetId(v, out first);
				table[id] = v;
				return "o" + id + ":" + v.GetType().FullName;
			}
		}
	}
}
